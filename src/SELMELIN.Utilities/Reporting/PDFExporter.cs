namespace SELMELIN.Utilities.Reporting
{
    public static class PDFExporter
    {
        public static byte[] ConvertToPDF(string html, string css = null)
        {
            return new byte[] { };
        }
    }
}
