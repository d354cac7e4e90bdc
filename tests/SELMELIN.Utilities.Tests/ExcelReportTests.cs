/*
 * Exports lists through ExcelReport to .xlsx bytes and reads them back with ClosedXML, checking
 * sheet names, cell text, styles and layout. Visit carries each report attribute: column name and
 * position, a predefined list by key, an enum type for an int, an enum with a Description, a
 * hyperlink, and ignore. Answer mixes a positioned property with a plain one. Some tests chain
 * calls on one report, loading a template or making an empty sheet, writing into it and then
 * exporting. The later export then holds what the earlier calls wrote, so the report keeps its
 * workbook between calls.
 */
using C1.C1Excel;
using ClosedXML.Excel;
using SELMELIN.Utilities.Reporting;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Dynamic;
using System.IO;
using System.Linq;
using Xunit;

namespace SELMELIN.Utilities.Tests
{
    /// <summary>
    /// Kind 2 must show as Visit; Kind 5, which no member has, stays as the number 5.
    /// </summary>
    public enum VisitKind { Call = 1, Visit = 2 }

    /// <summary>
    /// The cell is expected to show the Description text, High priority, rather than the member
    /// name.
    /// </summary>
    public enum Priority { [Description("High priority")] High, Low }

    /// <summary>
    /// Amount has no attribute yet is expected as the eighth column after the seven positioned
    /// ones, and Secret must not appear at all.
    /// </summary>
    public class Visit
    {
        [ExcelReportColumn(columnName = "Customer", position = 0)]
        public string Customer { get; set; }
        [ExcelReportColumn(columnName = "Date", position = 1)]
        public DateTime Date { get; set; }
        [ExcelReportColumn(columnName = "Duration", position = 2)]
        public TimeSpan Duration { get; set; }
        [ExcelReportColumn(columnName = "Status", position = 3), ExcelReportList(predefKey = "status")]
        public int Status { get; set; }
        [ExcelReportColumn(columnName = "Kind", position = 4), ExcelReportEnumType(typeof(VisitKind))]
        public int Kind { get; set; }
        [ExcelReportColumn(columnName = "Priority", position = 5)]
        public Priority Priority { get; set; }
        [ExcelReportColumn(columnName = "Link", position = 6, isHyperlink = true)]
        public string Link { get; set; }
        public int Amount { get; set; }
        [ExcelReportIgnore]
        public string Secret { get; set; }
    }

    /// <summary>
    /// With headers off, the unattributed comment is expected in column 2, after score at position
    /// 0.
    /// </summary>
    public class Answer
    {
        public string comment { get; set; }
        [ExcelReportColumn(columnName = "Score", position = 0)]
        public int? score { get; set; }
    }

    public class ExcelReportTests
    {
        private static readonly DateTime VisitDate = new DateTime(2026, 12, 4, 9, 30, 0);

        /// <summary>
        /// Acme fills every column. Globex has a Status and a Kind found in neither the list nor
        /// the enum, and no link.
        /// </summary>
        private static List<Visit> Visits()
        {
            return new List<Visit>
            {
                new Visit { Customer = "Acme", Date = VisitDate, Duration = new TimeSpan(1, 30, 0), Status = 1, Kind = 2, Priority = Priority.High, Link = "https://example.com/acme", Amount = 7, Secret = "hidden" },
                new Visit { Customer = "Globex", Date = VisitDate, Duration = TimeSpan.Zero, Status = 9, Kind = 5, Priority = Priority.Low, Amount = 3 },
            };
        }

        /// <summary>
        /// Reads the first sheet unless another one-based index is given.
        /// </summary>
        private static IXLWorksheet Read(byte[] bytes, int sheet = 1)
        {
            return new XLWorkbook(new MemoryStream(bytes)).Worksheet(sheet);
        }

