// Replacement for ComponentOne's C1.C1Excel XLStyle and its enums, a commercial library that no
// registry serves. A style is handed on to ClosedXML's cell style when the book is saved.
using ClosedXML.Excel;
using System;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;

namespace C1.C1Excel
{
    public enum XLAlignHorzEnum { Left, Center }

    public enum XLAlignVertEnum { Center }

    // numbered as Excel numbers its border styles
    public enum XLLineStyleEnum { None, Thin, Medium, Dashed, Dotted, Thick, Double, Hair, MediumDashed, DashDot, MediumDashDot, DashDotDot, MediumDashDotDot, SlantDashDot }

    public class XLStyle
    {
        private Color _borderColor = Color.Empty;

        public XLStyle(C1XLBook book) { }

        public Font Font { get; set; }
        public Color ForeColor { get; set; } = Color.Empty;
        public Color BackColor { get; set; } = Color.Empty;
        public bool WordWrap { get; set; }
        public XLAlignHorzEnum? AlignHorz { get; set; }
        public XLAlignVertEnum? AlignVert { get; set; }
        public XLLineStyleEnum BorderTop { get; set; }
        public XLLineStyleEnum BorderBottom { get; set; }
        public XLLineStyleEnum BorderLeft { get; set; }
        public XLLineStyleEnum BorderRight { get; set; }
        public string Format { get; set; } = string.Empty;

        public void SetBorderColor(Color color)
        {
            _borderColor = color;
        }

        public void SetBorderStyle(XLLineStyleEnum style)
        {
            BorderTop = BorderBottom = BorderLeft = BorderRight = style;
        }

        // .NET standard numeric formats (n, f, p with their precision) to Excel's; a custom date
        // format such as dd/MM/yy HH:mm reads the same in Excel, where m next to h is the minute,
        // and stays as it is
        public static string FormatDotNetToXL(string format)
        {
            Match standard = Regex.Match(format ?? string.Empty, @"^([NnFfPp])(\d*)$");
            if (!standard.Success)
                return format;
            int digits = standard.Groups[2].Length > 0 ? int.Parse(standard.Groups[2].Value) : 2;
            string decimals = digits > 0 ? "." + new string('0', digits) : string.Empty;
            switch (char.ToUpperInvariant(standard.Groups[1].Value[0]))
            {
                case 'N': return "#,##0" + decimals;
                case 'F': return "0" + decimals;
                default: return "0" + decimals + "%";
            }
        }

        // Excel's number formats are .NET custom formats as they are; in date formats Excel's m
        // is the minute next to an hour or a second and the month elsewhere, and h is 24-hour
        public static string FormatXLToDotNet(string format)
        {
            MatchCollection tokens = Regex.Matches(format ?? string.Empty, "[dDyY]+|[hH]+|[mM]+|[sS]+|[^dDyYhHmMsS]+");
            var result = new StringBuilder();
            string previous = string.Empty;
            for (int i = 0; i < tokens.Count; i++)
            {
                string token = tokens[i].Value;
                char first = char.ToLowerInvariant(token[0]);
                if (first == 'm')
                {
                    string next = i + 2 < tokens.Count ? tokens[i + 2].Value.ToLowerInvariant() : string.Empty;
                    bool minutes = previous.StartsWith("h") || next.StartsWith("s");
                    token = minutes ? token.ToLowerInvariant() : token.ToUpperInvariant();
                }
                else if (first == 'h')
                    token = token.ToUpperInvariant();
                else if ("dys".IndexOf(first) >= 0)
                    token = token.ToLowerInvariant();
                if ("dyhms".IndexOf(first) >= 0)
                    previous = token.ToLowerInvariant();
                result.Append(token);
            }
            return result.ToString();
        }

        internal void ApplyTo(IXLStyle target)
        {
            if (Font != null)
            {
                target.Font.FontName = Font.OriginalFontName ?? Font.Name;
                target.Font.FontSize = Font.SizeInPoints;
                target.Font.Bold = Font.Bold;
                target.Font.Italic = Font.Italic;
            }
            if (!ForeColor.IsEmpty)
                target.Font.FontColor = XLColor.FromColor(ForeColor);
            if (!BackColor.IsEmpty)
                target.Fill.BackgroundColor = XLColor.FromColor(BackColor);
            target.Alignment.WrapText = WordWrap;
            if (AlignHorz.HasValue)
                target.Alignment.Horizontal = (XLAlignmentHorizontalValues)Enum.Parse(typeof(XLAlignmentHorizontalValues), AlignHorz.ToString());
            if (AlignVert.HasValue)
                target.Alignment.Vertical = (XLAlignmentVerticalValues)Enum.Parse(typeof(XLAlignmentVerticalValues), AlignVert.ToString());
            if (Format.Length > 0)
                target.NumberFormat.Format = Format;

            IXLBorder border = target.Border;
            if (BorderTop != XLLineStyleEnum.None) border.TopBorder = ToBorder(BorderTop);
            if (BorderBottom != XLLineStyleEnum.None) border.BottomBorder = ToBorder(BorderBottom);
            if (BorderLeft != XLLineStyleEnum.None) border.LeftBorder = ToBorder(BorderLeft);
            if (BorderRight != XLLineStyleEnum.None) border.RightBorder = ToBorder(BorderRight);
            if (!_borderColor.IsEmpty)
            {
                XLColor color = XLColor.FromColor(_borderColor);
                border.TopBorderColor = border.BottomBorderColor = border.LeftBorderColor = border.RightBorderColor = color;
            }
        }

        private static XLBorderStyleValues ToBorder(XLLineStyleEnum style)
        {
            return (XLBorderStyleValues)Enum.Parse(typeof(XLBorderStyleValues), style.ToString());
        }
    }
}
