// Stand-in for SpreadsheetGear 2012: plain in-memory workbook sets, workbooks, worksheets and
// ranges. A workbook is saved as a text file of this stand-in's own: a header line, then one line
// a cell value, "sheet<TAB>address<TAB>value", where a range address marks a merged area.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using SpreadsheetGear.Shapes;

namespace SpreadsheetGear
{
    internal class WorkbookSet : IWorkbookSet, IWorkbooks
    {
        private readonly List<Workbook> _workbooks = new List<Workbook>();
        private int _added;

        public Workbook ActiveWorkbook;

        /// <summary>
        /// Set by the view that shows this set; called when a range is activated or selected.
        /// </summary>
        public Action<IRange> SelectionChanged;

        public IWorkbooks Workbooks
        {
            get { return this; }
        }

        public IWorkbook Add()
        {
            Workbook workbook = Open("Book" + ++_added);
            workbook.AddSheet("Sheet1");
            return workbook;
        }

        public Workbook Open(string fullName)
        {
            ActiveWorkbook = new Workbook(this, fullName);
            _workbooks.Add(ActiveWorkbook);
            return ActiveWorkbook;
        }

        public void Close(Workbook workbook)
        {
            _workbooks.Remove(workbook);
            ActiveWorkbook = _workbooks.Count > 0 ? _workbooks[_workbooks.Count - 1] : null;
        }
    }

    internal class Workbook : IWorkbook, IWorkbookWindowInfo
    {
        private const string Header = "SpreadsheetGear stand-in workbook";

        public readonly WorkbookSet WorkbookSet;

        public Workbook(WorkbookSet workbookSet, string fullName)
        {
            WorkbookSet = workbookSet;
            FullName = fullName;
            Worksheets = new List<IWorksheet>();
        }

        public string FullName { get; private set; }

        public string Name
        {
            get { return Path.GetFileName(FullName); }
        }

        public IWorksheet ActiveSheet { get; set; }

        public IList<IWorksheet> Worksheets { get; private set; }

        public Worksheet AddSheet(string name)
        {
            Worksheet sheet = new Worksheet(this, name);
            Worksheets.Add(sheet);
            if (ActiveSheet == null)
                ActiveSheet = sheet;
            return sheet;
        }

        public static Workbook Load(WorkbookSet workbookSet, string filename)
        {
            string[] lines = File.ReadAllLines(filename);
            if (lines.Length == 0 || lines[0] != Header)
                throw new IOException(filename + " is not a workbook this stand-in can read.");

            Workbook workbook = workbookSet.Open(Path.GetFullPath(filename));
            for (int i = 1; i < lines.Length; i++)
            {
                string[] fields = lines[i].Split(new char[] { '\t' }, 3);
                Worksheet sheet = (Worksheet)workbook.Find(fields[0]) ?? workbook.AddSheet(fields[0]);
                Range range = (Range)sheet.Cells[fields[1]];
                if (fields[1].Contains(":"))
                    sheet.Merges.Add(range);
                // Every value is read back as a string, so a number saved here comes back as text,
                // unlike a SpreadsheetGear workbook file, which keeps each value's type.
                sheet.Values[Range.Name(range.Row, range.Column)] = fields[2];
            }
            if (workbook.Worksheets.Count == 0)
                workbook.AddSheet("Sheet1");
            return workbook;
        }

        private IWorksheet Find(string name)
        {
            foreach (IWorksheet sheet in Worksheets)
                if (sheet.Name == name)
                    return sheet;
            return null;
        }

        public void Close()
        {
            WorkbookSet.Close(this);
        }

