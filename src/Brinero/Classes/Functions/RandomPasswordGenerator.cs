/*
 * Builds a short random password from a cryptographic random source. It starts with one character
 * from each of four groups, then adds random characters until the length and distinct-character
 * minimums are met, inserting each character at a random position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace SELMELIN.Utilities
{
    public class RandomPasswordGenerator
    {

        public static string GenerateRandomPassword()
        {
            // Set password length and complexity requirements here
            const int length = 6;
            // The loop below keeps adding characters until there are at least length characters
            // and at least uniq distinct ones.
            const int uniq = 3;
            const bool digit = true;
            const bool lowerCase = true;
            const bool specialChar = true;
            const bool upperCase = true;

            // Define character groups
            string[] characters =
            {
            "ABCDEFGHJKLMNOPQRSTUVWXYZ",
            "abcdefghijkmnopqrstuvwxyz",
            "0123456789",
            "!@$_"
        };

            RandomNumberGenerator rng = RandomNumberGenerator.Create();

            List<char> password = new List<char>();

            // Add one random character from each group

            if (upperCase)
                password.Insert(NextInt(rng, 0, password.Count), characters[0][NextInt(rng, 0, characters[0].Length)]);

            if (lowerCase)
                password.Insert(NextInt(rng, 0, password.Count), characters[1][NextInt(rng, 0, characters[1].Length)]);

            if (digit)
                password.Insert(NextInt(rng, 0, password.Count), characters[2][NextInt(rng, 0, characters[2].Length)]);

            if (specialChar)
                password.Insert(NextInt(rng, 0, password.Count), characters[3][NextInt(rng, 0, characters[3].Length)]);

            // Build the remainder of the password
            for (int i = password.Count; i < length || password.Distinct().Count() < uniq; i++)
            {
                // A group is picked first and then a character within it. Each group is therefore
                // equally likely whatever its size, so a given digit or symbol comes up more often
                // than a given letter.
                string rcs = characters[NextInt(rng, 0, characters.Length)];
                password.Insert(NextInt(rng, 0, password.Count), rcs[NextInt(rng, 0, rcs.Length)]);
            }

            rng.Dispose();
            return new string(password.ToArray());
        }

        // Returns a value in [minValue, maxValue), or minValue when the range is empty
        private static int NextInt(RandomNumberGenerator rng, int minValue, int maxValue)
        {
            // An empty range returns minValue, which lets the first insertion into an empty list
            // use position 0.
            if (maxValue <= minValue)
                return minValue;

            // Rejection sampling avoids modulo bias. For range 10, limit is 4294967290, and any
            // draw at or above it is redrawn, so each remainder from 0 to 9 is equally likely.
            uint range = (uint)(maxValue - minValue);
            uint limit = uint.MaxValue - (uint.MaxValue % range);
            byte[] buffer = new byte[4];
            uint value;
            do
            {
                rng.GetBytes(buffer);
                value = BitConverter.ToUInt32(buffer, 0);
            } while (value >= limit);

            return (int)(minValue + value % range);
        }
    }
}
