/*
 * Builds Excel workbooks with the C1Excel library and returns each one as OpenXml bytes. There are
 * two export paths. One reads each item as an IDictionary<string, object> and takes its columns
 * from the keys of the first item. The other uses reflection over the public properties of T, or
 * of a supplied Type, and honours the ExcelReportIgnore, ExcelReportColumn, ExcelReportEnumType
 * and ExcelReportList attributes. Every path shares instance state: the book in report, the
 * current sheet, RowIndex, and propertiesNamesIndex, which maps property names to column indexes.
 * A mapping method must therefore run before any WriteValue call. AutoSizeColumns then measures
 * the written text to set column widths, and a finally block saves the book to a MemoryStream.
 */
using C1.C1Excel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Web.UI;

namespace SELMELIN.Utilities.Reporting
{
    /// <summary>
    /// Instance of Excel format
    /// </summary>
    /// <typeparam name="T">Object type of list of items</typeparam>
    public class ExcelReport<T>
    {
        #region Variables

        protected string sheetName;
        /// <summary>
        /// Lookup lists for ExcelReportList properties, keyed by list name. Each tuple pairs an
        /// integer code with the text to show in its place. AddPredefList fills this, and the
        /// string-key WriteValue overload reads it.
        /// </summary>
        protected Dictionary<string, List<Tuple<int, string>>> ludictionary = new Dictionary<string, List<Tuple<int, string>>>();
        /// <summary>
        /// The list being exported. mapColumnsWithDynamicProperties reads only its first element to
        /// decide the columns.
        /// </summary>
        protected List<T> DataList;
        protected List<object> DataListGeneric;
        protected List<int> registeredIndexes = new List<int>();
        /// <summary>
        /// Column map shared by the mapping methods, the WriteValue overloads and the header
        /// writers. An entry with index -1 has not been given a column yet. Lookups by name take
        /// the first entry that matches.
        /// </summary>
        protected List<Holder> propertiesNamesIndex = new List<Holder>();
        protected Type objType;
        protected Type propType;
        /// <summary>
        /// Current target sheet. Every cell write except WriteValueToSpecificCell goes to whichever
        /// sheet this points at, so the exports reassign it when they add a sheet.
        /// </summary>
        protected XLSheet sheet;
        /// <summary>
        /// One book per instance. Every export writes into this same book and saves all of its
        /// sheets, so sheets and cells left by an earlier call on the instance are part of the next
        /// output.
        /// </summary>
        protected C1XLBook report = new C1XLBook();
        private byte[] fileBytes = null;
        protected XLStyle HeaderStyling;
        protected XLStyle dateFormat;
        protected XLStyle numberFormat;
        protected XLStyle RowsStyle;
        protected XLStyle ColumnsStyle;
        protected XLStyle ImageStyle;
        /// <summary>
        /// Count of overflow sheets added when a sheet reaches 1,000,000 rows. It is also used as
        /// the position of the newest sheet in report.Sheets. It is never reset, so numbering
        /// continues across calls on one instance.
        /// </summary>
        protected int sheetCounter = 0;
        /// <summary>
        /// Next row to write. The mapping methods set it, and each exported item advances it by
        /// one.
        /// </summary>
        protected int RowIndex = 0;
        /// <summary>
        /// Set by the PropertyInfo WriteValue overload whenever it writes a property named
        /// questionnaire_question_answer_id. The same happens for score with the field below.
        /// </summary>
        protected int answerID = 0;
        protected int ColIndex = 0;
        /// <summary>
        /// Decides whether mapColumns writes a header row in row 0. The reflection exports
        /// overwrite it from their FileWithHeaders argument.
        /// </summary>
        protected bool hasHeaders = true;
        private int score;
        #endregion

        #region implementations

