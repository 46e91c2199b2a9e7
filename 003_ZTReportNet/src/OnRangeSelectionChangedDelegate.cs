/*
 * Callback signature carrying a selected range address and its one-based sheet index.
 */
namespace ZTReportNet
{
    public delegate void OnRangeSelectionChangedDelegate(string sRange, int nSheetIndex);
}
