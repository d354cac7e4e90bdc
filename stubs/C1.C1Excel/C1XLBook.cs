// Replacement for ComponentOne's C1.C1Excel C1XLBook, a commercial library that no registry serves.
// The workbook is kept in memory; Save and Load hand on to ClosedXML to write and read the .xlsx.
using ClosedXML.Excel;
using System;
using System.Drawing;
using System.IO;

namespace C1.C1Excel
{
    public enum CompatibilityMode { Excel2007 }

    public enum FileFormat { OpenXml }

    public class C1XLBook
    {
        public C1XLBook()
        {
            Sheets = new XLSheetCollection(this);
            Sheets.Add("Sheet1");
        }

        public XLSheetCollection Sheets { get; private set; }

        public CompatibilityMode CompatibilityMode { get; set; }

        public Font DefaultFont { get; set; } = new Font("Calibri", 11);

        // 1440 twips an inch, 96 pixels an inch
        public static int PixelsToTwips(double pixels)
        {
            return (int)Math.Round(pixels * 15);
        }

        public void Load(string path)
        {
            // Only cell values are read here; styles, row heights and column widths are dropped,
            // unlike C1Excel, which loads them.
            using (var workbook = new XLWorkbook(path))
            {
                Sheets = new XLSheetCollection(this);
                foreach (IXLWorksheet worksheet in workbook.Worksheets)
                {
                    XLSheet sheet = Sheets.Add(worksheet.Name);
                    foreach (IXLCell cell in worksheet.CellsUsed())
                        sheet[cell.Address.RowNumber - 1, cell.Address.ColumnNumber - 1].Value = cell.Value;
                }
            }
        }

        public void Save(Stream stream, FileFormat format)
        {
            using (var workbook = new XLWorkbook())
            {
                foreach (XLSheet sheet in Sheets)
                    sheet.WriteTo(workbook.Worksheets.Add(sheet.Name));
                workbook.SaveAs(stream);
            }
        }
    }
}
