/*
 * Declares workbook operations: closing, saving under a new name, running the pivot table wizard,
 * and reaching the sheet and connection collections. Sheets and Worksheets both return a Sheets
 * collection whose indexer yields sheets late-bound, and Connections leads to AddFromFile2. Close,
 * PivotTableWizard and SaveAs take optional VARIANT arguments and have an LCIDConversion index
 * equal to their parameter count, so the locale ID is appended after the last managed argument.
 */
using System;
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
    [Guid("000208DA-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface _Workbook
    {
        /// <summary>
        /// There are three parameters, at indices 0 to 2, so LCIDConversion(3) places the locale ID
        /// last; any omitted argument is passed as Type.Missing.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [LCIDConversion(3)]
        [DispId(277)]
        void Close([In][MarshalAs(UnmanagedType.Struct)][Optional] object SaveChanges, [MarshalAs(UnmanagedType.Struct)][In][Optional] object Filename, [MarshalAs(UnmanagedType.Struct)][In][Optional] object RouteWorkbook);
        /// <summary>
        /// Sheets and Worksheets share the Sheets interface but use different DispIds, 485 and 494,
        /// so they invoke different members of the workbook.
        /// </summary>
        [DispId(485)]
        Sheets Sheets
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(485)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        [DispId(494)]
        Sheets Worksheets
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(494)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        /// <summary>
        /// There are sixteen optional parameters, from SourceType at 0 through Connection at 15, so
        /// LCIDConversion(16) appends the locale ID after Connection.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(684)]
        [LCIDConversion(16)]
        void PivotTableWizard([MarshalAs(UnmanagedType.Struct)][In][Optional] object SourceType, [MarshalAs(UnmanagedType.Struct)][In][Optional] object SourceData, [MarshalAs(UnmanagedType.Struct)][In][Optional] object TableDestination, [In][MarshalAs(UnmanagedType.Struct)][Optional] object TableName, [MarshalAs(UnmanagedType.Struct)][Optional][In] object RowGrand, [MarshalAs(UnmanagedType.Struct)][In][Optional] object ColumnGrand, [In][MarshalAs(UnmanagedType.Struct)][Optional] object SaveData, [MarshalAs(UnmanagedType.Struct)][Optional][In] object HasAutoFormat, [Optional][In][MarshalAs(UnmanagedType.Struct)] object AutoPage, [Optional][MarshalAs(UnmanagedType.Struct)][In] object Reserved, [MarshalAs(UnmanagedType.Struct)][Optional][In] object BackgroundQuery, [MarshalAs(UnmanagedType.Struct)][In][Optional] object OptimizeCache, [In][MarshalAs(UnmanagedType.Struct)][Optional] object PageFieldOrder, [In][Optional][MarshalAs(UnmanagedType.Struct)] object PageFieldWrapCount, [MarshalAs(UnmanagedType.Struct)][Optional][In] object ReadData, [MarshalAs(UnmanagedType.Struct)][In][Optional] object Connection);
        /// <summary>
        /// Twelve parameters, from Filename at 0 through Local at 11, give LCIDConversion(12).
        /// AccessMode is the only typed enum rather than a VARIANT, and DefaultParameterValue makes
        /// it xlNoChange (1) when omitted.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1925)]
        [LCIDConversion(12)]
        void SaveAs([In][MarshalAs(UnmanagedType.Struct)][Optional] object Filename, [Optional][MarshalAs(UnmanagedType.Struct)][In] object FileFormat, [Optional][In][MarshalAs(UnmanagedType.Struct)] object Password, [MarshalAs(UnmanagedType.Struct)][Optional][In] object WriteResPassword, [In][MarshalAs(UnmanagedType.Struct)][Optional] object ReadOnlyRecommended, [Optional][MarshalAs(UnmanagedType.Struct)][In] object CreateBackup, [DefaultParameterValue(XlSaveAsAccessMode.xlNoChange)]
          [In]
          [Optional]
          XlSaveAsAccessMode AccessMode, [In]
          [Optional]
          [MarshalAs(UnmanagedType.Struct)]
          object ConflictResolution, [In]
          [Optional]
          [MarshalAs(UnmanagedType.Struct)]
          object AddToMru, [MarshalAs(UnmanagedType.Struct)]
          [Optional]
          [In]
          object TextCodepage, [Optional]
          [MarshalAs(UnmanagedType.Struct)]
          [In]
          object TextVisualLayout, [MarshalAs(UnmanagedType.Struct)][In][Optional] object Local);
        /// <summary>
        /// Returns the workbook's Connections collection, the entry point for AddFromFile2.
        /// </summary>
        [DispId(2513)]
        Connections Connections
        {
            [DispId(2513)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
