/*
 * Declares the COM collection of workbook connections, reached through _Workbook.Connections.
 * AddFromFile2 creates a connection from a file and returns it as a WorkbookConnection, and
 * IEnumerable lets foreach walk the collection; calls go through IDispatch using each DispId.
 */
using System;
using System.Collections;
using System.Collections.Generic;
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
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("00024486-0000-0000-C000-000000000046")]
    [DefaultMember("_Default")]
    [TypeIdentifier]
    public interface Connections : IEnumerable
    {
        
        /// <summary>
        /// CreateModelConnection and ImportRelationships are optional VARIANTs; if a C# caller
        /// omits them, Type.Missing is passed in their place.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)]
        [DispId(3107)]
        [return: MarshalAs(UnmanagedType.Interface)]
        WorkbookConnection AddFromFile2([MarshalAs(UnmanagedType.BStr)][In] string Filename, [Optional][MarshalAs(UnmanagedType.Struct)][In] object CreateModelConnection, [Optional][MarshalAs(UnmanagedType.Struct)][In] object ImportRelationships);
    }
}
