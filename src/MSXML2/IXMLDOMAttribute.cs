/*
 * Declares the COM interface for an XML DOM attribute node, adding a read-only name and a
 * read/write value to the members inherited from IXMLDOMNode.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MSXML2
{
    [ComImport]
    [TypeIdentifier]
    [Guid("2933BF85-7B36-11D2-B20E-00C04F983E60")]
    public interface IXMLDOMAttribute : IXMLDOMNode
    {
        [DispId(118)]
        string name { [MethodImpl(MethodImplOptions.InternalCall), DispId(118)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        /// <summary>
        /// Marshalled as a VARIANT, so the value crosses as object.
        /// </summary>
        [DispId(120)]
        object value { [MethodImpl(MethodImplOptions.InternalCall), DispId(120)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(120)] [param: In] [param: MarshalAs(UnmanagedType.Struct)] set; }
    }
}
