/*
 * Declares, as a COM import, the two members of Excel's Application interface that this program
 * calls, the Workbooks property and Quit, each reached by its dispatch id.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    [ComImport]
    [Guid("000208D5-0000-0000-C000-000000000046")]
    [CoClass(typeof(ApplicationClass))]
    [TypeIdentifier]
    public interface Application
    {
        [DispId(572)]
        Workbooks Workbooks
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(572)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(302)]
        void Quit();
    }

    /// <summary>
    /// Because the interface names this class as its coclass, new Application() creates it through
    /// COM by this class id.
    /// </summary>
    [ComImport]
    [Guid("00024500-0000-0000-C000-000000000046")]
    public class ApplicationClass
    {
    }
}
