using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Security.Cryptography;

namespace SELMELIN.Utilities
{
    public class WebFunctions
    {
        /// <summary>
        /// The caller owns and disposes the returned bitmap. Any exception disposes what was built
        /// and returns null instead.
        /// </summary>
        public static System.Drawing.Bitmap MakeCaptchaImg(string txt, int wid, int hgt, string font_family_name)
        {
            Bitmap bm = null;
            Graphics gr = null;
            try
            {
                // 1. Make a Bitmap object to hold the image.
                bm = new Bitmap(wid, hgt);

                // 2. Make a Graphics object to draw on the Bitmap.
                gr = Graphics.FromImage(bm);

                gr.SmoothingMode = SmoothingMode.HighQuality;
                RectangleF rect = new RectangleF(0, 0, wid, hgt);

                Brush the_brush = null;

                // Find the largest font size that's small enough
                // for the guess string to fit in the window.
                SizeF guess_size;
                Font the_font = null;
                // Starts at hgt + 1 so the first size tried is hgt pixels, then shrinks one pixel
                // per pass until the text fits. If nothing fits, size reaches 0, the Font
                // constructor throws, and the catch returns null.
                float font_size = hgt + 1;
                do
                {
                    // Make the font a little smaller
                    font_size -= 1;

                    // See how big this guess string is using this font
                    the_font?.Dispose();
                    the_font = new Font(font_family_name, font_size, FontStyle.Bold, GraphicsUnit.Pixel);
                    guess_size = gr.MeasureString(txt, the_font);
                } while ((guess_size.Width > wid ||
                    guess_size.Height > hgt));

                StringFormat sf = new StringFormat();
                sf.Alignment = StringAlignment.Center;
                sf.LineAlignment = StringAlignment.Center;

                // Draw the text on a temporary path.
                GraphicsPath path = new GraphicsPath();
                path.AddString(txt, the_font.FontFamily,
                    Convert.ToInt32(the_font.Style), the_font.Size, 
                    rect, sf);

                // Warp the path.
                Random rnd = new Random();

                // Destination corners for the perspective warp, each pulled inward by a random
                // fraction of width or height. Integer division runs before the float conversion,
                // so offsets are whole pixels. With wid 120, the first x lies in 0..19.
                PointF[] middle_points =
            {
                new PointF(Convert.ToSingle(rnd.Next(wid) / 6),
                           Convert.ToSingle(rnd.Next(hgt) / 6)),
                new PointF(wid - Convert.ToSingle(rnd.Next(wid) / 7),
                                     Convert.ToSingle(rnd.Next(hgt) / 7)),
                new PointF(Convert.ToSingle(rnd.Next(wid) / 4),
                           hgt - Convert.ToSingle(rnd.Next(hgt) / 4)),
                new PointF(wid - Convert.ToSingle(rnd.Next(wid) / 5),
                           hgt - Convert.ToSingle(rnd.Next(hgt) / 5)),
            };
                Matrix warp_matrix = new Matrix();

                path.Warp(middle_points, rect, warp_matrix,
                    WarpMode.Perspective, 0);




                the_brush = new SolidBrush(Color.Black);
                gr.FillPath(the_brush, path);

              
                // The lines are drawn after the text fill, so they cross over the glyphs.
                for (int i = 1; i <= 5; i++)
                {
                    int x1 = rnd.Next(wid);
                    int y1 = rnd.Next(hgt);
                    int x2 = rnd.Next(wid);
                    int y2 = rnd.Next(hgt);
                   
                    gr.DrawLine(Pens.LightGray, x1, y1, x2, y2);
                }

                // Finish manipulating the graphics.
                // Clean up.
                path.Dispose();
                the_brush.Dispose();
                the_font.Dispose();
                // Only the Graphics is released here. bm is returned to the caller.
                gr.Dispose();

                // Return the bitmap object.
                return bm;
            }
            catch (Exception)
            {
                gr?.Dispose();
                bm?.Dispose();
                return null;
            }
        }
        /// <summary>
        /// Always 10 characters in a fixed layout: 6 letters, 2 digits from 1 to 9, then 2 symbols
        /// from $%#@!.
        /// </summary>
        public static string PasswordGenerator()
        {
            string password = "";
            char[] numbers = "123456789".ToCharArray();
            char[] alphabets = "aAbBcCdDeEfFgGhHiIjJkKlLmMnNoOpPqQrRsStTuUvVwWxXyYzZ".ToCharArray();
            char[] specialChars = "$%#@!".ToCharArray();
            using (RandomNumberGenerator rand = new RNGCryptoServiceProvider())
            {
                for (int i = 1; i <= 6; i++)
                    password += alphabets.GetValue(SecureNext(rand, 0, alphabets.Length));

                for (int k = 1; k <= 2; k++)
                    password += numbers.GetValue(SecureNext(rand, 0, numbers.Length));

                for (int b = 1; b <= 2; b++)
                    password += specialChars.GetValue(SecureNext(rand, 0, specialChars.Length));
            }

            return password;
        }

