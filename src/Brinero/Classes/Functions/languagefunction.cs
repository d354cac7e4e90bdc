/*
 * Converts between text and dates, times, decimals and comma-separated lists, and looks up
 * translated texts in a DataView. Date and time text uses invariant formatting. Server date
 * patterns and their client equivalents are translated by a pair of functions that know three
 * formats. Failed parses fall back differently in each function, either to a default value or to
 * the current time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Data;

namespace SELMELIN.Utilities
{
    /// <summary>
    /// set of helper functions for upgraded language.aspx page
    /// </summary>
    public class languagefunctions
    {

        //join a list with commas
        public static string List2CommaString<T>(List<T> idList)
        {
            string Combined = "";
            foreach (T Elem in idList)
                Combined = Combined + "," + Elem.ToString();


            // Every element is written with a leading comma, so the first character is dropped:
            // [1, 2, 3] gives "1,2,3", and an empty list gives an empty string.
            if (idList.Count > 0) Combined = Combined.Substring(1, Combined.Length - 1);
            return Combined;
        }


        //convert date vateya to sql date
        public static DateTime String2Date(string DateString)
        {
            DateTime resultvalue = new DateTime();
            if (DateTime.TryParseExact(DateString.Trim(), "dd/MM/yyyy", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out resultvalue))
                return resultvalue;
            // TryParseExact leaves resultvalue at DateTime.MinValue on failure, so both paths
            // return the same variable.
            return resultvalue;
        }

        //convert time vateya to sql time
        public static TimeSpan String2Time(string TimeString)
        {
            // Blank input means midnight. Text without a colon throws IndexOutOfRangeException,
            // and non-numeric parts throw FormatException. "9:05" gives 9 hours 5 minutes.
            if (TimeString.Trim().Length == 0) TimeString = "00:00";
            int Hours = System.Convert.ToInt32(TimeString.Split(':')[0]);
            int Minutes = System.Convert.ToInt32(TimeString.Split(':')[1]);
            TimeSpan result = new TimeSpan(Hours, Minutes, 0);
            return result;
        }

        // sets the text of the label  in a safe way to avoid errors
        public static void SetText(DataView TranslatorView, string key, ref string recipient)
        {
            try
            {
                // Quotes in the key are doubled so the filter expression stays well formed.
                string keyFilter = " key='" + (key ?? string.Empty).Replace("'", "''") + "'";
                // Table.Select searches the whole table regardless of the view's RowFilter.
                // recipient is set only when a row matches, and any exception leaves it as it was.
                if (TranslatorView.Table.Select(keyFilter).Count() > 0) recipient = TranslatorView.Table.Select(keyFilter)[0]["text"].ToString();
                else
                {
                    // When nothing matches, the caller's view has its RowFilter cleared.
                    TranslatorView.RowFilter = "";
                    string errorstring = "";
                    if (TranslatorView.Count > 0)
                    {
                        errorstring = errorstring + "Language : " + TranslatorView[0]["language"].ToString();
                        errorstring = errorstring + "page : " + TranslatorView[0]["page_code"].ToString();
                    }
                    errorstring = errorstring + "key : " + key;
                }
            }
            catch (Exception) { }
        }


        //converts a date text back to a DateTime object
        public static DateTime parseDate(string sourceDateString, string serverDateFormatString)
        {
            DateTime resultvalue = new DateTime();
            if (DateTime.TryParseExact(sourceDateString.Trim(), serverDateFormatString, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out resultvalue))
                return resultvalue;
            // Unlike String2Date, a failed parse here returns the current time rather than
            // DateTime.MinValue.
            return DateTime.Now;
        }


        //renders a DateTime object to text in the server date format
        public static string formatDate(DateTime sourceDate, string serverDateFormatString)
        {
            DateTime cutoffDate = new DateTime(1900, 01, 01);
            // Dates before 1900, including the DateTime default, render as an empty string.
            if (sourceDate < cutoffDate) return "";
            return sourceDate.ToString(serverDateFormatString, DateTimeFormatInfo.InvariantInfo);
        }
        public static string formatDate(DateTime? sourceDate, string serverDateFormatString)
        {
            DateTime cutoffDate = new DateTime(1900, 01, 01);
            // A null value compares false here and then renders as an empty string as well.
            if (sourceDate < cutoffDate) return "";
            string formattedDate = "";
            if (sourceDate != null) formattedDate = (sourceDate ?? DateTime.Now).ToString(serverDateFormatString, DateTimeFormatInfo.InvariantInfo);
            return formattedDate;
        }

        //renders a TimeSpan object to hh:mm text
        public static string renderTime(TimeSpan sourceTime)
        {
            // Only the hour and minute components are shown, so days are dropped: 1.02:30 renders
            // as "02:30".
            return sourceTime.Hours.ToString("D2") + ":" + sourceTime.Minutes.ToString("D2");
        }

        // converts a time text to a TimeSpan object
        public static TimeSpan parseTime(string textTime)
        {
            // This works like String2Time but without the blank-input default, so empty text
            // throws FormatException.
            int Hours = System.Convert.ToInt32(textTime.Split(':')[0]);
            int Minutes = System.Convert.ToInt32(textTime.Split(':')[1]);
            TimeSpan result = new TimeSpan(Hours, Minutes, 0);
            return result;
        }


        public static string convertDateFormat_SrvToCln(string serverDateFormatString)
        {
            // Any format other than the three listed falls back to "mm-dd-y";
            // convertDateFormat_ClnToSrv maps the other way.
            string javaScriptDateFormatString = "mm-dd-y";
            if (serverDateFormatString.Trim() == "MM-dd-yy") javaScriptDateFormatString = "mm-dd-y";
            else if (serverDateFormatString.Trim() == "dd/MM/yyyy") javaScriptDateFormatString = "dd/mm/yy";
            else if (serverDateFormatString.Trim() == "dd-MM-yy") javaScriptDateFormatString = "dd-mm-y";
            return javaScriptDateFormatString;
        }

        // convert from javascript date format to server date format
        public static string convertDateFormat_ClnToSrv(string javascriptDateFormatString)
        {
            // Unknown client formats fall back to "MM-dd-yy".
            string serverDateFormatString = "MM-dd-yy";
            if (javascriptDateFormatString.Trim() == "mm-dd-y") serverDateFormatString = "MM-dd-yy";
            else if (javascriptDateFormatString.Trim() == "dd/mm/yy") serverDateFormatString = "dd/MM/yyyy";
            else if (javascriptDateFormatString.Trim() == "dd-mm-y") serverDateFormatString = "dd-MM-yy";
            return serverDateFormatString;
        }

        //parses a decimal text to decimal
        public static decimal parseDecimal(string decimText, string selectedSeparator = ",")
        {
            //dont use decimal separator because it does stupid rounding when using Single.TryParse
            string correctCurrencyString = decimText.Replace(selectedSeparator, ".");

            decimal result = 0;
            decimal outval;
            // NumberStyles.Any with the invariant culture reads "." as the decimal point, and any
            // failure gives 0. "12,5" with "," gives 12.5, while "1.234,56" becomes "1.234.56" and
            // gives 0.
            if (decimal.TryParse(correctCurrencyString, NumberStyles.Any, CultureInfo.InvariantCulture, out outval))
                result = outval;
            return result;
        }

        //renders a decimal number in text
        public static string renderDecimal(decimal decimNo, string selectedSeparator)
        {
            // The result always has two decimals with the chosen separator swapped in, so 3.456
            // with "," gives "3,46".
            string result = decimNo.ToString("F2", CultureInfo.InvariantCulture);
            return result.Replace(".", selectedSeparator);
        }

        //convert an Int list to a comma seperated list of ints
        public static string convertIntListToCommaSepStr(List<int> idList)
        {
            string Combined = "";
            // A null list gives an empty string rather than an exception, unlike List2CommaString.
            if (idList == null) return Combined;
            foreach (int Elem in idList)
                Combined = Combined + "," + Elem.ToString();


            if (idList.Count > 0) Combined = Combined.Substring(1, Combined.Length - 1);
            return Combined;
        }

        //convert a comma seperated list of ints to an int list
        public static List<int> convertCommaSepStrToIntList(string commaSepIdList)
        {

            List<int> Idlist = new List<int>();
            // Null or empty text gives an empty list. Any part that is not an integer, such as the
            // empty part in "1,,2", throws FormatException.
            if (string.IsNullOrEmpty(commaSepIdList)) return Idlist;
            List<string> idCommaSepList = commaSepIdList.Split(',').ToList();

            foreach (string idCommaSep in idCommaSepList)
                Idlist.Add(int.Parse(idCommaSep));
            return Idlist;
        }

        //convert a list of strings to a commaSepStr
        public static string convertCodeListToCommaSepStr(List<string> idList)
        {
            // Codes that contain commas come back split apart when read with
            // convertCommaSepStrToCodeList.
            string Combined = "";
            if (idList == null) return Combined;
            foreach (string Elem in idList)
                Combined = Combined + "," + Elem;


            if (idList.Count > 0) Combined = Combined.Substring(1, Combined.Length - 1);
            return Combined;
        }

        //convert a commaSepStr into a list of strings 
        public static List<string> convertCommaSepStrToCodeList(string commaSepIdList)
        {



            List<string> result = new List<string>();
            // Only null gives an empty list; an empty string splits into a list holding one empty
            // string.
            if (commaSepIdList == null) return result;
            result = commaSepIdList.Split(',').ToList();

            return result;
        }

    }
}
