/*
 * Declares the base DOM node interface that the element, attribute and document interfaces extend.
 * It covers navigation via childNodes and attributes, text access, and appendChild. A tree is
 * built by going through ownerDocument to a factory method, then calling appendChild on the
 * parent.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MSXML2
{
    [ComImport]
    [TypeIdentifier]
    [Guid("2933BF80-7B36-11D2-B20E-00C04F983E60")]
    public interface IXMLDOMNode
    {
        [DispId(2)]
        string nodeName { [MethodImpl(MethodImplOptions.InternalCall), DispId(2)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(7)]
        IXMLDOMNodeList childNodes { [MethodImpl(MethodImplOptions.InternalCall), DispId(7)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(12)]
        IXMLDOMNamedNodeMap attributes { [MethodImpl(MethodImplOptions.InternalCall), DispId(12)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// Returns the appended node; per the DOM, a node that is already in the tree is moved, not
        /// copied.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(16)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IXMLDOMNode appendChild([In] [MarshalAs(UnmanagedType.Interface)] IXMLDOMNode newChild);

        [DispId(18)]
        IXMLDOMDocument ownerDocument { [MethodImpl(MethodImplOptions.InternalCall), DispId(18)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// Get returns the concatenated text of the node and its descendants; set replaces the
        /// children with one text node, per the DOM.
        /// </summary>
        [DispId(24)]
        string text
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(24)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall), DispId(24)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }
}
