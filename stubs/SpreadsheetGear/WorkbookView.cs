// Stand-in for SpreadsheetGear 2012's WPF WorkbookView: a Control that holds the active workbook
// set and raises RangeSelectionChanged. It draws no grid, and Print writes the active sheet's cell
// values to standard output in place of a printer.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Controls;

namespace SpreadsheetGear.Windows.Controls
{
    public class RangeSelectionChangedEventArgs : EventArgs
    {
        public RangeSelectionChangedEventArgs(IRange rangeSelection)
        {
            RangeSelection = rangeSelection;
        }

        public IRange RangeSelection { get; private set; }
    }

    public class WorkbookView : Control
    {
        private readonly object _lock = new object();
        private WorkbookSet _workbookSet;

        public event EventHandler<RangeSelectionChangedEventArgs> RangeSelectionChanged;

        public WorkbookView()
        {
            ActiveWorkbookSet = Factory.GetWorkbookSet();
        }

        /// <summary>
        /// Locks the view for the calling thread; calls may nest.
        /// </summary>
        public void GetLock()
        {
            Monitor.Enter(_lock);
        }

        public void ReleaseLock()
        {
            Monitor.Exit(_lock);
        }

        public IWorkbookSet ActiveWorkbookSet
        {
            get { return _workbookSet; }
            set
            {
                _workbookSet = (WorkbookSet)value;
                _workbookSet.SelectionChanged = range =>
                {
                    if (RangeSelectionChanged != null)
                        RangeSelectionChanged(this, new RangeSelectionChangedEventArgs(range));
                };
            }
        }

        /// <summary>
        /// Setting a workbook shows its workbook set.
        /// </summary>
        public IWorkbook ActiveWorkbook
        {
            get { return _workbookSet.ActiveWorkbook; }
            set
            {
                ActiveWorkbookSet = ((Workbook)value).WorkbookSet;
                _workbookSet.ActiveWorkbook = (Workbook)value;
            }
        }

        public IWorkbookWindowInfo ActiveWorkbookWindowInfo
        {
            get { return _workbookSet.ActiveWorkbook; }
        }

        public IWorksheet ActiveWorksheet
        {
            get { return ActiveWorkbook.ActiveSheet; }
        }

        public IWorksheetWindowInfo ActiveWorksheetWindowInfo
        {
            get { return (Worksheet)ActiveWorksheet; }
        }

        public IRange RangeSelection
        {
            get { return ActiveWorksheetWindowInfo.RangeSelection; }
        }

        /// <summary>
        /// Writes "address<TAB>value" for each cell of the active sheet; there is no dialog to show.
        /// </summary>
        public void Print(bool showDialog)
        {
            Worksheet sheet = (Worksheet)ActiveWorksheet;
            foreach (KeyValuePair<string, object> cell in sheet.Values)
                Console.WriteLine(cell.Key + "\t" + cell.Value);
        }
    }
}
