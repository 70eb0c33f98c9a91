/*
 * Declares the attribute-map interface: it counts its nodes, adds or replaces one by name, and
 * exposes COM enumeration so foreach can walk it.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MSXML2
{
    [ComImport]
    [TypeIdentifier]
    [DefaultMember("item")]
    [Guid("2933BF83-7B36-11D2-B20E-00C04F983E60")]
    public interface IXMLDOMNamedNodeMap : IEnumerable
    {
        /// <summary>
        /// Per the DOM, a node whose name already exists in the map replaces it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(84)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IXMLDOMNode setNamedItem([In] [MarshalAs(UnmanagedType.Interface)] IXMLDOMNode newItem);

        [DispId(74)]
        int length { [MethodImpl(MethodImplOptions.InternalCall), DispId(74)] get; }

        /// <summary>
        /// DispId -4 is the COM new-enum member; the custom marshaler turns its IEnumVARIANT into
        /// an IEnumerator, and new hides IEnumerable's version.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }
}