        [Fact]
        public void ExportExcel_WritesHeadersAttributesListsAndEnums()
        {
            var report = new ExcelReport<Visit>();
            Assert.True(report.AddPredefList("status", new List<Tuple<int, string>> { Tuple.Create(1, "Open") }));
            // A second list under the same key is refused, and the first stays in use: Acme's
            // Status 1 still shows Open.
            Assert.False(report.AddPredefList("status", new List<Tuple<int, string>>()));

            IXLWorksheet ws = Read(report.ExportExcel(Visits(), "Visits", true));

            Assert.Equal("Visits", ws.Name);
            Assert.Equal(new[] { "Customer", "Date", "Duration", "Status", "Kind", "Priority", "Link", "Amount" },
                new[] { 1, 2, 3, 4, 5, 6, 7, 8 }.Select(c => ws.Cell(1, c).GetString()));
            Assert.True(ws.Cell(1, 9).IsEmpty());
            Assert.True(ws.Cell(1, 1).Style.Font.Bold);
            Assert.Equal(XLBorderStyleValues.Thin, ws.Cell(1, 1).Style.Border.TopBorder);
            Assert.Equal("Acme", ws.Cell(2, 1).GetString());
            Assert.Equal(VisitDate, ws.Cell(2, 2).GetDateTime());
            // The date is stored as a date with the format dd/MM/yy HH:mm, and the TimeSpan below
            // as the text 01:30:00.
            Assert.Equal("dd/MM/yy HH:mm", ws.Cell(2, 2).Style.NumberFormat.Format);
            Assert.Equal("01:30:00", ws.Cell(2, 3).GetString());
            Assert.Equal("Open", ws.Cell(2, 4).GetString());
            Assert.Equal("9", ws.Cell(3, 4).GetString());
            Assert.Equal("Visit", ws.Cell(2, 5).GetString());
            Assert.Equal("5", ws.Cell(3, 5).GetString());
            Assert.Equal("High priority", ws.Cell(2, 6).GetString());
            Assert.Equal(new Uri("https://example.com/acme"), ws.Cell(2, 7).Hyperlink.ExternalAddress);
            Assert.False(ws.Cell(3, 7).HasHyperlink);
            Assert.Equal(7, ws.Cell(2, 8).GetDouble());

            // Without a status list, meeting the Status column throws KeyNotFoundException.
            Assert.Throws<KeyNotFoundException>(() => new ExcelReport<Visit>().ExportExcel(Visits(), "Visits", true));
        }

        [Fact]
        public void ExportExcel_WithoutHeadersKeepsPositionedColumnsAndEmptyScores()
        {
            var answers = new List<Answer> { new Answer { comment = "Late", score = null }, new Answer { comment = "Fine", score = 5 } };

            IXLWorksheet ws = Read(new ExcelReport<Answer>().ExportExcel(answers, "Answers", false));

            // With headers off, data starts on row 1, and a null score leaves its cell empty.
            Assert.Equal(new[] { "", "Late" }, new[] { 1, 2 }.Select(c => ws.Cell(1, c).GetString()));
            Assert.Equal(new[] { "5", "Fine" }, new[] { 1, 2 }.Select(c => ws.Cell(2, c).GetString()));
        }

        [Fact]
        public void ExportExcel_WithoutRowsStillReturnsANamedWorkbook()
        {
            IXLWorksheet ws = Read(new ExcelReport<Visit>().ExportExcel(new List<Visit>(), "Empty", true));
            Assert.Equal("Empty", ws.Name);
            // With no rows, even the headers are left out, though they were asked for.
            Assert.True(ws.Cell(1, 1).IsEmpty());
        }

        [Fact]
        public void ExportExcelEE_AddsTheTotalAndHidesTheTenthColumn()
        {
            var report = new ExcelReport<Visit>();
            // An empty status list only keeps Status from throwing KeyNotFoundException.
            report.AddPredefList("status", new List<Tuple<int, string>>());
            // Expected: Total on row 4 under the two data rows in column 4, the 42 beside it in
            // column 5, left-aligned data, and column 10 hidden.
            IXLWorksheet ws = Read(report.ExportExcelEE(Visits(), "Visits", true, null, 42));

            Assert.Equal("Globex", ws.Cell(3, 1).GetString());
            Assert.Equal(XLAlignmentHorizontalValues.Left, ws.Cell(2, 1).Style.Alignment.Horizontal);
            Assert.Equal("Total", ws.Cell(4, 4).GetString());
            Assert.Equal(42, ws.Cell(4, 5).GetDouble());
            Assert.True(ws.Column(10).IsHidden);
        }