        /// <summary>
        /// Loads an Excel from path
        /// </summary>
        /// <param name="filePath">Path of the file</param>
        /// <param name="startRowIndex">Row index to start processing</param>
        public void LoadExistingExcelFile(string filePath, int startRowIndex)
        {
            // Reads the workbook into the shared book, so later exports on this instance add to
            // its content instead of starting from an empty book.
            report.Load(filePath);
            // Only the first sheet becomes the write target.
            sheet = report.Sheets[0];
            // The dynamic export starts its header at this row. In the reflection exports
            // mapColumns moves RowIndex to 1 when headers are on, whatever value it had before.
            RowIndex = startRowIndex;
        }
        /// <summary>
        /// Complex export function
        /// </summary>
        /// <param name="list">Dynamic list, basically it always designs the header from the list's first element (only first)</param>
        /// <param name="SheetName">Sheet's name</param>
        /// <param name="columnNames">Headers columns (addittional beside the list)</param>
        /// <param name="withDefaultExcelStyles">Default excel compatibility, like borders and formats</param>
        /// <param name="withDefaultHeaderStyles">Default header styles, like colors and borders</param>
        /// <param name="withDefaultCellStyles">Default cell styles, like colors and borders</param>
        /// <returns>An array of bytes</returns>
        public byte[] ExportExcelWithDynamicProperties(List<T> list, string SheetName, List<string> columnNames = null, Dictionary<string, Dictionary<string, string>> cellStyles = null, bool withDefaultExcelStyles = true, bool withDefaultHeaderStyles = true, bool withDefaultCellStyles = true)
        {
            // The catch only rethrows. Because the save sits in finally, fileBytes is refreshed
            // from the book even when an exception escapes, but then nothing is returned.
            try
            {
                // Excel 2007 mode allows up to 1,048,576 rows per sheet. The 1,000,000-row split
                // below stays under that limit.
                if (withDefaultExcelStyles)
                    report.CompatibilityMode = CompatibilityMode.Excel2007;
                sheet = report.Sheets[0];
                sheet.Name = SheetName;
                // With an empty list nothing is mapped or written, and the saved book holds only
                // the renamed first sheet.
                if (list.Count > 0)
                {
                    // Clears column positions left by an earlier export on this instance so that
                    // stale names cannot match keys.
                    propertiesNamesIndex.Clear();
                    DataList = list;
                    objType = typeof(T);
                    // Always created. When withDefaultHeaderStyles is false it keeps the library
                    // defaults, and the plain createHeaderRow overload is used instead.
                    XLStyle dynamicHeaderStyle = new XLStyle(report);
                    if (withDefaultExcelStyles)
                    {
                        dateFormat = new XLStyle(report);
                        ImageStyle = new XLStyle(report);
                        // Converts the .NET pattern to an Excel number format, so dates show as
                        // day/month/two-digit year with hours and minutes.
                        dateFormat.Format = XLStyle.FormatDotNetToXL("dd/MM/yy HH:mm");
                        numberFormat = new XLStyle(report);
                        numberFormat.Format = XLStyle.FormatDotNetToXL("n");
                        ColumnsStyle = new XLStyle(report);
                        ImageStyle.Font = new Font("Calibri", 13, FontStyle.Bold);
                        ImageStyle.ForeColor = Color.Blue;
                        sheet.DefaultRowHeight = 5;
                        sheet.Locked = false;
                    }
                    if (withDefaultHeaderStyles)
                    {
                        dynamicHeaderStyle.Font = new Font("Calibri", 13, FontStyle.Bold);
                        dynamicHeaderStyle.WordWrap = true;
                        dynamicHeaderStyle.ForeColor = Color.White;
                        dynamicHeaderStyle.BackColor = Color.FromArgb(31, 73, 125);
                        dynamicHeaderStyle.SetBorderColor(Color.Black);
                        dynamicHeaderStyle.AlignHorz = XLAlignHorzEnum.Center;
                        dynamicHeaderStyle.AlignVert = XLAlignVertEnum.Center;
                        dynamicHeaderStyle.BorderBottom = XLLineStyleEnum.Double;
                        dynamicHeaderStyle.BorderRight = XLLineStyleEnum.Double;
                        dynamicHeaderStyle.BorderTop = XLLineStyleEnum.Double;
                        dynamicHeaderStyle.BorderLeft = XLLineStyleEnum.Double;
                    }
                    // Writes the first item's keys as header labels in row RowIndex, gives each
                    // key a column, and leaves RowIndex on that row.
                    mapColumnsWithDynamicProperties(RowIndex);
                    // Remembers the header row so that autosizing of the first sheet starts there.
                    // Overflow sheets are autosized from row 0.
                    var startingPoint = RowIndex;
                    // The caller's labels are written by position into the same row that holds the
                    // key names, replacing them column by column. RowIndex then moves past the
                    // header row.
                    if (columnNames != null && columnNames.Count() > 0)
                    {
                        if (withDefaultHeaderStyles)
                            createHeaderRow(columnNames, dynamicHeaderStyle);
                        else
                            createHeaderRow(columnNames);
                        RowIndex++;
                    }
                    foreach (T listItem in DataList)
                    {
                        object obj = listItem;
                        // When rows 0 to 999,999 are used, the next item opens a sheet named after
                        // SheetName, for example Orders-1 and then Orders-2. The column map is
                        // kept, and only the caller's columnNames are repeated as a header there.
                        if (RowIndex == 1000000)
                        {
                            sheetCounter++;
                            report.Sheets.Add(SheetName + "-" + sheetCounter.ToString());
                            // Indexing by sheetCounter selects the sheet just added only while the
                            // book held exactly sheetCounter sheets before the Add.
                            sheet = report.Sheets[sheetCounter];
                            RowIndex = 0;
                            if (columnNames != null && columnNames.Count() > 0)
                            {
                                if (withDefaultHeaderStyles)
                                    createHeaderRow(columnNames, dynamicHeaderStyle);
                                else
                                    createHeaderRow(columnNames);
                                RowIndex++;
                            }
                        }
                        // Each item must implement IDictionary<string, object>, as an
                        // ExpandoObject does. Any other item throws InvalidCastException here, and
                        // the finally block still saves what was written.
                        IDictionary<string, Object> myobj = (IDictionary<string, Object>)obj;
                        foreach (var property in myobj)
                        {
                            // Only keys present in the first item have columns. Extra keys on
                            // later items are skipped, and keys missing from an item leave its
                            // cells empty.
                            if (!propertiesNamesIndex.Any(h => h.name == property.Key))
                                continue;
                            WriteValue(property, RowIndex, null);
                            // A fresh style is made for every cell, so an override for one cell
                            // cannot leak into its neighbours.
                            XLStyle dynamicCellStyle = new XLStyle(report);
                            if (withDefaultCellStyles)
                            {
                                dynamicCellStyle.Font = new Font("Times New Roman", 12);
                                dynamicCellStyle.WordWrap = true;
                                dynamicCellStyle.SetBorderColor(Color.Black);
                                dynamicCellStyle.AlignHorz = XLAlignHorzEnum.Center;
                                dynamicCellStyle.AlignVert = XLAlignVertEnum.Center;
                                dynamicCellStyle.BorderBottom = XLLineStyleEnum.Thin;
                                dynamicCellStyle.BorderRight = XLLineStyleEnum.Thin;
                                dynamicCellStyle.BorderTop = XLLineStyleEnum.Thin;
                                dynamicCellStyle.BorderLeft = XLLineStyleEnum.Thin;
                                dynamicCellStyle.BackColor = Color.White;
                            }
                            // The override is chosen by the text WriteValue has just put into this
                            // cell, so it must run after WriteValue.
                            if (cellStyles != null)
                                ApplyCellStylesOverride(property, dynamicCellStyle, cellStyles, withDefaultCellStyles);
                            sheet[RowIndex, propertiesNamesIndex.Where(h => h.name == property.Key).FirstOrDefault().index].Style = dynamicCellStyle;
                        }
                        RowIndex++;
                    }
                    // Autosizing runs only with the default Excel styles. The first sheet starts
                    // at the header row, and every later sheet starts at row 0 because
                    // startingPoint is reset after the first pass.
                    foreach (XLSheet inner_sheet in report.Sheets)
                    {
                        if(withDefaultExcelStyles)
                            AutoSizeColumns(inner_sheet, startingPoint);
                        startingPoint = 0;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                MemoryStream stream = new MemoryStream();
                // Saves in OpenXml format, which is the xlsx layout.
                report.Save(stream, FileFormat.OpenXml);
                fileBytes = stream.ToArray();
                stream.Dispose();
            }
            return fileBytes;
        }
        /// <summary>
        /// Overrides are keyed by cell text. For example, {"Late": {"BackColor": "255,0,0"}} paints
        /// every written cell whose text is Late in red. Nothing is applied unless
        /// withDefaultCellStyles is true. The cell is read at RowIndex, the row the caller is
        /// writing.
        /// </summary>
        protected void ApplyCellStylesOverride(KeyValuePair<string, object> property, XLStyle cellStyle, Dictionary<string, Dictionary<string, string>> cellStylesOverride, bool withDefaultCellStyles)
        {
            var h = propertiesNamesIndex.Where(x => x.name == property.Key).FirstOrDefault();
            // Value is never null here, because WriteValue stores string.Empty for null values.
            if (withDefaultCellStyles && cellStylesOverride.ContainsKey(sheet[RowIndex, h.index].Value.ToString()))
            {
                if (cellStylesOverride[sheet[RowIndex, h.index].Value.ToString()].ContainsKey("BackColor"))
                {
                    // Colours are given as "R,G,B". Convert.ToInt32 throws FormatException on
                    // non-numeric parts, a missing part throws IndexOutOfRangeException, and
                    // Color.FromArgb throws ArgumentException for components outside 0 to 255.
                    var rgb = cellStylesOverride[sheet[RowIndex, h.index].Value.ToString()]["BackColor"].Split(',');
                    int R = Convert.ToInt32(rgb[0]);
                    int G = Convert.ToInt32(rgb[1]);
                    int B = Convert.ToInt32(rgb[2]);
                    cellStyle.BackColor = Color.FromArgb(R, G, B);
                }
                if (cellStylesOverride[sheet[RowIndex, h.index].Value.ToString()].ContainsKey("SetBorderColor"))
                {
                    var rgb = cellStylesOverride[sheet[RowIndex, h.index].Value.ToString()]["SetBorderColor"].Split(',');
                    int R = Convert.ToInt32(rgb[0]);
                    int G = Convert.ToInt32(rgb[1]);
                    int B = Convert.ToInt32(rgb[2]);
                    cellStyle.SetBorderColor(Color.FromArgb(R, G, B));
                }
                if (cellStylesOverride[sheet[RowIndex, h.index].Value.ToString()].ContainsKey("BorderBottom"))
                {                    
                    // Border values are the numeric value of XLLineStyleEnum. The byte cast is
                    // unchecked, so 257 becomes 1.
                    cellStyle.BorderBottom = (XLLineStyleEnum)(byte)Convert.ToInt32(cellStylesOverride[sheet[RowIndex, h.index].Value.ToString()]["BorderBottom"].ToString());
                }
                if (cellStylesOverride[sheet[RowIndex, h.index].Value.ToString()].ContainsKey("BorderRight"))
                {
                    cellStyle.BorderRight = (XLLineStyleEnum)(byte)Convert.ToInt32(cellStylesOverride[sheet[RowIndex, h.index].Value.ToString()]["BorderRight"].ToString());
                }
                if (cellStylesOverride[sheet[RowIndex, h.index].Value.ToString()].ContainsKey("BorderTop"))
                {
                    cellStyle.BorderTop = (XLLineStyleEnum)(byte)Convert.ToInt32(cellStylesOverride[sheet[RowIndex, h.index].Value.ToString()]["BorderTop"].ToString());
                }
                if (cellStylesOverride[sheet[RowIndex, h.index].Value.ToString()].ContainsKey("BorderLeft"))
                {
                    cellStyle.BorderLeft = (XLLineStyleEnum)(byte)Convert.ToInt32(cellStylesOverride[sheet[RowIndex, h.index].Value.ToString()]["BorderLeft"].ToString());
                }
            }            
        }
        /// <summary>
        /// Writes straight to a sheet chosen by index and ignores the current sheet and RowIndex. A
        /// null value is stored as an empty string.
        /// </summary>
        public void WriteValueToSpecificCell(string value, int row, int column, int sheetIndex)
        {
            if(value != null)
                report.Sheets[sheetIndex][row, column].Value = value;
            else
                report.Sheets[sheetIndex][row, column].Value = string.Empty;
        }
        /// <summary>
        /// Prepares data based on object properties
        /// </summary>
        /// <param name="property">Property info</param>
        /// <param name="Row">Index of Row</param>
        private void WriteValue(KeyValuePair<string, object> property, int Row, Dictionary<string, Dictionary<string, string>> cellStyles = null)
        {
            
            // Keys that have no column in the map are ignored.
            var h = propertiesNamesIndex.Where(x => x.name == property.Key).FirstOrDefault();
            if (h != null)
            {                
                if (property.Value != null)
                {
                    sheet[Row, h.index].Value = property.Value;
                }
                else
                {
                    // Writing an empty string instead of leaving null keeps the cell text readable
                    // by ApplyCellStylesOverride.
                    sheet[Row, h.index].Value = string.Empty;
                }
            }
        }
        /// <summary>
        /// Maps colums for dynamic properties
        /// </summary>
        /// <param name="customRowIndex">Custom row(start) index, default 0</param>
        protected void mapColumnsWithDynamicProperties(int customRowIndex = 0)
        {
            // First throws on an empty list. The only caller checks Count > 0 before calling.
            var tItem = DataList.First<T>();
            IDictionary<string, Object> myobj = (IDictionary<string, Object>)tItem;
            foreach(var prop in myobj)
            {                
                propertiesNamesIndex.Add(new Holder(prop.Key, -1));
            }
            // Each key takes the first cell in row customRowIndex whose value is null, scanning
            // columns 0 to Count-1. On an empty row, keys Id, Name and Total land in columns 0, 1
            // and 2. A cell that already holds a non-string value makes the cast throw
            // InvalidCastException.
            foreach (var propertyname in propertiesNamesIndex)
            {
                if (propertyname.index == -1)
                {
                    for (int cell = 0; cell < propertiesNamesIndex.Count; cell++)
                    {
                        if ((string)sheet[customRowIndex, cell].Value == null)
                        {
                            sheet[customRowIndex, cell].Value = propertyname.name;
                            propertyname.index = cell;
                            break;
                        }
                    }
                }
            }
            // Leaves RowIndex on the header row, and the caller decides whether to move past it.
            RowIndex = customRowIndex;
        }
        /// <summary>
        /// Basic Export method
        /// </summary>
        /// <param name="list">Dynamic list, basically it always designs the header from the list's first element (only first)</param>
        /// <param name="SheetName">Sheet's name</param>
        /// <param name="FileWithHeaders">Checks if we want to print the header</param>
        /// <param name="columnNames">Headers columns (addittional beside the list)</param>
        /// <returns>An array of bytes</returns>
        public byte[] ExportExcel(List<T> list, string SheetName, bool FileWithHeaders, List<string> columnNames = null)
        {
            try
            {
                report.CompatibilityMode = CompatibilityMode.Excel2007;
                sheet = report.Sheets[0];
                sheet.Name = SheetName;
                if (list.Count > 0)
                {
                    // mapColumns reads this flag, so it must be set before the call.
                    hasHeaders = FileWithHeaders;
                    propertiesNamesIndex.Clear();
                    DataList = list;
                    objType = typeof(T);
                    HeaderStyling = new XLStyle(report);
                    dateFormat = new XLStyle(report);
                    ImageStyle = new XLStyle(report);
                    dateFormat.Format = XLStyle.FormatDotNetToXL("dd/MM/yy HH:mm");
                    numberFormat = new XLStyle(report);
                    numberFormat.Format = XLStyle.FormatDotNetToXL("n");
                    RowsStyle = new XLStyle(report);
                    ColumnsStyle = new XLStyle(report);
                    HeaderStyling.AlignHorz = XLAlignHorzEnum.Center;
                    HeaderStyling.Font = new Font("Calibri", 13, FontStyle.Bold);
                    HeaderStyling.ForeColor = Color.White;
                    HeaderStyling.BackColor = Color.FromArgb(150, 150, 150);
                    HeaderStyling.BorderBottom = XLLineStyleEnum.Double;
                    HeaderStyling.BorderRight = XLLineStyleEnum.Double;
                    HeaderStyling.BorderTop = XLLineStyleEnum.Double;
                    HeaderStyling.BorderLeft = XLLineStyleEnum.Double;
                    HeaderStyling.SetBorderColor(Color.FromName("Black"));
                    HeaderStyling.SetBorderStyle(XLLineStyleEnum.Thin);
                    ImageStyle.Font = new Font("Calibri", 13, FontStyle.Bold);
                    ImageStyle.ForeColor = Color.Blue;
                    RowsStyle.Font = new Font("Times New Roman", 12);
                    RowsStyle.WordWrap = true;
                    RowsStyle.AlignHorz = XLAlignHorzEnum.Center;
                    sheet.DefaultRowHeight = 5;
                    sheet.Locked = false;
                    // With headers, mapColumns writes row 0 and sets RowIndex to 1. Without
                    // headers, RowIndex becomes the passed value.
                    mapColumns(RowIndex);
                    // The caller's labels overwrite row 0 by position, whatever hasHeaders says.
                    // For example, ["Code","Name"] replaces the first two header cells, and the
                    // remaining columns keep their property or attribute names.
                    if (columnNames != null && columnNames.Count > 0)
                    {
                        for (int index = 0; index < columnNames.Count; index++)
                        {
                            sheet[0, index].Value = columnNames[index];
                        }
                    }
                    foreach (T listItem in DataList)
                    {
                        object obj = listItem;
                        // Sheet split at 1,000,000 rows, as in the dynamic export. createHeaderRow
                        // repeats the property names with RowsStyle, not the ExcelReportColumn
                        // names or the columnNames labels.
                        if (RowIndex == 1000000)
                        {
                            sheetCounter++;
                            report.Sheets.Add(SheetName + "-" + sheetCounter.ToString());
                            sheet = report.Sheets[sheetCounter];
                            RowIndex = 0;
                            if (hasHeaders)
                            {
                                createHeaderRow();
                                RowIndex++;
                            }
                        }
                        // The attribute checks run in a fixed order. Ignored properties are
                        // skipped, ExcelReportEnumType is checked before ExcelReportList, and a
                        // property carrying both goes through the enum overload.
                        foreach (PropertyInfo property in objType.GetProperties())
                        {
                            if (!Attribute.IsDefined(property, typeof(ExcelReportIgnore)))
                            {
                                if (Attribute.IsDefined(property, typeof(ExcelReportEnumType)))
                                {
                                    ExcelReportEnumType enumType = property.GetCustomAttribute<ExcelReportEnumType>(false);
                                    WriteValue(property, obj, RowIndex, enumType.Enumerator);
                                }
                                else if (Attribute.IsDefined(property, typeof(ExcelReportList)))
                                {
                                    ExcelReportList predefList = property.GetCustomAttribute<ExcelReportList>(false);
                                    WriteValue(property, obj, RowIndex, predefList.predefKey);
                                }
                                else
                                {
                                    WriteValue(property, obj, RowIndex);
                                }
                            }
                        }
                        // The row style applies to the whole row. Dates still get dateFormat on
                        // their own cells from WriteValue.
                        sheet.Rows[RowIndex].Style = RowsStyle;
                        RowIndex++;
                    }
                    foreach (XLSheet inner_sheet in report.Sheets)
                    {
                        // Autosizing starts at row 0, so header text counts toward each column's
                        // width.
                        AutoSizeColumns(inner_sheet, 0);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                MemoryStream stream = new MemoryStream();
                report.Save(stream, FileFormat.OpenXml);
                fileBytes = stream.ToArray();
                stream.Dispose();
            }
            return fileBytes;
        }
        /// <summary>
        /// Basic Export method, with certain changes. It also prints the sum based on the index
        /// </summary>
        /// <param name="list">Dynamic list, basically it always designs the header from the list's first element (only first)</param>
        /// <param name="SheetName">Sheet's name</param>
        /// <param name="FileWithHeaders">Checks if we want to print the header</param>
        /// <param name="columnNames">Headers columns (addittional beside the list)</param>
        /// <param name="sum">Printing sum enabler</param>
        /// <returns></returns>
        public byte[] ExportExcelEE(List<T> list, string SheetName, bool FileWithHeaders, List<string> columnNames = null, int sum = 0)
        {
            try
            {
                report.CompatibilityMode = CompatibilityMode.Excel2007;
                sheet = report.Sheets[0];
                sheet.Name = SheetName;
                if (list.Count > 0)
                {
                    hasHeaders = FileWithHeaders;
                    propertiesNamesIndex.Clear();
                    DataList = list;
                    objType = typeof(T);
                    HeaderStyling = new XLStyle(report);
                    dateFormat = new XLStyle(report);
                    ImageStyle = new XLStyle(report);
                    dateFormat.Format = XLStyle.FormatDotNetToXL("dd/MM/yy HH:mm");
                    numberFormat = new XLStyle(report);
                    numberFormat.Format = XLStyle.FormatDotNetToXL("n");
                    RowsStyle = new XLStyle(report);
                    ColumnsStyle = new XLStyle(report);
                    HeaderStyling.AlignHorz = XLAlignHorzEnum.Center;
                    HeaderStyling.Font = new Font("Calibri", 13, FontStyle.Bold);
                    HeaderStyling.ForeColor = Color.White;
                    HeaderStyling.BackColor = Color.FromArgb(150, 150, 150);
                    HeaderStyling.BorderBottom = XLLineStyleEnum.Double;
                    HeaderStyling.BorderRight = XLLineStyleEnum.Double;
                    HeaderStyling.BorderTop = XLLineStyleEnum.Double;
                    HeaderStyling.BorderLeft = XLLineStyleEnum.Double;
                    HeaderStyling.SetBorderColor(Color.FromName("Black"));
                    HeaderStyling.SetBorderStyle(XLLineStyleEnum.Thin);
                    ImageStyle.Font = new Font("Calibri", 13, FontStyle.Bold);
                    ImageStyle.ForeColor = Color.Blue;
                    RowsStyle.Font = new Font("Times New Roman", 12);
                    RowsStyle.WordWrap = true;
                    // Left alignment here is one of the differences from ExportExcel. The others
                    // are the header writer used after a split and the sum footer.
                    RowsStyle.AlignHorz = XLAlignHorzEnum.Left;
                    sheet.DefaultRowHeight = 5;
                    sheet.Locked = false;
                    mapColumns(RowIndex);
                    if (columnNames != null && columnNames.Count > 0)
                    {
                        for (int index = 0; index < columnNames.Count; index++)
                        {
                            sheet[0, index].Value = columnNames[index];
                        }
                    }
                    foreach (T listItem in DataList)
                    {
                        object obj = listItem;
                        if (RowIndex == 1000000)
                        {
                            sheetCounter++;
                            report.Sheets.Add(SheetName + "-" + sheetCounter.ToString());
                            sheet = report.Sheets[sheetCounter];
                            RowIndex = 0;
                            if (hasHeaders)
                            {
                                createHeaderRowEE();
                                RowIndex++;
                            }
                        }
                        foreach (PropertyInfo property in objType.GetProperties())
                        {
                            if (!Attribute.IsDefined(property, typeof(ExcelReportIgnore)))
                            {
                                if (Attribute.IsDefined(property, typeof(ExcelReportEnumType)))
                                {
                                    ExcelReportEnumType enumType = property.GetCustomAttribute<ExcelReportEnumType>(false);
                                    WriteValue(property, obj, RowIndex, enumType.Enumerator);
                                }
                                else if (Attribute.IsDefined(property, typeof(ExcelReportList)))
                                {
                                    ExcelReportList predefList = property.GetCustomAttribute<ExcelReportList>(false);
                                    WriteValue(property, obj, RowIndex, predefList.predefKey);
                                }
                                else
                                {
                                    WriteValue(property, obj, RowIndex);
                                }
                            }
                        }
                        sheet.Rows[RowIndex].Style = RowsStyle;
                        RowIndex++;
                    }
                    // A nonzero sum hides the tenth column (index 9) on the current sheet and adds
                    // a total row after the data. With a header and three items, the data fills
                    // rows 1 to 3. Total then goes in row 4, column D, and the sum in column E.
                    if (sum != 0)
                    {
                        sheet.Columns[9].Visible = false;
                        sheet.Rows.Insert(RowIndex);
                        sheet[RowIndex, 3].Value = "Total";
                        sheet[RowIndex, 4].Value = sum;
                    }
                    foreach (XLSheet inner_sheet in report.Sheets)
                    {
                        AutoSizeColumns(inner_sheet, 0);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                MemoryStream stream = new MemoryStream();
                report.Save(stream, FileFormat.OpenXml);
                fileBytes = stream.ToArray();
                stream.Dispose();
            }
            return fileBytes;
        }
        /// <summary>
        /// Export to excel with multiple sheets
        /// </summary>
        /// <param name="data">Data with a custom objecs which contain the designed list, the columns and the type of the object</param>
        /// <param name="FileWithHeaders">Checks if we want to print the header</param>
        /// <returns></returns>
        public byte[] ExportExcelWithMultipleSheets(Dictionary<string, Tuple<object, List<string>, Type>> data, bool FileWithHeaders)
        {
            try
            {
                report.CompatibilityMode = CompatibilityMode.Excel2007;
                int sheetIndex = 0;
                foreach (KeyValuePair<string, Tuple<object, List<string>, Type>> item in data)
                {
                    // The first entry reuses and renames sheet 0. Later entries add a sheet and
                    // restart RowIndex at 0 before mapColumns sets it.
                    if(sheetIndex == 0)
                    {
                        sheet = report.Sheets[0];
                        sheet.DefaultRowHeight = 5;
                        sheet.Name = item.Key;
                    }
                        
                    else
                    {
                        RowIndex = 0;
                        // A blank key gets a generated name such as "Sheet - 2", using the entry's
                        // position.
                        if (!string.IsNullOrWhiteSpace(item.Key))
                        {
                            report.Sheets.Add(item.Key);
                            // Selecting by sheetIndex picks the new sheet only while each earlier
                            // entry added exactly one sheet.
                            sheet = report.Sheets[sheetIndex];
                            sheet.DefaultRowHeight = 5;
                        }
                        else
                        {
                            report.Sheets.Add("Sheet - " + sheetIndex.ToString());
                            sheet = report.Sheets[sheetIndex];
                            sheet.DefaultRowHeight = 5;
                        }
                    }
                    HeaderStyling = new XLStyle(report);
                    dateFormat = new XLStyle(report);
                    ImageStyle = new XLStyle(report);
                    dateFormat.Format = XLStyle.FormatDotNetToXL("dd/MM/yy HH:mm");
                    numberFormat = new XLStyle(report);
                    numberFormat.Format = XLStyle.FormatDotNetToXL("n");
                    RowsStyle = new XLStyle(report);
                    ColumnsStyle = new XLStyle(report);
                    HeaderStyling.AlignHorz = XLAlignHorzEnum.Center;
                    HeaderStyling.Font = new Font("Calibri", 13, FontStyle.Bold);
                    HeaderStyling.ForeColor = Color.White;
                    HeaderStyling.BackColor = Color.FromArgb(150, 150, 150);
                    HeaderStyling.BorderBottom = XLLineStyleEnum.Double;
                    HeaderStyling.BorderRight = XLLineStyleEnum.Double;
                    HeaderStyling.BorderTop = XLLineStyleEnum.Double;
                    HeaderStyling.BorderLeft = XLLineStyleEnum.Double;
                    HeaderStyling.SetBorderColor(Color.FromName("Black"));
                    HeaderStyling.SetBorderStyle(XLLineStyleEnum.Thin);
                    ImageStyle.Font = new Font("Calibri", 13, FontStyle.Bold);
                    ImageStyle.ForeColor = Color.Blue;
                    RowsStyle.Font = new Font("Times New Roman", 12);
                    RowsStyle.WordWrap = true;
                    RowsStyle.AlignHorz = XLAlignHorzEnum.Center;
                    hasHeaders = FileWithHeaders;
                    propertiesNamesIndex.Clear();
                    // Columns come from the supplied type, not from T, so one instance can export
                    // lists of several types.
                    objType = item.Value.Item3;
                    // With headers this writes row 0 and sets RowIndex to 1. Without headers
                    // RowIndex becomes 0.
                    mapColumns();
                    if (item.Value.Item2 != null && item.Value.Item2.Count > 0)
                    {
                        for (int index = 0; index < item.Value.Item2.Count; index++)
                        {
                            sheet[0, index].Value = item.Value.Item2[index];
                        }
                    }
                    // Item1 must be enumerable at runtime, or the dynamic binder throws. Because
                    // listItem is dynamic, the WriteValue overload is chosen at runtime from the
                    // argument types.
                    foreach (dynamic listItem in (dynamic)item.Value.Item1)
                    {
                        foreach (PropertyInfo property in objType.GetProperties())
                        {
                            if (!Attribute.IsDefined(property, typeof(ExcelReportIgnore)))
                            {
                                if (Attribute.IsDefined(property, typeof(ExcelReportEnumType)))
                                {
                                    ExcelReportEnumType enumType = property.GetCustomAttribute<ExcelReportEnumType>(false);
                                    WriteValue(property, listItem, RowIndex, enumType.Enumerator);
                                }
                                else if (Attribute.IsDefined(property, typeof(ExcelReportList)))
                                {
                                    ExcelReportList predefList = property.GetCustomAttribute<ExcelReportList>(false);
                                    WriteValue(property, listItem, RowIndex, predefList.predefKey);
                                }
                                else
                                {
                                    WriteValue(property, listItem, RowIndex);
                                }
                            }
                        }
                        sheet.Rows[RowIndex].Style = RowsStyle;
                        RowIndex++;
                    }
                    sheetIndex++;
                    sheet.Locked = false;
                }
                foreach (XLSheet inner_sheet in report.Sheets)
                {
                    AutoSizeColumns(inner_sheet, 0);
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                MemoryStream stream = new MemoryStream();
                report.Save(stream, FileFormat.OpenXml);
                fileBytes = stream.ToArray();
                stream.Dispose();
            }
            return fileBytes;
        }

        /// <summary>
        /// Prepares data based on object properties
        /// </summary>
        /// <param name="property">Property info</param>
        /// <param name="obj">Object with data</param>
        /// <param name="Row">Index of Row</param>
        private void WriteValue(PropertyInfo property, object obj, int Row)
        {
            // Properties left out of the map, such as those marked ExcelReportIgnore, are skipped.
            var h = propertiesNamesIndex.Where(x => x.name == property.Name).FirstOrDefault();
            if (h != null)
            {
                var value = property.GetValue(obj, null);
                if (value != null)
                {
                    // The runtime type is used, so a Nullable<DateTime> holding a value arrives
                    // boxed as DateTime and takes the date path. propType is a field and is
                    // overwritten on every call.
                    propType = value.GetType();
                    if (propType.IsEnum)
                    {
                        // Enums are written as text from EnumExtensions.GetDescription. The early
                        // return also skips the answerID and score capture below.
                        sheet[Row, h.index].Value = EnumExtensions.GetDescription(value as Enum);
                        return;
                    }
                    if (propType == typeof(DateTime))
                    {
                        // The cell gets the date style before the DateTime is stored, so it keeps
                        // a real date that shows in the "dd/MM/yy HH:mm" format.
                        sheet[Row, h.index].Value = string.Empty;
                        sheet[Row, h.index].Style = dateFormat;
                        sheet[Row, h.index].Value =value;
                        return;
                    }
                    if (propType == typeof(TimeSpan))
                    {
                        // The "hh" specifier gives only the hours component, so a span of
                        // 1.02:03:04 is written as "02:03:04" and the day is dropped.
                        sheet[Row, h.index].Value = ((TimeSpan)value).ToString(@"hh\:mm\:ss");
                        return;
                    }
                    
                    // For a hyperlink column, the value's text becomes the link target, and the
                    // value is still written as the visible cell content.
                    if (Attribute.IsDefined(property, typeof(ExcelReportColumn)))
                    {
                        ExcelReportColumn attribute = property.GetCustomAttribute<ExcelReportColumn>(false);
                        if (attribute.isHyperlink)
                            sheet[Row, h.index].Hyperlink = value.ToString();
                    }
                    sheet[Row, h.index].Value = value;
                }
                else
                {
                    sheet[Row, h.index].Value = string.Empty;
                }

                // Runs after every non-returning path, including null values. Convert.ToInt32 on a
                // null string gives 0, and non-numeric text throws FormatException.
                if (h.name == "questionnaire_question_answer_id")
                {
                    answerID = Convert.ToInt32(value?.ToString());
                }
                if (h.name == "score")
                {
                    score = Convert.ToInt32(value?.ToString());
                }
            }
        }
        /// <summary>
        /// Prepares data based on object properties/and define list by aq given key
        /// </summary>
        /// <param name="property">Property info</param>
        /// <param name="obj">Object with data</param>
        /// <param name="Row">Index of Row</param>
        /// <param name="Key">Key of the predefined list</param>
        private void WriteValue(PropertyInfo property, object obj, int Row, string Key)
        {
            var h = propertiesNamesIndex.Where(p => p.name == property.Name).FirstOrDefault();
            if (h != null)
            {
                // Throws KeyNotFoundException if AddPredefList was never called for Key. The value
                // must be a boxed int, because unboxing any other type or null throws
                // InvalidCastException. With the list [(1,"Active"),(2,"Closed")], a value of 2 is
                // written as Closed.
                var list = ludictionary[Key].Where(x => x.Item1 == (int)property.GetValue(obj, null)).FirstOrDefault();
                if (list != null)
                {
                    sheet[Row, h.index].Value = list.Item2;
                }
                else
                {
                    // A code with no entry in the list is written unchanged, so a value of 5 in
                    // the example above stays 5.
                    sheet[Row, h.index].Value = property.GetValue(obj, null);
                }
            }
        }
        /// <summary>
        /// Prepares data based on object properties/and define Enumeration by a given type
        /// </summary>
        /// <param name="property">Property info</param>
        /// <param name="obj">Object with data</param>
        /// <param name="Row">Index of Row</param>
        /// <param name="enumType">Type of the enumeration</param>
        private void WriteValue(PropertyInfo property, object obj, int Row, Type enumType)
        {
            var h = propertiesNamesIndex.Where(x => x.name == property.Name).FirstOrDefault();
            if (h != null)
            {
                // Enum.IsDefined accepts a value of the enum's type or of its underlying integer
                // type. Other types throw ArgumentException, and null throws
                // ArgumentNullException. A defined number is written as the member name, and an
                // undefined number such as 99 is written raw.
                if (Enum.IsDefined(enumType, property.GetValue(obj, null)))
                {
                    sheet[Row, h.index].Value = Enum.ToObject(enumType, property.GetValue(obj, null)).ToString();
                }
                else
                    sheet[Row, h.index].Value = property.GetValue(obj, null);
            }
        }
        /// <summary>
        /// Sizes the columns of a sheet to fit their content, up to a maximum width
        /// </summary>
        /// <param name="sheet">inner_sheet to apply the size</param>
        /// <param name="start_row">starting row(after header if there is any)</param>
        public void AutoSizeColumns(XLSheet sheet, int start_row)
        {
            // A screen Graphics object is used only to measure text and is disposed after all
            // columns are done.
            using (Graphics gfx = Graphics.FromHwnd(IntPtr.Zero))
            {
                for (int col = 0; col < sheet.Columns.Count; ++col)
                {
                    int max_width = -1;
                    // Rows before start_row are left out, so a header placed above the data does
                    // not widen its column.
                    for (int row = start_row; row < sheet.Rows.Count; ++row)
                    {
                        object value = sheet[row, col].Value;
                        if (value == null) continue;

                        string str = value.ToString();

                        XLStyle style = sheet[row, col].Style;
                        // For formatted values, the Excel format is turned back into a .NET
                        // format, so that the measured text matches what the cell displays.
                        if (style != null && style.Format.Length > 0 &&
                            value is IFormattable)
                        {
                            string fmt = XLStyle.FormatXLToDotNet(style.Format);
                            str = ((IFormattable)value).ToString(fmt, System.Globalization.CultureInfo.CurrentCulture);
                        }

                        // start with the workbook default font
                        Font font = sheet.Book.DefaultFont;

                        if (style != null && style.Font != null)
                        {
                            font = style.Font;
                        }

                        // Adding "XX" pads each value by two characters, and Ceiling rounds the
                        // measured size up to whole pixels.
                        var size = System.Drawing.Size.Ceiling(gfx.MeasureString(str + "XX", font));
                        if (size.Width > max_width) max_width = size.Width;
                    }

                    // Columns with no values keep their width. Others are capped at 500 pixels, so
                    // a widest text of 620 pixels gives a 500-pixel column.
                    if (max_width > -1)
                    {
                        if (max_width > 500)
                            sheet.Columns[col].Width = C1XLBook.PixelsToTwips(500);
                        else
                            sheet.Columns[col].Width = C1XLBook.PixelsToTwips(max_width);
                    }

                }
            }
        }
        /// <summary>
        /// Sizes the columns of a sheet to fit their content, with extra padding
        /// </summary>
        /// <param name="sheet">inner_sheet to apply the size</param>
        /// <param name="start_row">starting row(after header if there is any)</param>
        public static void AutoSizeColumns(ref XLSheet sheet, int start_row)
        {
            // Same measuring as the instance overload, but with no 500-pixel cap and a 20-pixel
            // margin.
            using (Graphics gfx = Graphics.FromHwnd(IntPtr.Zero))
            {
                for (int col = 0; col < sheet.Columns.Count; ++col)
                {
                    int max_width = -1;
                    for (int row = start_row; row < sheet.Rows.Count; ++row)
                    {
                        object value = sheet[row, col].Value;
                        if (value == null) continue;

                        string str = value.ToString();

                        XLStyle style = sheet[row, col].Style;
                        if (style != null && style.Format.Length > 0 && value is IFormattable)
                        {
                            string fmt = XLStyle.FormatXLToDotNet(style.Format);
                            str = ((IFormattable)value).ToString(fmt, System.Globalization.CultureInfo.CurrentCulture);
                        }

                        // start with the workbook default font
                        Font font = sheet.Book.DefaultFont;

                        if (style != null && style.Font != null)
                        {
                            font = style.Font;
                        }

                        var size = System.Drawing.Size.Ceiling(gfx.MeasureString(str + "XX", font));
                        // The margin is stored with the maximum, so a later value must beat the
                        // previous width plus 20 to replace it. Widths 100, 110 and 130 give 120,
                        // then 120, then 150.
                        if (size.Width > max_width) max_width = size.Width + 20;
                    }

                    if (max_width > -1) sheet.Columns[col].Width = C1XLBook.PixelsToTwips(max_width);

                }
            }
        }
        /// <summary>
        /// Adds a custom list to the report, when we insert a numeric property to be printed as string
        /// </summary>
        /// <param name="key">Key of the predefined list</param>
        /// <param name="status">Collection of the tuples.Idex contains the saved and the string contains the value</param>
        /// <returns>True if the listha been created, otherwise returns false</returns>
        public bool AddPredefList(string key, List<Tuple<int, string>> status)
        {
            try
            {
                // Dictionary.Add throws on a duplicate or null key. That is reported as false, and
                // any existing list for the key is kept.
                ludictionary.Add(key, status);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the column map for objType. Columns named by ExcelReportColumn are fixed at their
        /// position, and the remaining properties fill free cells of row 0 in the order
        /// GetProperties returns them.
        /// </summary>
        protected void mapColumns(int customRowIndex = 0)
        {
            if (hasHeaders)
            {
                foreach (PropertyInfo prop in objType.GetProperties())
                {
                    if (!Attribute.IsDefined(prop, typeof(ExcelReportIgnore)))
                    {
                        if (Attribute.IsDefined(prop, typeof(ExcelReportColumn)))
                        {
                            ExcelReportColumn headerAttribute = prop.GetCustomAttribute<ExcelReportColumn>(false);
                            // The attribute's label is written straight into row 0. Two properties
                            // with the same position share that column, and the later label wins.
                            sheet[0, headerAttribute.position].Value = headerAttribute.columnName;
                            propertiesNamesIndex.Add(new Holder(prop.Name, headerAttribute.position));
                        }
                        else
                        {
                            propertiesNamesIndex.Add(new Holder(prop.Name, -1));
                        }
                    }
                }
                // Unplaced properties take the first empty cell in row 0. For A (position 1, label
                // Alpha), B and C, the label Alpha is in column 1, so B takes column 0 and C takes
                // column 2.
                foreach (var propertyname in propertiesNamesIndex)
                {
                    if (propertyname.index == -1)
                    {
                        for (int cell = 0; cell < propertiesNamesIndex.Count; cell++)
                        {
                            if ((string)sheet[0, cell].Value == null)
                            {
                                sheet[0, cell].Value = propertyname.name;
                                propertyname.index = cell;
                                break;
                            }
                        }
                    }
                }
                // The header style applies to the whole row, and data then starts at row 1.
                sheet.Rows[0].Style = HeaderStyling;
                RowIndex = 1;
            }
            else
            {
                foreach (PropertyInfo prop in objType.GetProperties())
                {
                    if (Attribute.IsDefined(prop, typeof(ExcelReportIgnore)))
                        continue;
                    if (Attribute.IsDefined(prop, typeof(ExcelReportColumn)))
                    {
                        ExcelReportColumn headerAttribute = prop.GetCustomAttribute<ExcelReportColumn>(false);
                        propertiesNamesIndex.Add(new Holder(prop.Name, headerAttribute.position));
                    }
                    else
                    {
                        propertiesNamesIndex.Add(new Holder(prop.Name, -1));
                    }
                }
                foreach (var propertyname in propertiesNamesIndex)
                {
                    if (propertyname.index == -1)
                    {
                        for (int cell = 0; cell < propertiesNamesIndex.Count; cell++)
                        {
                            // Attribute columns have no label in row 0 in this branch, so the
                            // extra index check stops unplaced properties from taking a column an
                            // attribute has reserved.
                            if ((string)sheet[0, cell].Value == null && !propertiesNamesIndex.Any(p => p.index == cell))
                            {
                                sheet[0, cell].Value = propertyname.name;
                                propertyname.index = cell;
                                break;
                            }
                        }
                    }
                }
                RowIndex = customRowIndex;
            }
        }
        /// <summary>
        /// Rewrites row 0 of the current sheet with the raw property names at their mapped columns.
        /// The overflow sheets of ExportExcel use it.
        /// </summary>
        protected void createHeaderRow()
        {
            for (int index = 0; index < propertiesNamesIndex.Count; index++)
            {
                sheet[0, propertiesNamesIndex[index].index].Value = propertiesNamesIndex[index].name;
            }
            sheet.Rows[0].Style = RowsStyle;
        }
        protected void createHeaderRowEE()
        {
            for (int index = 0; index < propertiesNamesIndex.Count; index++)
            {
                sheet[0, propertiesNamesIndex[index].index].Value = propertiesNamesIndex[index].name;
            }
            sheet.Rows[0].Style = RowsStyle;
        }
        /// <summary>
        /// Writes the labels by position into row RowIndex. Passing a style also sets that row to
        /// 70 pixels high and styles each label cell. Without a style the row keeps its height and
        /// the cells stay unstyled.
        /// </summary>
        protected void createHeaderRow(List<string> columnNames, XLStyle headerStyle = null)
        {
            for (int index = 0; index < columnNames.Count; index++)
            {
                if(headerStyle != null)
                    sheet.Rows[RowIndex].Height = C1XLBook.PixelsToTwips(70);
                sheet[RowIndex, index].Value = columnNames[index];
                if (headerStyle != null)
                    sheet[RowIndex, index].Style = headerStyle;
            }
        }
        /// <summary>
        /// Lays out one block of four columns per date, starting at column from. Each block has the
        /// long date in row 1 and column labels in row 2. Below those come one row per item, then
        /// four summary rows.
        /// </summary>
        public void WriteDynamicPropToExcelCustom(List<T> list, List<DateTime> DynamicColNames, decimal sum_visit_target, int from, int count)
        {
            IDictionary<string, Object> ObjProperties = null;
            // hor is the block's first column and moves four columns right for each date, so from
            // = 2 puts dates at columns 2, 6 and 10. ver is the row and restarts at 1 for every
            // date.
            var hor = from;
            var ver = 0;
            var header_BackColor = Color.FromArgb(191, 191, 191);
            int sumPerDay = 0;
            int MonthToDay = 0;
            string vsTargetPerc = string.Empty;
            DynamicColNames.ForEach(col => {
                ver = 1;
                sumPerDay = 0;
                // Saturday and Sunday blocks get a different header colour from weekdays.
                if (col.DayOfWeek == DayOfWeek.Saturday || col.DayOfWeek == DayOfWeek.Sunday)
                    header_BackColor = Color.FromArgb(251, 212, 180);
                else
                    header_BackColor = Color.FromArgb(191, 191, 191);
                // The "D" long-date pattern follows the current culture.
                SetStyleAndValueCustom(col.ToString("D"), ver, hor, header_BackColor);
                SetStyleAndValueCustom("ΣΧΟΛΙΑ ΕΠΙΣΚΕΨΕΩΝ", ++ver, hor, header_BackColor);
                SetStyleAndValueCustom("IN", ver, hor + 1, header_BackColor);
                SetStyleAndValueCustom("OUT", ver, hor + 2, header_BackColor);
                SetStyleAndValueCustom("URL", ver, hor + 3, header_BackColor);
                ver++;
                foreach (T listItem in list)
                {
                    object obj = listItem;
                    ObjProperties = (IDictionary<string, Object>)obj;
                    // Item keys are a prefix plus the date in the invariant pattern "dd - MMMM -
                    // yyyy", with " - " replaced by "_" and the text lowercased. The 5th of March
                    // gives comments_05_march_ followed by the year. A missing key throws
                    // KeyNotFoundException, and a null value throws on ToString.
                    if (!string.IsNullOrWhiteSpace(ObjProperties["comments_" + col.ToString("dd - MMMM - yyyy", System.Globalization.CultureInfo.InvariantCulture).Replace(" - ","_").ToLower()].ToString()))
                    {
                        SetStyleAndValueCustom(ObjProperties["comments_" + col.ToString("dd - MMMM - yyyy", System.Globalization.CultureInfo.InvariantCulture).Replace(" - ", "_").ToLower()].ToString(), ver, hor, Color.White);
                        SetStyleAndValueCustom(ObjProperties["in_" + col.ToString("dd - MMMM - yyyy", System.Globalization.CultureInfo.InvariantCulture).Replace(" - ", "_").ToLower()].ToString(), ver, hor + 1, Color.White);
                        SetStyleAndValueCustom(ObjProperties["out_" + col.ToString("dd - MMMM - yyyy", System.Globalization.CultureInfo.InvariantCulture).Replace(" - ", "_").ToLower()].ToString(), ver, hor + 2, Color.White);
                        if (!string.IsNullOrWhiteSpace(ObjProperties["url_" + col.ToString("dd - MMMM - yyyy", System.Globalization.CultureInfo.InvariantCulture).Replace(" - ", "_").ToLower()].ToString()))
                        {
                            SetStyleAndValueCustom(ObjProperties["url_" + col.ToString("dd - MMMM - yyyy", System.Globalization.CultureInfo.InvariantCulture).Replace(" - ", "_").ToLower()].ToString(), ver, hor + 3, Color.White);
                        }
                        // Only items with non-blank comments fill in IN, OUT and URL and count as
                        // a visit. Items without comments still take a row, so rows stay aligned
                        // across date blocks.
                        sumPerDay++;
                    }                    
                    ver++;
                }
                // Visits add up over the dates in list order, so each block's month-to-day figure
                // includes every earlier date.
                MonthToDay = MonthToDay + sumPerDay;
                // A zero target leaves the percentage empty. Otherwise 30 visits against a target
                // of 120 gives 0.25 × 100, shown as 25.00%, with the current culture's decimal
                // separator.
                if (sum_visit_target != 0)
                    vsTargetPerc = (Math.Round(((decimal)MonthToDay / sum_visit_target) * 100, 2)).ToString() + "%";
                SetStyleAndValueCustom("ΣΥΝΟΛΟ ΕΠΙΣΚΕΨΕΩΝ ΗΜΕΡΑΣ", ver, hor, Color.FromArgb(214, 227, 188), XLLineStyleEnum.Medium);
                SetStyleAndValueCustom(sumPerDay.ToString(), ver, hor + 1, Color.White, XLLineStyleEnum.Medium);
                ver++;
                SetStyleAndValueCustom("MONTH TO DAY", ver, hor, Color.FromArgb(196, 189, 151), XLLineStyleEnum.Medium);
                SetStyleAndValueCustom(MonthToDay.ToString(), ver, hor + 1, Color.White, XLLineStyleEnum.Medium);
                ver++;
                SetStyleAndValueCustom("ΣΤΟΧΟΣ ΜΗΝΑ", ver, hor, Color.FromArgb(229, 184, 183), XLLineStyleEnum.Medium);
                SetStyleAndValueCustom(sum_visit_target.ToString(), ver, hor + 1, Color.White, XLLineStyleEnum.Medium);
                ver++;
                SetStyleAndValueCustom("VS  ΣΤΟΧΟΥ", ver, hor, Color.FromArgb(229, 184, 183), XLLineStyleEnum.Medium);
                SetStyleAndValueCustom(vsTargetPerc, ver, hor + 1, Color.White, XLLineStyleEnum.Medium);
                ver++;
                ver++;
                hor = hor + 4;
            });
        }
        /// <summary>
        /// Each call creates a new style for the cell. Borders default to thin, and the summary
        /// rows pass medium.
        /// </summary>
        protected void SetStyleAndValueCustom(string value, int vertical, int horizontal, Color c, XLLineStyleEnum cellBorders = XLLineStyleEnum.Thin)
        {
            //creating style for dynamic columns
            sheet[vertical, horizontal].Value = value;
            XLStyle dynamicCellStyle = new XLStyle(report);
            dynamicCellStyle.Font = new Font("Times New Roman", 12);
            dynamicCellStyle.SetBorderColor(Color.Black);
            dynamicCellStyle.BorderBottom = cellBorders;
            dynamicCellStyle.BorderRight = cellBorders;
            dynamicCellStyle.BorderTop = cellBorders;
            dynamicCellStyle.BorderLeft = cellBorders;
            dynamicCellStyle.AlignHorz = XLAlignHorzEnum.Center;
            dynamicCellStyle.AlignVert = XLAlignVertEnum.Center;
            dynamicCellStyle.WordWrap = true;
            dynamicCellStyle.BackColor = c;
            sheet[vertical, horizontal].Style = dynamicCellStyle;
        }
        /// <summary>
        /// Writes a grey medium-bordered header four cells wide at verticalFrom, with a label in
        /// the first cell and the actual total in the cell below it. The column counter is local,
        /// so the caller's position does not move.
        /// </summary>
        public void ConstructDataFooterCustom(int horizontalFrom, int verticalFrom,decimal sum_visit_target, decimal sum_actual_visit_target, string sum_actual_visit_target_perc)
        {
            SetStyleAndValueCustom("ΣΥΝΟΛΟ MTD", verticalFrom, horizontalFrom, Color.FromArgb(191, 191, 191), XLLineStyleEnum.Medium);
            SetStyleAndValueCustom(sum_actual_visit_target.ToString(), verticalFrom + 1, horizontalFrom, Color.White, XLLineStyleEnum.Medium);
            horizontalFrom++;
            SetStyleAndValueCustom("", verticalFrom, horizontalFrom, Color.FromArgb(191, 191, 191), XLLineStyleEnum.Medium);
            horizontalFrom++;
            SetStyleAndValueCustom("", verticalFrom, horizontalFrom, Color.FromArgb(191, 191, 191), XLLineStyleEnum.Medium);
            horizontalFrom++;
            SetStyleAndValueCustom("", verticalFrom, horizontalFrom, Color.FromArgb(191, 191, 191), XLLineStyleEnum.Medium);
            horizontalFrom++;
        }
        /// <summary>
        /// A mutable name-to-column pair. Because it is a class, the mapping loops can set index on
        /// entries already in the list while enumerating it.
        /// </summary>
        protected class Holder
        {
            public string name { get; set; }
            public int index { get; set; }
            public Holder(string name, int index)
            {
                this.name = name;
                this.index = index;
            }
        }
        #endregion
    }
}
