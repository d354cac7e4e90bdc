/*
 * Decides whether a file or stream holds well-formed UTF-8 by reading it whole into one buffer and
 * walking it sequence by sequence. The stream reader hands the buffer to the array checker, which
 * calls the per-sequence validator and advances by the length it reports, stopping at the first
 * invalid sequence.
 */
using System;
using System.IO;

namespace SELMELIN.Utilities
{
    public static class Utf8Checker
    {
        public static bool Check(string fileName)
        {
            using(var fs = new BufferedStream(File.OpenRead(fileName)))
            {
                return IsUtf8(fs);
            }
        }

        public static bool IsUtf8(Stream stream)
        {
            var chunkSize = 4096;
            byte[] buffer;
            int bytesRead;

            // Rereads from the start with a buffer doubled each time until one read returns fewer
            // bytes than asked, so the final buffer holds the whole stream. For a 5000-byte file,
            // 4096 bytes fill the first buffer, then 8192 receives all 5000, and those are
            // checked. The stream must support seeking.
            while (true)
            {
                buffer = new byte[chunkSize];
                stream.Seek(0, SeekOrigin.Begin);
                bytesRead = stream.Read(buffer, 0, chunkSize);
                if (bytesRead < chunkSize)
                {
                    break;
                }

                buffer = null;
                chunkSize *= 2;
            }
            return IsUtf8(buffer, bytesRead);
        }

        public static bool IsUtf8(byte[] buffer, int length)
        {
            var position = 0;
            int bytes = 0;
            // An empty buffer returns true. The loop bound keeps position inside the buffer, so
            // the validator's zero-length past-the-end case never stalls this walk.
            while (position < length)
            {
                if (!IsValid(buffer, position, length, ref bytes))
                {
                    return false;
                }
                position += bytes;
            }
            return true;
        }

        /// <summary>
        /// Reports through bytes the length of the sequence starting at position, or 0 when it is
        /// invalid or truncated by length. For 195 169 the lead byte falls in 194–223 and 169 in
        /// 128–191, so it returns true with bytes = 2.
        /// </summary>
        public static bool IsValid(byte[] buffer, int position, int length, ref int bytes)
        {
            // Valid UTF8 bytes look like this
            // A single byte less than or equal to 127
            // 194 to 223 followed by one byte from 128 to 191
            // 224 to 239 followed by two bytes from 128 to 191
            // 240 to 244 followed by three bytes from 128 to 191
            // No other bytes are valid

            if (length > buffer.Length)
            {
                throw new ArgumentException("Invalid length");
            }

            // A position past the end counts as valid with no bytes consumed.
            if (position > length - 1)
            {
                bytes = 0;
                return true;
            }

            byte ch = buffer[position];
            // ASCII
            if (ch <= 0x7F)
            {
                bytes = 1;
                return true;
            }

            if (ch >= 194 && ch <= 223)
            {
                if (position > length - 2)
                {
                    bytes = 0;
                    return false;
                }

                // Two bytes
                if (buffer[position + 1] < 128 || buffer[position + 1] > 191)
                {
                    bytes = 0;
                    return false;
                }
                bytes = 2;
                return true;
            }

            // After lead 224 the second byte must be at least 160; lower values would encode code
            // points that fit in two bytes.
            if (ch == 224)
            {
                if (position > length - 3)
                {
                    bytes = 0;
                    return false;
                }

                // Three bytes
                if (buffer[position + 1] < 160 || buffer[position + 1] > 191 || buffer[position + 2] < 128 || buffer[position + 2] > 191)
                {
                    bytes = 0;
                    return false;
                }
                bytes = 3;
                return true;
            }

            if (ch >= 225 && ch <= 239)
            {
                if (position > length - 3)
                {
                    bytes = 0;
                    return false;
                }

                // Three bytes; after 237 no surrogates (160 to 191)
                if (buffer[position + 1] < 128 || buffer[position + 1] > (ch == 237 ? 159 : 191) || buffer[position + 2] < 128 || buffer[position + 2] > 191)
                {
                    bytes = 0;
                    return false;
                }
                bytes = 3;
                return true;
            }

            // Lead 240 needs a second byte of 144 or more, ruling out code points that fit in
            // three bytes.
            if (ch == 240)
            {
                if (position > length - 4)
                {
                    bytes = 0;
                    return false;
                }

                // four bytes
                if (buffer[position + 1] < 144 || buffer[position + 1] > 191 || buffer[position + 2] < 128 || buffer[position + 2] > 191 ||
                    buffer[position + 3] < 128 || buffer[position + 3] > 191)
                {
                    bytes = 0;
                    return false;
                }
                bytes = 4;
                return true;
            }

            // Lead 244 caps the second byte at 143 so the value stays at or below U+10FFFF.
            if (ch == 244)
            {
                if (position > length - 4)
                {
                    bytes = 0;
                    return false;
                }

                // four bytes
                if (buffer[position + 1] < 128 || buffer[position + 1] > 143 || buffer[position + 2] < 128 || buffer[position + 2] > 191 ||
                    buffer[position + 3] < 128 || buffer[position + 3] > 191)
                {
                    bytes = 0;
                    return false;
                }
                bytes = 4;
                return true;
            }

            if (ch >= 241 && ch <= 243)
            {
                if (position > length - 4)
                {
                    bytes = 0;
                    return false;
                }

                // four bytes
                if (buffer[position + 1] < 128 || buffer[position + 1] > 191 || buffer[position + 2] < 128 || buffer[position + 2] > 191 ||
                    buffer[position + 3] < 128 || buffer[position + 3] > 191)
                {
                    bytes = 0;
                    return false;
                }
                bytes = 4;
                return true;
            }
            // Bytes 128–193 and 245–255 cannot start a sequence and end up here.
            return false;
        }
    }
}
