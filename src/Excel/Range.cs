/*
 * Declares a block of worksheet cells, reached through _Worksheet.UsedRange. Rows and Cells each
 * return another Range over the same area, and Count gives how many items a Range holds, so
 * UsedRange.Rows.Count gives the number of used rows. The default indexer reads or writes a single
 * cell's value.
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
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("00020846-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface Range : IEnumerable
    {
        [DispId(258)]
        Range Rows
        {
            [MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)]
            [DispId(258)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// DispId 0 makes this the default member. Both indices are VARIANTs and the value comes
        /// back as dynamic, so Cells[2, 3] addresses row 2, column 3, counting from 1, and the
        /// value's type is only known at run time.
        /// </summary>
        [DispId(0)]
        [IndexerName("_Default")]
        dynamic this[[Optional][MarshalAs(UnmanagedType.Struct)][In] object RowIndex, [Optional][MarshalAs(UnmanagedType.Struct)][In] object ColumnIndex]
        {
            [MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)]
            [DispId(0)]
            [return: MarshalAsAttribute(UnmanagedType.Struct)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)]
            [DispId(0)]
            [param: In]
            [param: Optional]
            [param: MarshalAsAttribute(UnmanagedType.Struct)]
            set;
        }
        [DispId(118)]
        int Count
        {
            [MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)]
            [DispId(118)]
            get;
        }
        
        [DispId(238)]
        Range Cells
        {
            [MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)]
            [DispId(238)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
