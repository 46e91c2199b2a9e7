using System;
using System.Windows;

namespace ZTReportNet.Example
{
    /// <summary>
    /// ZTReportNet.Example.exe [report]: shows the report named on the command line, or else a new
    /// workbook, with a value filled into A1.
    /// </summary>
    class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            ReportViewer viewer = new ReportViewer();
            if (args.Length > 0)
                viewer.Open(args[0]);
            else
                viewer.CreateNew();
            viewer.FillData(1, "A1", "Filled by the example", 255, 255, 0);

            new Application().Run(new Window { Title = "ZTReportNet example", Content = viewer });
        }
    }
}
