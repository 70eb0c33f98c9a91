/*
 * Declares the element interface. It re-declares several IXMLDOMNode members under the same
 * DispIds, so calls through an element reference bind here, and it adds firstChild, lastChild and
 * getAttribute.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MSXML2
{
    [ComImport]
    [TypeIdentifier]
    [Guid("2933BF86-7B36-11D2-B20E-00C04F983E60")]
    public interface IXMLDOMElement : IXMLDOMNode
    {
        /// <summary>
        /// Uses the same DispId 2 as IXMLDOMNode.nodeName, so both reach the same COM member; this
        /// declaration hides the inherited one.
        /// </summary>
        [DispId(2)]
        string nodeName { [MethodImpl(MethodImplOptions.InternalCall), DispId(2)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(7)]
        IXMLDOMNodeList childNodes { [MethodImpl(MethodImplOptions.InternalCall), DispId(7)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        /// <summary>
        /// firstChild and lastChild return the ends of childNodes, and per the DOM they are null
        /// when the element has no children.
        /// </summary>
        [DispId(8)]
        IXMLDOMNode firstChild { [MethodImpl(MethodImplOptions.InternalCall), DispId(8)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(9)]
        IXMLDOMNode lastChild { [MethodImpl(MethodImplOptions.InternalCall), DispId(9)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(12)]
        IXMLDOMNamedNodeMap attributes { [MethodImpl(MethodImplOptions.InternalCall), DispId(12)] [return: MarshalAs(UnmanagedType.Interface)] get; }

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

        /// <summary>
        /// Looks up an attribute by name and returns its value as a VARIANT-marshalled object, so
        /// callers must cast or convert it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(99)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object getAttribute([In] [MarshalAs(UnmanagedType.BStr)] string name);
    }
}
