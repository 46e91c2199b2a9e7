// Stand-in for DevExpress Spreadsheet's document API: a Workbook loads a document and saves it
// again, copied as it is, whatever format is asked for.
using System;
using System.IO;

namespace DevExpress.Spreadsheet
{
    public enum DocumentFormat
    {
        Xls
    }

    public class Workbook : IDisposable
    {
        private byte[] _document;

        public void LoadDocument(string fileName)
        {
            _document = File.ReadAllBytes(fileName);
        }

        public void SaveDocument(string fileName, DocumentFormat format)
        {
            File.WriteAllBytes(fileName, _document);
        }

        public void Dispose()
        {
            _document = null;
        }
    }
}
