// Stand-in for SpreadsheetGear 2012: a picture placed on a worksheet, in points from the sheet's
// top-left corner. A selected picture is also the shape selection.
using SpreadsheetGear.Shapes;

namespace SpreadsheetGear
{
    internal class Shape : IShape, ILineFormat, IShapeRange
    {
        public readonly Worksheet Worksheet;
        public readonly string Filename;
        public readonly double Left, Top, Width, Height;

        public Shape(Worksheet worksheet, string filename, double left, double top, double width, double height)
        {
            Worksheet = worksheet;
            Filename = filename;
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }

        public ILineFormat Line
        {
            get { return this; }
        }

        public bool Visible { get; set; }

        public void Delete()
        {
            Worksheet.Delete(this);
        }
    }
}
