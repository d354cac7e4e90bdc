/*
 * Resizes images, saves them as JPEG, and makes small base64 thumbnails from data URLs. Encoder
 * lookups go through a static dictionary of installed encoders keyed by lower-case MIME type,
 * filled on first use. SaveJpeg always redraws the image through ResizeImage at 72 DPI before
 * saving, capping the longer side at 1280 pixels via CalculateDimensions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Drawing.Drawing2D;
using System.Linq;

namespace SELMELIN.Utilities {

    public class ImageUtilities {

        // private declarations
        private static Dictionary<string, ImageCodecInfo> m_encoders;


        public static Dictionary<string, ImageCodecInfo> Encoders {
            get {
                if (m_encoders == null) {
                    m_encoders = new Dictionary<string, ImageCodecInfo>();
                }

                // The dictionary is refilled whenever it is empty. Two encoders with the same MIME
                // type would make Add throw ArgumentException.
                if (m_encoders.Count == 0)
                    foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageEncoders())
                        m_encoders.Add(codec.MimeType.ToLower(), codec);


                return m_encoders;

            }

        }

        // resize the specified image
        public static Bitmap ResizeImage(Image image, int width, int height, int Resolution) {
            // The caller owns and must dispose the returned bitmap. The source is stretched to
            // fill it, whatever its aspect ratio.
            var resizedbitmap = new Bitmap(width, height);
            resizedbitmap.SetResolution(Resolution, Resolution);
            using (var g = Graphics.FromImage(resizedbitmap)) {
                g.CompositingQuality = CompositingQuality.HighQuality;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.DrawImage(image, 0, 0, resizedbitmap.Width, resizedbitmap.Height);
            }
            return resizedbitmap;
        }

        public static void SaveJpeg(string path, Image image, int quality) {
            if (quality < 0 || quality > 100) {
                string error = string.Format("Jpeg image quality must be between 0 and 100, with 100 being the highest quality.  A value of {0} was specified.", quality);
                throw new ArgumentOutOfRangeException(error);
            }

            var qualityParam = new EncoderParameter(Encoder.Quality, quality);
            var jpegCodec = GetEncoderInfo("image/jpeg");

            var encoderParams = new EncoderParameters(1);
            encoderParams.Param[0] = qualityParam;

            // Images within 1280 pixels are still redrawn at their own size, so every saved file
            // comes from a new 72 DPI bitmap.
            if (image.Height > 1280 || image.Width > 1280) {
                var SizeObj = CalculateDimensions(image.Size, 1280);
                image = ResizeImage(image, SizeObj.Width, SizeObj.Height, 72);
            }
            else
                image = ResizeImage(image, image.Width, image.Height, 72);

            // image now refers to the resized copy, so only that copy is disposed and the caller's
            // image stays open.
            using (image)
                image.Save(path, jpegCodec, encoderParams);

        }

        public static Size CalculateDimensions(Size oldSize, int targetSize) {
            Size newSize = new Size();
            if (oldSize.Height > oldSize.Width) {
                // The longer side becomes targetSize and the other side keeps the ratio: 2000x1000
                // with 1280 gives 1280x640, and 1000x2000 gives 640x1280. Squares take the else
                // branch, where a 0x0 size throws DivideByZeroException.
                newSize.Width = (int)(oldSize.Width * ((float)targetSize / (float)oldSize.Height));
                newSize.Height = targetSize;
            }
            else {
                newSize.Width = targetSize;
                newSize.Height = oldSize.Height * targetSize / oldSize.Width;
            }
            return newSize;
        }

        public static ImageCodecInfo GetEncoderInfo(string mimeType) {
            // Ensure the mime-type is lower case. Makes the call case-insensitive
            string lookupKey = mimeType.ToLower();

            // Declare a value to be returned
            ImageCodecInfo foundCodec = null;

            // Check if the encoder is in the dictionary. If it is, return it. Otherwise return null
            if (Encoders.ContainsKey(lookupKey)) {
                foundCodec = Encoders[lookupKey];
            }
            // Return the value. It could return null if a matching encoder is not found
            return foundCodec;
        }


        public static string GenerateThumbnail(string base64_img) {
            byte[] bitmapData = Convert.FromBase64String(FixBase64ForImage(base64_img));

            using (var streamBitmap = new MemoryStream(bitmapData))
            using (var decodedImage = Image.FromStream(streamBitmap))
            using (var originalimage = new Bitmap(decodedImage)) {

                Image img = originalimage;
                decimal Rate = 0;

                int NewHeight = 0, NewWidth = 0;

                // Landscape images get a 30-pixel height, and portrait or square ones a 25-pixel
                // width, with the other side scaled by the same rate. For example, 120x60 gives
                // rate 2 and a 60x30 thumbnail.
                if (img.Height < img.Width) {
                    // 30px height restriction
                    Rate = (decimal)img.Height / 30;
                    NewHeight = 30;
                    NewWidth = (int)((decimal)img.Width / Rate);

                }
                else {
                    // 25px width restriction
                    Rate = (decimal)img.Width / 25;
                    NewWidth = 25;
                    NewHeight = (int)((decimal)img.Height / Rate);

                }

                Bitmap VisitorBadgeThumbNail = new Bitmap(NewWidth, NewHeight);
                using (Graphics VisitorBadgeGraphics = Graphics.FromImage(VisitorBadgeThumbNail)) {
                    VisitorBadgeGraphics.SmoothingMode = SmoothingMode.HighQuality;
                    VisitorBadgeGraphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    VisitorBadgeGraphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    VisitorBadgeGraphics.DrawImage(img, new Rectangle(0, 0, NewWidth, NewHeight));
                }

                var converter = new ImageConverter();
                var compressedByteImage = (byte[])converter.ConvertTo(VisitorBadgeThumbNail, typeof(byte[]));
                VisitorBadgeThumbNail.Dispose();
                // The data URL header up to the first comma is kept and the new bytes are appended
                // after it; with no comma the prefix is empty.
                return base64_img.Substring(0, base64_img.IndexOf(',') + 1) + Convert.ToBase64String(compressedByteImage);
            }
        }

        public static string FixBase64ForImage(string Image) {
            System.Text.StringBuilder sbText = new System.Text.StringBuilder(Image, Image.Length);
            sbText.Replace("\r\n", String.Empty);
            // Everything after the first comma is kept, dropping a data URL header. Without a
            // comma, IndexOf returns -1 and the whole cleaned string is returned.
            sbText.Replace(" ", String.Empty);

            // Assumes that base64-encoded string keeps it's original format (i.e.: "data:image/png;base64,"); cleans-up the string.
            return sbText.ToString().Substring(Image.IndexOf(',') + 1);
        }
    }
}
