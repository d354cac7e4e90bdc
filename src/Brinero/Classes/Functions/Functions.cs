/*
 * Stateless string helpers that pad codes, check e-mail addresses, rewrite markup and quote text.
 * ValidateEmail reports through ValidateEmailResults, whose message list is filled only when
 * validation fails.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Data.SqlTypes;

namespace SELMELIN.Utilities {
    public static class Functions {

        /// <summary>
        /// Zeros are inserted at the front until the length is reached, so "42" with 5 gives
        /// "00042"; an equal length returns the code unchanged.
        /// </summary>
        public static string CodeWithAppendedZeroes(string code, int resultLength) {
            if (code == null)
                throw new ArgumentNullException("code");
            if (resultLength < code.Length)
                throw new InvalidOperationException("resultLength can not be less than original code's length");

            StringBuilder sb = new StringBuilder(code);
            while (sb.Length < resultLength)
                sb.Insert(0, '0');
            return sb.ToString();
        }

        public static ValidateEmailResults ValidateEmail(string email) {
            if (!string.IsNullOrWhiteSpace(email) && Regex.IsMatch(email, @"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$"))
                return new ValidateEmailResults(true);
            else
                return new ValidateEmailResults(false, "This e-mail is not valid");
        }

        public static string TrimAllWhitespace(string input) {
            return Regex.Replace(input, @"\s+", "");
        }

        public static string BoldifyAsterisks(string input) {
            int count = 0;
            // Only an even, non-zero number of ** pairs is converted. Each pair is replaced one at
            // a time, alternating opening and closing tags, so "**a** b" becomes
            // "<strong>a</strong> b". An odd count leaves the text untouched.
            Regex asteriskRegex = new Regex(@"\*{2}");
            MatchCollection asteriskMatches = asteriskRegex.Matches(input);
            int totalAsterisks = asteriskMatches.Count;
            if (totalAsterisks > 0 && totalAsterisks % 2 == 0)
                while (count < totalAsterisks)
                    input = asteriskRegex.Replace(input, (count++ % 2 == 0) ? "<strong>" : "</strong>", 1);
            return input;
        }

        public static string EscapeSQLString(string data) {
            // Single quotes are doubled for use inside a quoted SQL literal, so it's becomes
            // it''s.
            return data.Replace("'", "''");
        }

        public static string ParseHTMLForTeamWallImport(string inputString) {
            string parsedString = inputString;
            parsedString = Regex.Replace(parsedString, "<html((.|\n)*?)>", "");
            parsedString = Regex.Replace(parsedString, @"</html>", "");
            parsedString = Regex.Replace(parsedString, @"<head>[\s\S]*?<\/head>", "");
            parsedString = Regex.Replace(parsedString, @"<body (.*)>", "");
            parsedString = Regex.Replace(parsedString, @"</body>", "");
            parsedString = Regex.Replace(parsedString, @"<div[\s\S]*?>", "");
            parsedString = Regex.Replace(parsedString, @"</div>", "");
            parsedString = Regex.Replace(parsedString, @"<p[\s\S]*?>", "");
            parsedString = Regex.Replace(parsedString, @"</p>", "");
            parsedString = Regex.Replace(parsedString, @"<b>", "");
            parsedString = Regex.Replace(parsedString, @"</b>", "");
            // Tab spans become four spaces before the general span removal below; otherwise that
            // removal would strip the span tag and leave its content.
            parsedString = Regex.Replace(parsedString, @"<span style='mso-tab-count:1'>(.*?)<\/span>", "    ");
            parsedString = Regex.Replace(parsedString, @"\. {1,}\n", "");
            parsedString = Regex.Replace(parsedString, @"<span[\s\S]*?>", "");
            parsedString = Regex.Replace(parsedString, @"</span>", "");
            parsedString = Regex.Replace(parsedString, @"<o:p>", "");
            parsedString = Regex.Replace(parsedString, @"</o:p>", "");
            parsedString = Regex.Replace(parsedString, @"&nbsp;", " ");
            // Tables are removed together with everything inside them.
            parsedString = Regex.Replace(parsedString, @"<table[\s\S]*?</table>", "");
            parsedString = Regex.Replace(parsedString, @"<!\[if !supportLists\]>", "");
            parsedString = Regex.Replace(parsedString, @"<!\[endif\]>", "");
            // Runs of line breaks are collapsed to single CRLFs first, so the header patterns
            // below can end their match at a CRLF.
            parsedString = Regex.Replace(parsedString, @"[\r\n]+", "\r\n");
            // Each header pattern removes the label and the rest of its line wherever the label
            // appears.
            parsedString = Regex.Replace(parsedString, @"From:(.*?)($|\r\n)", "");
            parsedString = Regex.Replace(parsedString, @"To:(.*?)($|\r\n)", "");
            parsedString = Regex.Replace(parsedString, @"Sent:(.*?)($|\r\n)", "");
            parsedString = Regex.Replace(parsedString, @"Subject:(.*?)($|\r\n)", "");
            parsedString = parsedString.Trim();
            return parsedString;
        }

        public static string GetDoubleQuoteString(string data) {
            return "\"" + data + "\"";
        }
    }

    public class ValidateEmailResults {

        public bool success { get; set; }

        public List<string> messages { get; set; }


        public ValidateEmailResults() {

        }

        /// <summary>
        /// This constructor leaves messages null, so callers must check success before reading
        /// messages.
        /// </summary>
        public ValidateEmailResults(bool operationSuccess) {
            success = operationSuccess; 
        }

        public ValidateEmailResults(bool operationSuccess, List<string> msgs) {
            success = operationSuccess;
            messages = msgs;
        }
        public ValidateEmailResults(bool operationSuccess, string msgs)
        {
            success = operationSuccess;
            messages = new List<string> { msgs };
        }
    }
}
