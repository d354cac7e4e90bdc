/*
 * Produces random test values from one shared Random: a midnight date from 1 January 1995 up to
 * yesterday, and a boolean that is true for just under half of draws.
 */
using System;

namespace SELMELIN.Utilities {
    public static class Generator {
        private static Random randGenerator = new Random();

        public static DateTime GenerateDateTime() {
            DateTime start = new DateTime(1995, 1, 1);
            int range = (DateTime.Today - start).Days;
            return start.AddDays(randGenerator.Next(range));
        }

        public static bool GenerateBoolean() {
            return randGenerator.Next() > (int.MaxValue / 2);
        }
    }
}