        [Fact]
        public void ExportExcelWithDynamicProperties_StylesCellsAndAppliesOverrides()
        {
            var rows = new List<ExpandoObject> { Row(("name", "Ann"), ("state", "Late")), Row(("name", "Bob"), ("state", "On time")) };
            // Overrides apply to a cell whose value is Late. Colors are r,g,b text, and border
            // numbers follow XLLineStyleEnum: 2 is Medium and 6 is Double. Top is not overridden,
            // so it keeps the Thin of the plain data style.
            var overrides = new Dictionary<string, Dictionary<string, string>>
            {
                ["Late"] = new Dictionary<string, string> { ["BackColor"] = "255,0,0", ["SetBorderColor"] = "0,0,255", ["BorderBottom"] = "2", ["BorderLeft"] = "6" }
            };

            IXLWorksheet ws = Read(new ExcelReport<ExpandoObject>().ExportExcelWithDynamicProperties(rows, "Staff", new List<string> { "Name", "State" }, overrides));

            Assert.Equal("Staff", ws.Name);
            Assert.Equal("Name", ws.Cell(1, 1).GetString());
            // The header gets a 31,73,125 fill, a double bottom border and a height of 52.5
            // points, which is 1050 twips divided by 20 when saved.
            Assert.Equal(XLColor.FromArgb(31, 73, 125), ws.Cell(1, 1).Style.Fill.BackgroundColor);
            Assert.Equal(XLBorderStyleValues.Double, ws.Cell(1, 2).Style.Border.BottomBorder);
            Assert.Equal(52.5, ws.Row(1).Height);
            Assert.Equal("Late", ws.Cell(2, 2).GetString());
            Assert.Equal(XLColor.FromArgb(255, 0, 0), ws.Cell(2, 2).Style.Fill.BackgroundColor);
            Assert.Equal(XLColor.FromArgb(0, 0, 255), ws.Cell(2, 2).Style.Border.BottomBorderColor);
            Assert.Equal(XLBorderStyleValues.Medium, ws.Cell(2, 2).Style.Border.BottomBorder);
            Assert.Equal(XLBorderStyleValues.Double, ws.Cell(2, 2).Style.Border.LeftBorder);
            Assert.Equal(XLBorderStyleValues.Thin, ws.Cell(2, 2).Style.Border.TopBorder);
            // A cell that matches no override keeps the white fill and thin borders.
            Assert.Equal(XLColor.FromArgb(255, 255, 255), ws.Cell(3, 2).Style.Fill.BackgroundColor);
            Assert.Equal(XLBorderStyleValues.Thin, ws.Cell(3, 2).Style.Border.BottomBorder);
            Assert.Equal("Bob", ws.Cell(3, 1).GetString());
        }

        [Fact]
        public void ExportExcelWithMultipleSheets_WritesOneSheetPerList()
        {
            // A null header list keeps the attribute names, while a given list replaces them
            // (Client). An empty key is expected to become the sheet name Sheet - 1.
            var data = new Dictionary<string, Tuple<object, List<string>, Type>>
            {
                ["Visits"] = Tuple.Create((object)Visits(), (List<string>)null, typeof(Visit)),
                [""] = Tuple.Create((object)new List<Visit> { Visits()[1] }, new List<string> { "Client" }, typeof(Visit)),
            };

            var report = new ExcelReport<object>();
            report.AddPredefList("status", new List<Tuple<int, string>>());
            var workbook = new XLWorkbook(new MemoryStream(report.ExportExcelWithMultipleSheets(data, true)));

            Assert.Equal(new[] { "Visits", "Sheet - 1" }, workbook.Worksheets.Select(w => w.Name));
            Assert.Equal("Acme", workbook.Worksheet(1).Cell(2, 1).GetString());
            Assert.Equal("Globex", workbook.Worksheet(1).Cell(3, 1).GetString());
            Assert.Equal("Client", workbook.Worksheet(2).Cell(1, 1).GetString());
            Assert.Equal("Globex", workbook.Worksheet(2).Cell(2, 1).GetString());
        }

