/*
 * Declares the workbook's sheet collection. Index is marshalled as a VARIANT, so it can be a sheet
 * name or a number; the getter returns an IDispatch pointer typed as dynamic, so members on the
 * sheet are resolved at run time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Microsoft.Office.Interop.Excel
{
    [ComImport]
    [Guid("000208D7-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface Sheets : IEnumerable
    {
        [DispId(0)]
        [IndexerName("_Default")]
        dynamic this[[MarshalAs(UnmanagedType.Struct)][In] object Index]
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.IDispatch)]
            [DispId(0)]
            get;
        }
    }
}
