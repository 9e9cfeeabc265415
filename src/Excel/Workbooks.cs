/*
 * Declares the collection of open workbooks; Add and Open each return a Workbook. Both carry
 * LCIDConversion, so the marshaler inserts the caller's locale ID as an extra unmanaged argument
 * at the given index, an argument the managed signature does not list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Microsoft.Office.Interop.Excel
{
    [ComImport]
    [Guid("000208DB-0000-0000-C000-000000000046")]
    [DefaultMember("_Default")]
    [TypeIdentifier]
    public interface Workbooks : IEnumerable
    {
        /// <summary>
        /// Template is at index 0, so LCIDConversion(1) puts the locale ID second, right after it;
        /// omitting Template passes Type.Missing.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(181)]
        [LCIDConversion(1)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Workbook Add([Optional][MarshalAs(UnmanagedType.Struct)][In] object Template);
        /// <summary>
        /// Only Filename is required. With the fourteen optional VARIANTs there are fifteen
        /// parameters, at indices 0 to 14, so LCIDConversion(15) places the locale ID after
        /// CorruptLoad.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1923)]
        [LCIDConversion(15)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Workbook Open([MarshalAs(UnmanagedType.BStr)][In] string Filename, [Optional][MarshalAs(UnmanagedType.Struct)][In] object UpdateLinks, [Optional][MarshalAs(UnmanagedType.Struct)][In] object ReadOnly, [Optional][MarshalAs(UnmanagedType.Struct)][In] object Format, [Optional][MarshalAs(UnmanagedType.Struct)][In] object Password, [Optional][MarshalAs(UnmanagedType.Struct)][In] object WriteResPassword, [Optional][MarshalAs(UnmanagedType.Struct)][In] object IgnoreReadOnlyRecommended, [Optional][MarshalAs(UnmanagedType.Struct)][In] object Origin, [Optional][MarshalAs(UnmanagedType.Struct)][In] object Delimiter, [Optional][MarshalAs(UnmanagedType.Struct)][In] object Editable, [Optional][MarshalAs(UnmanagedType.Struct)][In] object Notify, [Optional][MarshalAs(UnmanagedType.Struct)][In] object Converter, [Optional][MarshalAs(UnmanagedType.Struct)][In] object AddToMru, [Optional][MarshalAs(UnmanagedType.Struct)][In] object Local, [Optional][MarshalAs(UnmanagedType.Struct)][In] object CorruptLoad);
    }
}