        [Fact]
        public void LoadExistingExcelFile_KeepsTheFileAndFillsIt()
        {
            // The template has headers on row 1 and Confidential on row 10, which is zero-based
            // row 9.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            using (var template = new XLWorkbook())
            {
                IXLWorksheet ws = template.Worksheets.Add("Template");
                new[] { "Customer", "Date", "Duration", "Status", "Kind", "Priority", "Link" }.Select((h, i) => ws.Cell(1, i + 1).Value = h).ToList();
                ws.Cell(10, 1).Value = "Confidential";
                template.SaveAs(path);
            }
            var report = new ExcelReport<Visit>();
            report.LoadExistingExcelFile(path, 1);
            // Row and column are zero-based, so 11,0 lands in row 12, column 1, and null at 9,0
            // empties the Confidential cell.
            report.WriteValueToSpecificCell("Prepared by QA", 11, 0, 0);
            report.WriteValueToSpecificCell(null, 9, 0, 0);
            report.AddPredefList("status", new List<Tuple<int, string>> { Tuple.Create(1, "Open") });

            // The test expects the loaded sheet, renamed Report, with its row 1 headers plus
            // Amount in column 8 and data from row 2, although the header flag is false.
            IXLWorksheet result = Read(report.ExportExcel(Visits(), "Report", false));
            File.Delete(path);

            Assert.Equal("Report", result.Name);
            Assert.Equal("Customer", result.Cell(1, 1).GetString());
            Assert.Equal("Amount", result.Cell(1, 8).GetString());
            Assert.Equal("Acme", result.Cell(2, 1).GetString());
            Assert.Equal("Open", result.Cell(2, 4).GetString());
            Assert.Equal("Globex", result.Cell(3, 1).GetString());
            Assert.Equal("", result.Cell(10, 1).GetString());
            Assert.Equal("Prepared by QA", result.Cell(12, 1).GetString());
        }

        [Fact]
        public void WriteDynamicPropToExcelCustom_WritesVisitsByDayWithFooter()
        {
            var friday = new DateTime(2026, 12, 4);
            var saturday = friday.AddDays(1);
            var rows = new List<ExpandoObject>
            {
                Row(("comments_04_december_2026", "Met buyer"), ("in_04_december_2026", "09:00"), ("out_04_december_2026", "10:00"), ("url_04_december_2026", "http://crm/1"),
                    ("comments_05_december_2026", ""), ("in_05_december_2026", ""), ("out_05_december_2026", ""), ("url_05_december_2026", "")),
                Row(("comments_04_december_2026", "Demo"), ("in_04_december_2026", "11:00"), ("out_04_december_2026", "12:00"), ("url_04_december_2026", ""),
                    ("comments_05_december_2026", " "), ("in_05_december_2026", ""), ("out_05_december_2026", ""), ("url_05_december_2026", "")),
            };
            var report = new ExcelReport<ExpandoObject>();
            // This first export only makes an empty Visits sheet. The two calls after it fill that
            // sheet, and the last export returns it.
            report.ExportExcelWithDynamicProperties(new List<ExpandoObject>(), "Visits");
            // Values come from keys named field_day_month_year for each day. Friday takes columns
            // 1 to 4: the date on row 2, the headers on row 3, then one row per input row from row
            // 4. An empty url leaves its cell empty.
            report.WriteDynamicPropToExcelCustom(rows, new List<DateTime> { friday, saturday }, 8m, 0, rows.Count);
            report.ConstructDataFooterCustom(8, 1, 8m, 2m, "25%");

            IXLWorksheet ws = Read(report.ExportExcelWithDynamicProperties(new List<ExpandoObject>(), "Visits"));

            // Both sides format with the current culture's long date, so the check does not depend
            // on the machine's language.
            Assert.Equal(friday.ToString("D"), ws.Cell(2, 1).GetString());
            Assert.Equal(XLColor.FromArgb(191, 191, 191), ws.Cell(2, 1).Style.Fill.BackgroundColor);
            Assert.Equal(XLColor.FromArgb(251, 212, 180), ws.Cell(2, 5).Style.Fill.BackgroundColor);
            Assert.Equal(new[] { "ΣΧΟΛΙΑ ΕΠΙΣΚΕΨΕΩΝ", "IN", "OUT", "URL" }, new[] { 1, 2, 3, 4 }.Select(c => ws.Cell(3, c).GetString()));
            Assert.Equal(new[] { "Met buyer", "09:00", "10:00", "http://crm/1" }, new[] { 1, 2, 3, 4 }.Select(c => ws.Cell(4, c).GetString()));
            Assert.True(ws.Cell(5, 4).IsEmpty());
            Assert.Equal("2", ws.Cell(6, 2).GetString());
            // The footer starts on row 6 under the two data rows, with a medium top border, and
            // ends with 25.00% on row 9.
            Assert.Equal(XLBorderStyleValues.Medium, ws.Cell(6, 1).Style.Border.TopBorder);
            Assert.Equal("25.00%", ws.Cell(9, 2).GetString());
            Assert.True(ws.Cell(4, 5).IsEmpty());
            Assert.Equal("0", ws.Cell(6, 6).GetString());
            Assert.Equal("2", ws.Cell(7, 6).GetString());
            Assert.Equal("ΣΥΝΟΛΟ MTD", ws.Cell(2, 9).GetString());
            Assert.Equal("2", ws.Cell(3, 9).GetString());
            Assert.Equal(XLColor.FromArgb(191, 191, 191), ws.Cell(2, 12).Style.Fill.BackgroundColor);
        }

