/*
 * Turns an HTML string, with optional CSS prepended in a style element, into PDF bytes by piping
 * it through the wkhtmltopdf tool.
 */
using System.Diagnostics;
using System.IO;
using System.Text;

namespace SELMELIN.Utilities.Reporting
{
    public static class PDFExporter
    {
        public static byte[] ConvertToPDF(string html, string css = null)
        {
            if (css != null)
                html = "<style>" + css + "</style>" + html;
            // Using "-" for input and output makes wkhtmltopdf read HTML from stdin and write the
            // PDF to stdout.
            var startInfo = new ProcessStartInfo("wkhtmltopdf", "-q --encoding utf-8 - -") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            using (Process process = Process.Start(startInfo))
            using (var pdf = new MemoryStream())
            {
                // Disposing the writer closes stdin, so the tool sees the end of the HTML before
                // its output is read.
                using (var input = new StreamWriter(process.StandardInput.BaseStream, new UTF8Encoding(false)))
                    input.Write(html);
                process.StandardOutput.BaseStream.CopyTo(pdf);
                process.WaitForExit();
                return pdf.ToArray();
            }
        }
    }
}