        /// <summary>
        /// Only cell values and the merged areas that hold them are written; fills, pictures, zoom
        /// and merges without a value are lost, unlike SpreadsheetGear, which saves them with the
        /// workbook.
        /// </summary>
        public void Save()
        {
            using (StreamWriter writer = new StreamWriter(FullName))
            {
                writer.WriteLine(Header);
                foreach (Worksheet sheet in Worksheets)
                {
                    foreach (KeyValuePair<string, object> cell in sheet.Values)
                    {
                        IRange mergeArea = sheet.Cells[cell.Key].MergeArea;
                        writer.WriteLine(sheet.Name + "\t" + mergeArea.Address.Replace("$", "") + "\t" + cell.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Every format is written as this stand-in's text file.
        /// </summary>
        public void SaveAs(string filename, FileFormat fileFormat)
        {
            FullName = Path.GetFullPath(filename);
            Save();
        }
    }

    internal class Worksheet : IWorksheet, IWorksheetWindowInfo, IShapes
    {
        /// <summary>
        /// Every column is 48 points wide and every row 15 points high.
        /// </summary>
        public const double ColumnWidth = 48, RowHeight = 15;

        public readonly Workbook Workbook;
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        public readonly Dictionary<string, Color> Fills = new Dictionary<string, Color>();
        public readonly List<Range> Merges = new List<Range>();
        public readonly List<Shape> Pictures = new List<Shape>();
        private Shape _selectedPicture;

        public Worksheet(Workbook workbook, string name)
        {
            Workbook = workbook;
            Name = name;
            Cells = new Range(this, 0, 0, 1048575, 16383);
            ActiveCell = RangeSelection = Cells["A1"];
            Zoom = 100;
        }

        public string Name { get; private set; }

        public int Index
        {
            get { return Workbook.Worksheets.IndexOf(this); }
        }

        public IRange Cells { get; private set; }

        public IShapes Shapes
        {
            get { return this; }
        }

        public int Zoom { get; set; }

        public IRange ActiveCell { get; private set; }

        public IRange RangeSelection { get; private set; }

        public IShapeRange ShapeSelection
        {
            get { return _selectedPicture; }
        }

        public double ColumnToPoints(double column)
        {
            return column * ColumnWidth;
        }

        public double RowToPoints(double row)
        {
            return row * RowHeight;
        }

        public void Select()
        {
            Workbook.ActiveSheet = this;
            SelectionChanged();
        }

        /// <summary>
        /// Selects the range, with its first cell active, as a click on the sheet does.
        /// </summary>
        public void Activate(Range range)
        {
            Workbook.ActiveSheet = this;
            RangeSelection = range;
            ActiveCell = range[Range.Name(0, 0)];
            _selectedPicture = null;
            SelectionChanged();
        }

        private void SelectionChanged()
        {
            if (Workbook.WorkbookSet.SelectionChanged != null)
                Workbook.WorkbookSet.SelectionChanged(RangeSelection);
        }

        /// <summary>
        /// The new picture is selected, as one inserted on the sheet is.
        /// </summary>
        public IShape AddPicture(string filename, double left, double top, double width, double height)
        {
            _selectedPicture = new Shape(this, filename, left, top, width, height);
            Pictures.Add(_selectedPicture);
            return _selectedPicture;
        }

        public void Delete(Shape picture)
        {
            Pictures.Remove(picture);
            if (_selectedPicture == picture)
                _selectedPicture = null;
        }
    }

    internal class Range : IRange, IInterior
    {
        public readonly Worksheet Worksheet;
        public readonly int Row, Column, LastRow, LastColumn;

        public Range(Worksheet worksheet, int row, int column, int lastRow, int lastColumn)
        {
            Worksheet = worksheet;
            Row = row;
            Column = column;
            LastRow = lastRow;
            LastColumn = lastColumn;
        }

        /// <summary>
        /// A1 name of a 0-based cell: (0, 27) gives "AB1".
        /// </summary>
        public static string Name(int row, int column)
        {
            return ColumnName(column) + (row + 1);
        }

        private static string ColumnName(int column)
        {
            string letter = ((char)('A' + column % 26)).ToString();
            return column < 26 ? letter : ColumnName(column / 26 - 1) + letter;
        }

        public IRange this[string address]
        {
            get
            {
                // Only A1-style cell and cell:cell addresses are handled here; whole rows or
                // columns such as "A:A" and defined names, which SpreadsheetGear accepts, are not.
                string[] cells = address.Replace("$", "").ToUpper().Split(':');
                int[] first = Parse(cells[0]), last = Parse(cells[cells.Length - 1]);
                return new Range(Worksheet, Row + first[0], Column + first[1], Row + last[0], Column + last[1]);
            }
        }

        /// <summary>
        /// 0-based row and column of a name such as "AB1".
        /// </summary>
        private static int[] Parse(string cell)
        {
            int row = 0, column = 0;
            foreach (char c in cell)
            {
                if (char.IsLetter(c))
                    column = column * 26 + c - 'A' + 1;
                else
                    row = row * 10 + c - '0';
            }
            return new int[] { row - 1, column - 1 };
        }

        public string Address
        {
            get
            {
                string first = "$" + ColumnName(Column) + "$" + (Row + 1);
                if (RowCount == 1 && ColumnCount == 1)
                    return first;
                return first + ":$" + ColumnName(LastColumn) + "$" + (LastRow + 1);
            }
        }

        /// <summary>
        /// The value of the first cell; a value set goes to every cell.
        /// </summary>
        public object Value
        {
            get { return Get(Worksheet.Values); }
            set { Set(Worksheet.Values, value); }
        }

        public IInterior Interior
        {
            get { return this; }
        }

        Color IInterior.Color
        {
            get { return Get(Worksheet.Fills); }
            set { Set(Worksheet.Fills, value); }
        }

        private T Get<T>(Dictionary<string, T> cells)
        {
            T value;
            cells.TryGetValue(Name(Row, Column), out value);
            return value;
        }

        private void Set<T>(Dictionary<string, T> cells, T value)
        {
            foreach (Range cell in this)
                cells[Name(cell.Row, cell.Column)] = value;
        }

        public bool MergeCells
        {
            get { return MergeArea != this; }
        }

        /// <summary>
        /// The merged area that holds the first cell, or else this range.
        /// </summary>
        public IRange MergeArea
        {
            get
            {
                foreach (Range merge in Worksheet.Merges)
                    if (merge.Row <= Row && Row <= merge.LastRow && merge.Column <= Column && Column <= merge.LastColumn)
                        return merge;
                return this;
            }
        }

        public int ColumnCount
        {
            get { return LastColumn - Column + 1; }
        }

        public int RowCount
        {
            get { return LastRow - Row + 1; }
        }

        public double Width
        {
            get { return ColumnCount * Worksheet.ColumnWidth; }
        }

        public double Height
        {
            get { return RowCount * Worksheet.RowHeight; }
        }

        public void Activate()
        {
            Worksheet.Activate(this);
        }

        public void ClearContents()
        {
            foreach (Range cell in this)
                Worksheet.Values.Remove(Name(cell.Row, cell.Column));
        }

        public IEnumerator GetEnumerator()
        {
            for (int row = Row; row <= LastRow; row++)
                for (int column = Column; column <= LastColumn; column++)
                    yield return new Range(Worksheet, row, column, row, column);
        }
    }
}
