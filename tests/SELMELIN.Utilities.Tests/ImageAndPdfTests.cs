/*
 * Checks the imaging, captcha and PDF helpers by producing real images and documents and
 * inspecting them with System.Drawing and the pdftotext tool. PngDataUrl builds a blank PNG of a
 * chosen size as a base64 data URL, the input the thumbnail helper takes. Each test creates its
 * own temporary file and removes it after its assertions.
 */
using SELMELIN.Utilities.Reporting;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace SELMELIN.Utilities.Tests
{
    public class ImageAndPdfTests
    {
        /// <summary>
        /// Only the size matters to the thumbnail expectations, so the bitmap is left blank.
        /// </summary>
        private static string PngDataUrl(int width, int height)
        {
            using (var bitmap = new Bitmap(width, height))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                return "data:image/png;base64," + Convert.ToBase64String(stream.ToArray());
            }
        }

        [Fact]
        public void SaveJpeg_ShrinksLargeImagesToTheJpegLimit()
        {
            string path = Path.GetTempFileName();
            using (var image = new Bitmap(2000, 1000))
                ImageUtilities.SaveJpeg(path, image, 80);
            using (var saved = Image.FromFile(path))
            {
                Assert.Equal(ImageFormat.Jpeg.Guid, saved.RawFormat.Guid);
                // The longer side is capped at 1280 and the 2:1 aspect kept, so 2000x1000 becomes
                // 1280x640.
                Assert.Equal(new Size(1280, 640), saved.Size);
            }
            File.Delete(path);

            using (var small = new Bitmap(40, 20))
            {
                // Quality above 100 is refused with ArgumentOutOfRangeException.
                Assert.Throws<ArgumentOutOfRangeException>(() => ImageUtilities.SaveJpeg(path, small, 101));
                // ResizeImage sets both the pixel size and the resolution in DPI.
                Bitmap resized = ImageUtilities.ResizeImage(small, 10, 5, 300);
                Assert.Equal(new Size(10, 5), resized.Size);
                Assert.Equal(300, resized.HorizontalResolution);
            }
        }

        [Fact]
        public void ImageHelpers_CalculateDimensionsAndFindEncoders()
        {
            // The longer side is scaled to the target and the other in proportion: 1000x2000 to
            // 100 gives 50x100.
            Assert.Equal(new Size(50, 100), ImageUtilities.CalculateDimensions(new Size(1000, 2000), 100));
            Assert.Equal(new Size(100, 50), ImageUtilities.CalculateDimensions(new Size(2000, 1000), 100));
            // Encoder lookup ignores case and returns null for an unknown MIME type.
            Assert.Equal("image/jpeg", ImageUtilities.GetEncoderInfo("IMAGE/JPEG").MimeType);
            Assert.Null(ImageUtilities.GetEncoderInfo("image/unknown"));
            // Strips the data URL prefix and removes line breaks and spaces from the payload.
            Assert.Equal("QUJD", ImageUtilities.FixBase64ForImage("data:image/png;base64,QU\r\nJ D"));
        }

        [Theory]
        [InlineData(100, 60, 50, 30)]
        [InlineData(50, 100, 25, 50)]
        public void GenerateThumbnail_KeepsThePrefixAndFitsTheBadge(int width, int height, int thumbWidth, int thumbHeight)
        {
            // The longer side becomes 50 with the aspect kept, so 100x60 gives 50x30 and 50x100
            // gives 25x50, and the data URL prefix stays on the output.
            string thumbnail = ImageUtilities.GenerateThumbnail(PngDataUrl(width, height));

            Assert.StartsWith("data:image/png;base64,", thumbnail);
            using (var image = Image.FromStream(new MemoryStream(Convert.FromBase64String(ImageUtilities.FixBase64ForImage(thumbnail)))))
                Assert.Equal(new Size(thumbWidth, thumbHeight), image.Size);
        }

        [Fact]
        public void MakeCaptchaImg_DrawsOnABitmapOfTheGivenSize()
        {
            // libgdiplus does not implement GraphicsPath.Warp, so under Mono only the noise lines show
            using (Bitmap captcha = WebFunctions.MakeCaptchaImg("AB12", 200, 50, "Arial"))
            {
                Assert.Equal(new Size(200, 50), captcha.Size);
                // Counts pixels with non-zero alpha; a new 32-bit ARGB bitmap starts fully
                // transparent, so any count above zero shows something was drawn.
                int drawn = 0;
                for (int x = 0; x < captcha.Width; x++)
                    for (int y = 0; y < captcha.Height; y++)
                        if (captcha.GetPixel(x, y).A > 0)
                            drawn++;
                Assert.True(drawn > 0);
            }
        }

        [Fact]
        public void ConvertToPDF_RendersTheHtmlWithItsCss()
        {
            // The CSS hides the second item, so a render that applies it shows the first item's
            // text and not the second.
            byte[] pdf = PDFExporter.ConvertToPDF("<ul><li>Apples</li><li class='gone'>Bananas</li></ul>", ".gone { display: none; }");

            Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(pdf, 0, 4));
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, pdf);
            // The - argument sends the extracted text to standard output; the pdftotext tool must
            // be on the PATH.
            var pdftotext = Process.Start(new ProcessStartInfo("pdftotext", path + " -") { UseShellExecute = false, RedirectStandardOutput = true });
            string text = pdftotext.StandardOutput.ReadToEnd();
            pdftotext.WaitForExit();
            File.Delete(path);
            Assert.Contains("Apples", text);
            Assert.DoesNotContain("Bananas", text);
        }
    }
}