        private static int SecureNext(RandomNumberGenerator rng, int minValue, int maxValue)
        {
            uint range = (uint)(maxValue - minValue);
            // An empty range returns minValue without drawing any random bytes.
            if (range == 0)
                return minValue;

            byte[] bytes = new byte[4];
            // limit is the largest multiple of range not above uint.MaxValue. Draws at or above it
            // are rejected so the modulo stays uniform. For range 52, uint.MaxValue % 52 is 47, so
            // limit is 4294967248.
            uint limit = uint.MaxValue - (uint.MaxValue % range);
            uint value;
            do
            {
                rng.GetBytes(bytes);
                value = BitConverter.ToUInt32(bytes, 0);
            } while (value >= limit);

            return (int)(minValue + value % range);
        }

        /// <summary>
        /// A 16-byte Guid encodes to 24 base64 characters ending in "==". The padding stays, and
        /// only the URL path characters are swapped.
        /// </summary>
        public static string GenerateUrlFriendlyGuid()
        {
            Guid requestGuid = Guid.NewGuid();
            string CryptedRequestId = Convert.ToBase64String(requestGuid.ToByteArray());
            //encoded entry guid cannot include "/"
            CryptedRequestId = CryptedRequestId.Replace("/", "_");
            //encoded entry guid cannot include "+"
            CryptedRequestId = CryptedRequestId.Replace("+", "-");

            return CryptedRequestId;

        }


        //For Converting user to Server 
        //Parameters - UserTimezoneId, Date to convert , Time to Convert 
        //Returns - Datetime Converted
        public static DateTime TimeConvert_UserToServer(string userTimeZoneId, DateTime dateToConvert, TimeSpan timeToConvert)
        {
            //To get The TimeZoneInfo of User Timezone 
            var TimeZones = TimeZoneInfo.GetSystemTimeZones();
            TimeZoneInfo serverTimeZone = TimeZoneInfo.Local;
            //Hard coded to set default as ME
            TimeZoneInfo userTimeZone = TimeZones.Where(tz => tz.Id == "GTB Standard Time" || tz.Id == "Europe/Athens").FirstOrDefault();

            //Mix both date and time into single DateTime object.
            DateTime userTime = new DateTime(dateToConvert.Year, dateToConvert.Month, dateToConvert.Day, timeToConvert.Hours, timeToConvert.Minutes, timeToConvert.Seconds);

            //Converting User time to server timezone.
            DateTime serverDateTime = TimeZoneInfo.ConvertTime(userTime, userTimeZone, serverTimeZone);

            return serverDateTime;

        }

        /// <summary>
        /// Same zone lookup as above, converting in the opposite direction. The result goes back
        /// through both refs, so crossing midnight moves the date. 23:30 at UTC becomes 01:30 the
        /// next day at UTC+2.
        /// </summary>
        public static void TimeConvert_ServerToUser(string userTimeZoneId, ref DateTime dateToConvert, ref TimeSpan timeToConvert)
        {
            //To get The TimeZoneInfo of User Timezone 
            var TimeZones = TimeZoneInfo.GetSystemTimeZones();
            TimeZoneInfo serverTimeZone = TimeZoneInfo.Local;
            //Hard coded to set default as ME
            TimeZoneInfo userTimeZone = TimeZones.Where(tz => tz.Id == "GTB Standard Time" || tz.Id == "Europe/Athens").FirstOrDefault();

            //Mix both date and time into single DateTime object.
            DateTime serverTime = new DateTime(dateToConvert.Year, dateToConvert.Month, dateToConvert.Day, timeToConvert.Hours, timeToConvert.Minutes, timeToConvert.Seconds);

            //Converting server time to user timezone.
            DateTime userDateTime = TimeZoneInfo.ConvertTime(serverTime, serverTimeZone, userTimeZone);

            dateToConvert = userDateTime.Date;
            timeToConvert = userDateTime.TimeOfDay;
        }
    }
}
