/*
 * Declares the live child-node list returned by childNodes, read by index, by length, or by
 * foreach through COM enumeration.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MSXML2
{
    [ComImport]
    [TypeIdentifier]
    [Guid("2933BF82-7B36-11D2-B20E-00C04F983E60")]
    public interface IXMLDOMNodeList : IEnumerable
    {
        /// <summary>
        /// The index is zero-based, up to length - 1; DispId 0 makes this the COM default member,
        /// and IndexerName keeps the name item.
        /// </summary>
        [IndexerName("item")]
        [DispId(0)]
        IXMLDOMNode this[[In] int index]
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(74)]
        int length { [MethodImpl(MethodImplOptions.InternalCall), DispId(74)] get; }

        /// <summary>
        /// Uses the same enumerator marshalling as IXMLDOMNamedNodeMap.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }
}
