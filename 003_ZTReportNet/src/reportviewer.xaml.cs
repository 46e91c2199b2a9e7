/*
 * Wraps a SpreadsheetGear workbookView control as a report viewer that can open, save, print,
 * zoom, read and write cells, and place pictures. Most public methods take the view's lock, work
 * on the active workbook, show any exception in a message box and release the lock in finally.
 * Zoom and DeleteContent have no catch, so their exceptions pass on to the caller. Sheet indexes
 * in the public cell methods are one-based and are reduced by one before Worksheets is indexed,
 * while both AddPicture overloads index Worksheets directly with a zero-based value. The Protect
 * flag makes PreviewKeyDown swallow keys, and selection changes are passed on through
 * OnRangeSelectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SpreadsheetGear.Windows.Controls;
using SpreadsheetGear.Shapes;
using SpreadsheetGear;

namespace ZTReportNet
{
    public partial class ReportViewer : UserControl
    {
        /// <summary>
        /// Set through ProtectContent and read by workbookView_PreviewKeyDown.
        /// </summary>
        public bool Protect { get; set; }

        /// <summary>
        /// Raised after each range selection change with the selection's address and the one-based
        /// sheet index.
        /// </summary>
        public event OnRangeSelectionChangedDelegate OnRangeSelectionChanged;

        public ReportViewer()
        {
            InitializeComponent();
            workbookView.ContextMenu = null; // 오른버튼 막기
        }

        // 새로운 문서 생성
        public void CreateNew()
        {
            workbookView.GetLock();
            try
            {
                // A fresh workbook set replaces the current one before the empty workbook is added
                // to it.
                workbookView.ActiveWorkbookSet = Factory.GetWorkbookSet();
                workbookView.ActiveWorkbookSet.Workbooks.Add();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
            finally
            {
                workbookView.ReleaseLock();
            }
        }

        // 문서 열기
        public void Open(string strPath)
        {
            // The lock is taken once and held until finally, on every path, the conversion
            // included.
            workbookView.GetLock();
            try
            {
                // An empty path returns at once; the finally block still releases the lock.
                if (0 == strPath.Length)
                    return;

                workbookView.ActiveWorkbook = Factory.GetWorkbook(strPath);			
            }
            catch (Exception)
            {
                try
                {
                    // The converted copy is written beside the original with ".xls" appended, so
                    // "report.xlsx" becomes "report.xlsx.xls"; the view then holds that copy, and
                    // ExcelFullName and SaveFile refer to it.
                    string strXlsPath = strPath + ".xls";

                    // Excel 2013 또는 Excel 2016 파일로 저장된 문서에 대해 읽기 에러가 발생할 경우
                    // 2003(xls) 형식으로 변경하여 불러오기를 시도함.
                    using (DevExpress.Spreadsheet.Workbook workbook = new DevExpress.Spreadsheet.Workbook())
                    {
                        workbook.LoadDocument(strPath);
                        workbook.SaveDocument(strXlsPath, DevExpress.Spreadsheet.DocumentFormat.Xls);
                    }

                    workbookView.ActiveWorkbook = Factory.GetWorkbook(strXlsPath);
                }
                catch (Exception e)
                {
                    // A failed conversion is only shown, and the workbook that was active before
                    // stays in the view.
                    MessageBox.Show(e.ToString());
                }
            }
            finally
            {
                workbookView.ReleaseLock();
            }
        }

        // 닫기(종료)
        public void Close()
        {
            try
            {
                // The same check is made again in finally, so when no view exists both the lock
                // and its release are skipped.
                if (null == workbookView)
                    return;
                
                workbookView.GetLock();

                if (null != workbookView.ActiveWorkbook)
                    workbookView.ActiveWorkbook.Close();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
            finally
            {
                if (null != workbookView)
                    workbookView.ReleaseLock();
            }
        }

        // 저장 
        public void SaveFile()
        {
            workbookView.GetLock();
            try
            {                
                workbookView.ActiveWorkbook.Save();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
            finally
            {
                workbookView.ReleaseLock();
            }
        }

        // 다른이름으로 저장
        public void SaveAsFile(string strPath)
        {
            workbookView.GetLock();
            try
            {
                // 확장자에 따라 파일 포멧을 다르게 설정
                string strExtension = System.IO.Path.GetExtension(strPath);
                // Matching ignores case, so "a.XLSX" gives Excel12 and ".xlsm" keeps macros; any
                // other extension, or none, saves in the Excel8 (xls) format.
                if (String.Equals(strExtension, ".xlsx", StringComparison.OrdinalIgnoreCase))
                    workbookView.ActiveWorkbook.SaveAs(strPath, FileFormat.Excel12);
                else if (String.Equals(strExtension, ".xlsm", StringComparison.OrdinalIgnoreCase))
                    workbookView.ActiveWorkbook.SaveAs(strPath, FileFormat.Excel12Macro);
                else
                    workbookView.ActiveWorkbook.SaveAs(strPath, FileFormat.Excel8);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
            finally
            {
                workbookView.ReleaseLock();
            }
        }

        // 화면확대(nPos : 10~400)
        public void Zoom(int nPos)
        {
            workbookView.GetLock();
            try
            {
                // An exception from setting Zoom reaches the caller, and finally still releases
                // the lock.
                IWorksheetWindowInfo worksheetWindowInfo = workbookView.ActiveWorksheetWindowInfo;                
                worksheetWindowInfo.Zoom = nPos;
            }
            finally
            {
                workbookView.ReleaseLock();
            }
        }

        // 문서 프린트
        public void Print()
        {
            workbookView.GetLock();
            try
            {
                workbookView.Print(true);                
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
            finally
            {
                workbookView.ReleaseLock();
            }
        }

        // 선택 영역 지움
        public void DeleteContent()
        {
            workbookView.GetLock();
            try
            {
                IWorksheetWindowInfo workSheetWindowInfo = workbookView.ActiveWorksheetWindowInfo;

                // With no range selection the method returns before shapes are examined, so
                // selected shapes are removed only after cell contents have been cleared.
                if (null == workSheetWindowInfo.RangeSelection)
                    return;

                workSheetWindowInfo.RangeSelection.ClearContents();

                // Selected shapes are deleted too, so one call clears both the cells and any
                // selected pictures.
                IShapeRange shapeRange = workSheetWindowInfo.ShapeSelection;
                if (null == shapeRange)
                    return;

                shapeRange.Delete();
            }
            finally
            {
                workbookView.ReleaseLock();
            }
        }

        // 문서보기와 편집하기 선택
        public void ProtectContent(bool bProtect)
        {
            // Only stores the flag; keyboard input is then blocked in workbookView_PreviewKeyDown.
            this.Protect = bProtect;
        }

        // 현재 Excel 문서명
        public string ExcelName()
        {
            // This getter and ExcelFullName read the active workbook without taking the view's
            // lock.
            return workbookView.ActiveWorkbook.Name;
        }

        // 현재 Excel 문서 filepath명
        public string ExcelFullName()
        {
            return workbookView.ActiveWorkbook.FullName;
        }

        //===============================================================
        // 엑셀하고 관련된 기능들을 추가 
        //===============================================================
        #region 엑셀관련
        // 현재 활성화된 셀이 있는 시트인덱스, 시트명, 셀주소를 돌려준다(범위선택):nCell, 셀주소 
        public void GetSelectRange(ref int nSheetIndex, ref string strSheetName, ref string strRange)
        {
            workbookView.GetLock();
            try
            {
                // Index is zero-based, so the first sheet is reported as 1.
                nSheetIndex = workbookView.ActiveWorkbook.ActiveSheet.Index + 1;                
                strSheetName = workbookView.ActiveWorkbook.ActiveSheet.Name;

                IWorksheetWindowInfo workSheetWindowInfo = workbookView.ActiveWorksheetWindowInfo;
                // Only the active cell's address is returned, not the whole selection; if an
                // exception is shown, the ref values keep whatever had been set up to that point.
                strRange = workSheetWindowInfo.ActiveCell.Address;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
            finally
            {
                workbookView.ReleaseLock();
            }
        }

        // SheetIndex 이동, CellAddress 셀선택
        public void SelectCellRange(int nSheetIndex, string strCellRange)
        {
            workbookView.GetLock();
            try
            {
                // nSheetIndex is one-based, so 1 addresses Worksheets[0].
                IWorksheet activeSheet = workbookView.ActiveWorkbook.Worksheets[nSheetIndex - 1];
                activeSheet.Cells[strCellRange].Activate();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
            finally
            {
                workbookView.ReleaseLock();
            }
        }

        // 병합된 셀의 가로, 세로 Count반환
        public bool GetMergeCellCount(int nSheetIndex, string strCell, ref int cx, ref int cy)
        {
            bool bMergedCell = false;
            workbookView.GetLock();
            try
            {
                IWorksheet activeSheet = workbookView.ActiveWorkbook.Worksheets[nSheetIndex - 1];
                // cx and cy are written only for a merged cell; otherwise they keep the caller's
                // values and false is returned, as it also is after a shown exception.
                bMergedCell = activeSheet.Cells[strCell].MergeCells;

                if (bMergedCell)
                {
                    IRange mergedRange = activeSheet.Cells[strCell].MergeArea;
                    // For a merge area B2:D3 this gives cx 3 and cy 2.
                    cx = mergedRange.ColumnCount;
                    cy = mergedRange.RowCount;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
            finally
            {
                workbookView.ReleaseLock();
            }
            return bMergedCell;
        }
        // 셀주소의 Data 반환
        public string GetData(int nSheetIndex, string strCell)
        {
            string strData = "";
            workbookView.GetLock();
            try
            {
                IWorksheet activeSheet = workbookView.ActiveWorkbook.Worksheets[nSheetIndex - 1];
                Object objData = activeSheet.Cells[strCell].Value;

                // An empty cell, and any exception, both yield an empty string; other values come
                // back in their ToString form.
                strData = (objData != null) ? objData.ToString() : ""; 
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
            finally
            {
                workbookView.ReleaseLock();
            }
            return strData;
        }

        // 셀주소에 Data 넣기
        public void FillData(int nSheetIndex, string strCell, string strValue)
        {
            workbookView.GetLock();
            try
            {
                IWorksheet activeSheet = workbookView.ActiveWorkbook.Worksheets[nSheetIndex - 1];
                // Selecting first makes the written cell's sheet the active sheet.
                activeSheet.Select();

                activeSheet.Cells[strCell].Value = strValue;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
            finally
            {
                workbookView.ReleaseLock();
            }
        }

        public void FillData(int nSheetIndex, string strCell, string strValue, int rValue, int gValue, int bValue)
        {
            workbookView.GetLock();
            try
            {
                IWorksheet activeSheet = workbookView.ActiveWorkbook.Worksheets[nSheetIndex - 1];
                activeSheet.Select();

                activeSheet.Cells[strCell].Value = strValue;
                // Fills the cell background with the given red, green and blue components.
                activeSheet.Cells[strCell].Interior.Color = SpreadsheetGear.Color.FromArgb(rValue, gValue, bValue);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
            finally
            {
                workbookView.ReleaseLock();
            }
        }


        /// <summary>
        /// Places a picture over one cell, or over its whole merge area, on the zero-based sheet
        /// nSheetIndex; FitImage scales and centres it.
        /// </summary>
        private void AddPicture(int nSheetIndex, string filename, IRange range)
        {
            // The image is loaded only to read its pixel size, and is released once that is read.
            // The shape itself is created from the file path.
            System.Drawing.Image image = System.Drawing.Image.FromFile(filename);

            IWorksheetWindowInfo wi = workbookView.ActiveWorksheetWindowInfo;
            // The corner comes from parsing range.Address: the zero-based column goes straight to
            // ColumnToPoints, and the one-based row is reduced by one for RowToPoints, so "$C$5"
            // gives column 2 and row index 4.
            System.Drawing.Point pt = ExcelUtility.GetCellIndexPos(range.Address);
            double left = wi.ColumnToPoints(pt.X);
            double top = wi.RowToPoints(pt.Y - 1);
            IRange cellRange;
            if (range.MergeCells)
            {
                cellRange = range.MergeArea;
            }
            else
            {
                cellRange = range;
            }
            // The origin is measured in the active worksheet window, and the size is taken from
            // the range itself or from its merge area.
            System.Drawing.RectangleF rcBound = new System.Drawing.RectangleF((float)left, (float)top, (float)cellRange.Width, (float)cellRange.Height);
            System.Drawing.RectangleF rcImage = new System.Drawing.RectangleF(0, 0, image.Width, image.Height);
            // The image is loaded only to read its pixel size; the shape is created from the file
            // path.
            image.Dispose();
            ExcelUtility.FitImage(ref rcImage, rcBound);
            IShape shape = workbookView.ActiveWorkbook.Worksheets[nSheetIndex].Shapes.AddPicture(filename, rcImage.X, rcImage.Y, rcImage.Width, rcImage.Height);
            // Gives the placed picture a visible outline.
            shape.Line.Visible = true;
        }

        public void AddPicture(int nSheetIndex, string filePath)
        {
            // An empty path, a missing file or an empty selection returns silently. This method
            // takes no lock itself; FillImageActiveCell calls it while holding one.
            if (string.IsNullOrEmpty(filePath) || !System.IO.File.Exists(filePath))
                return;

            // 선택된 영역을 이미지로 채우자.
            List<string> listAddress = GetSelectedCellsAddress();
            if (1 > listAddress.Count)
                return;

            System.Drawing.Image image = System.Drawing.Image.FromFile(filePath);

            IWorksheetWindowInfo wi = workbookView.ActiveWorksheetWindowInfo;
            // The bound runs from the first to the last address in the selection's enumeration:
            // for B2:C4 these are (1, 2) and (2, 4), so left is ColumnToPoints(1), top is
            // RowToPoints(1), right is ColumnToPoints(3) and bottom is RowToPoints(4), the lower
            // edge of row 4.
            System.Drawing.Point ptL = ExcelUtility.GetCellIndexPos(listAddress[0]);
            System.Drawing.Point ptR = ExcelUtility.GetCellIndexPos(listAddress[listAddress.Count - 1]);
            double left = wi.ColumnToPoints(ptL.X);
            double top = wi.RowToPoints(ptL.Y - 1);

            double right = wi.ColumnToPoints(ptR.X + 1);
            double bottom = wi.RowToPoints(ptR.Y);

            System.Drawing.RectangleF rcBound = new System.Drawing.RectangleF((float)left, (float)top, (float)(right - left), (float)(bottom - top));
            System.Drawing.RectangleF rcImage = new System.Drawing.RectangleF(0, 0, image.Width, image.Height);
            image.Dispose();
            ExcelUtility.FitImage(ref rcImage, rcBound);
            IShape shape = workbookView.ActiveWorkbook.Worksheets[nSheetIndex].Shapes.AddPicture(filePath, rcImage.X, rcImage.Y, rcImage.Width, rcImage.Height);
            shape.Line.Visible = true;
        }

        public void FillImageActiveCell(string strImagePath)
        {
            workbookView.GetLock();
            try
            {
                // ActiveWorksheet.Index is zero-based, which matches how AddPicture indexes
                // Worksheets.
                AddPicture(workbookView.ActiveWorksheet.Index, strImagePath);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
            finally
            {
                workbookView.ReleaseLock();
            }
        }

        // 셀주소에 이미지 넣기
        public void FillImage(int nSheetIndex, string strCell, string filename)
        {
            workbookView.GetLock();
            try
            {
                IRange range = workbookView.ActiveWorkbook.Worksheets[nSheetIndex - 1].Cells[strCell];
                // The one-based public index is reduced by one here for the private overload.
                AddPicture(nSheetIndex - 1, filename, range);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
            finally
            {
                workbookView.ReleaseLock();
            }
        }
        #endregion //--엑셀관련

        // 영역선택 되었을경우
        private void workbookView_RangeSelectionChanged(object sender, RangeSelectionChangedEventArgs e)
        {
            workbookView.GetLock();
            try
            {
                // The sheet index comes from the workbook window and is made one-based; the
                // address is that of the whole new selection and may span several cells.
                IWorkbookWindowInfo workbookWindowInfo = workbookView.ActiveWorkbookWindowInfo;
                IRange rangeSelection = e.RangeSelection;    

                // Nothing is raised when no handler is attached.
                if (OnRangeSelectionChanged != null)
                    OnRangeSelectionChanged(rangeSelection.Address, workbookWindowInfo.ActiveSheet.Index + 1);
            }
            finally
            {
                workbookView.ReleaseLock();
            }
        }

        private void workbookView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marking every key as handled in the preview stage keeps it from reaching the view,
            // so typing and editing keys do nothing while Protect is true.
            if (this.Protect)
                e.Handled = true;
        }

        #region 선택된 셀의 주소리스트 반환
        public List<string> GetSelectedCellsAddress()
        {
            // Adds each cell of the view's range selection one by one, so a B2:C3 selection yields
            // four addresses; no lock is taken here.
            List<string> listResult = new List<string>();

            IRange rangeSelect = workbookView.RangeSelection;
            foreach (IRange cell in rangeSelect)
            {
                listResult.Add(cell.Address);
            }

            return listResult;
        }
        #endregion //--선택된 셀의 주소리스트 반환
    }
}
