/*
 * Declares the document interface, whose two factory methods make new element and attribute nodes
 * from a BSTR name.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MSXML2
{
    [ComImport]
    [TypeIdentifier]
    [Guid("2933BF81-7B36-11D2-B20E-00C04F983E60")]
    public interface IXMLDOMDocument : IXMLDOMNode
    {
        /// <summary>
        /// Returns a node that is not yet in the tree; appendChild on a parent inserts it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(41)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IXMLDOMElement createElement([In] [MarshalAs(UnmanagedType.BStr)] string tagName);

        /// <summary>
        /// Attach the result through an element's attributes.setNamedItem.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(47)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IXMLDOMAttribute createAttribute([In] [MarshalAs(UnmanagedType.BStr)] string name);

    }
}
