/*
 * Names common control characters and line-break strings as public constants; CrLf and NewLine
 * both hold a carriage return followed by a line feed, so either one can be used.
 */
namespace SELMELIN.Utilities
{
    public sealed class ControlChars {

        public ControlChars() {
        }

        // Fields
        public const char Back = '\b';
        public const char Cr = '\r';
        public const string CrLf = "\r\n";
        public const char FormFeed = '\f';
        public const char Lf = '\n';
        public const string NewLine = "\r\n";
        public const char NullChar = '\0';
        public const char Quote = '"';
        public const char Tab = '\t';
        public const char VerticalTab = '\v';
        
    }
}