        [Fact]
        public void AutoSizeColumns_FitsColumnsToTheirContent()
        {
            XLSheet sheet = new C1XLBook().Sheets[0];
            sheet[0, 0].Value = "Header that is skipped";
            sheet[1, 0].Value = "short";
            sheet[1, 1].Value = new string('W', 300);
            sheet[1, 2].Value = VisitDate;
            // A custom date format does not match the standard n, f or p pattern, so it is kept as
            // it is.
            var dateStyle = new XLStyle(sheet.Book) { Format = XLStyle.FormatDotNetToXL("dd/mm/yy HH:MM") };
            sheet[1, 2].Style = dateStyle;

            // Row 0 is skipped. The 300 Ws are capped at 500 pixels (7500 twips), short stays
            // under 100 pixels, and the date falls between the two.
            new ExcelReport<object>().AutoSizeColumns(sheet, 1);
            int shortWidth = sheet.Columns[0].Width;
            Assert.InRange(shortWidth, 1, C1XLBook.PixelsToTwips(100));
            Assert.Equal(C1XLBook.PixelsToTwips(500), sheet.Columns[1].Width);
            Assert.InRange(sheet.Columns[2].Width, shortWidth + 1, C1XLBook.PixelsToTwips(500));

            var saved = new MemoryStream();
            sheet.Book.Save(saved, FileFormat.OpenXml);
            // 7500 twips over 15 is 500 pixels, and over 7 is about 71.4 characters, checked to
            // one decimal place.
            Assert.Equal(500 / 7.0, Read(saved.ToArray()).Column(2).Width, 1);

            // From row 0 the long header counts, so column 0 widens, and column 1 is expected past
            // the 500-pixel width of the first call.
            ExcelReport<object>.AutoSizeColumns(ref sheet, 0);
            Assert.True(sheet.Columns[0].Width > shortWidth);
            Assert.True(sheet.Columns[1].Width > C1XLBook.PixelsToTwips(500));
        }

        /// <summary>
        /// Keys are set through the dictionary view, so names can be given as strings.
        /// </summary>
        private static ExpandoObject Row(params (string key, object value)[] values)
        {
            var row = new ExpandoObject();
            foreach (var (key, value) in values)
                ((IDictionary<string, object>)row)[key] = value;
            return row;
        }
    }
}
