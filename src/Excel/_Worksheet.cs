/*
 * Declares a worksheet's UsedRange, which returns the Range that covers its used cells; Rows,
 * Count and Cells are then read from that Range.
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
    [Guid("000208D8-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface _Worksheet
    {
		[DispId(412)]
		Microsoft.Office.Interop.Excel.Range UsedRange
		{
			// LCIDConversion(0) on the getter passes the locale ID as its first unmanaged
			// argument.
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(412)]
			[LCIDConversion(0)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
    }
}
