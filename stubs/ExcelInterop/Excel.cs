// Stand-in for Microsoft.Office.Interop.Excel, written from its only caller (FileMaker XlsxFile.cs):
// just the members XlsxFile uses. Microsoft Excel is a host program and is NOT rebuilt here; these
// interfaces only describe the COM objects of an installed Excel. The IIDs are those the Excel PIA docs
// list; all calls go late-bound through IDispatch by member name, so the vtable layout does not matter.
// Without Excel (e.g. under mono) creating Excel from its CLSID fails and XlsxFile shows its own message.
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    [ComImport, Guid("000208D5-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Application
    {
        Workbooks Workbooks { get; }
    }

    [ComImport, Guid("000208DB-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Workbooks
    {
        Workbook Open(string Filename);
        Workbook Add();
    }

    [ComImport, Guid("000208DA-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Workbook
    {
        Sheets Worksheets { get; }
        dynamic ActiveSheet { get; }
        string Path { get; }
        void SaveAs(object Filename);
        void Close(object SaveChanges);
    }

    [ComImport, Guid("000208D7-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Sheets : IEnumerable
    {
        dynamic Add();
    }

    [ComImport, Guid("000208D8-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Worksheet
    {
        string Name { get; set; }
        Range Cells { get; }
    }

    [ComImport, Guid("00020846-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Range
    {
        object this[object RowIndex, object ColumnIndex] { get; set; }
        object Clear();
    }
}
