// Stand-in for SpreadsheetGear 2012: the interfaces, Factory, Color and FileFormat that ReportViewer
// uses, with one plain in-memory class behind each interface (Workbook.cs, Shapes.cs).
using System.Collections;
using System.Collections.Generic;
using SpreadsheetGear.Shapes;

namespace SpreadsheetGear
{
    public enum FileFormat
    {
        Excel8,
        Excel12,
        Excel12Macro
    }

    public struct Color
    {
        public byte R, G, B;

        public static Color FromArgb(int red, int green, int blue)
        {
            return new Color { R = (byte)red, G = (byte)green, B = (byte)blue };
        }
    }

    public static class Factory
    {
        public static IWorkbookSet GetWorkbookSet()
        {
            return new WorkbookSet();
        }

        /// <summary>
        /// Reads a workbook saved by this stand-in; any other file throws.
        /// </summary>
        public static IWorkbook GetWorkbook(string filename)
        {
            return Workbook.Load(new WorkbookSet(), filename);
        }
    }

    public interface IWorkbookSet
    {
        IWorkbooks Workbooks { get; }
    }

    public interface IWorkbooks
    {
        IWorkbook Add();
    }

    public interface IWorkbook
    {
        string Name { get; }
        string FullName { get; }
        IWorksheet ActiveSheet { get; }
        IList<IWorksheet> Worksheets { get; }
        void Close();
        void Save();
        void SaveAs(string filename, FileFormat fileFormat);
    }

    public interface IWorkbookWindowInfo
    {
        IWorksheet ActiveSheet { get; }
    }

    public interface IWorksheet
    {
        int Index { get; }
        string Name { get; }
        IRange Cells { get; }
        IShapes Shapes { get; }
        void Select();
    }

    public interface IWorksheetWindowInfo
    {
        int Zoom { get; set; }
        IRange ActiveCell { get; }
        IRange RangeSelection { get; }
        IShapeRange ShapeSelection { get; }
        double ColumnToPoints(double column);
        double RowToPoints(double row);
    }

    /// <summary>
    /// Enumerates its cells row by row.
    /// </summary>
    public interface IRange : IEnumerable
    {
        /// <summary>
        /// The cell or range at an address relative to this range, e.g. "B2" or "B2:D3".
        /// </summary>
        IRange this[string address] { get; }
        string Address { get; }
        object Value { get; set; }
        IInterior Interior { get; }
        bool MergeCells { get; }
        IRange MergeArea { get; }
        int ColumnCount { get; }
        int RowCount { get; }
        double Width { get; }
        double Height { get; }
        void Activate();
        void ClearContents();
    }

    public interface IInterior
    {
        Color Color { get; set; }
    }
}

namespace SpreadsheetGear.Shapes
{
    public interface IShapes
    {
        IShape AddPicture(string filename, double left, double top, double width, double height);
    }

    public interface IShape
    {
        ILineFormat Line { get; }
    }

    public interface ILineFormat
    {
        bool Visible { get; set; }
    }

    public interface IShapeRange
    {
        void Delete();
    }
}
