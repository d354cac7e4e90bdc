/*
 * Runs the library's helpers once and prints each result to the console. A username is built from
 * a first and last name, and it is the second argument to both the encrypt and decrypt calls for a
 * random password. The code then lists cron occurrences, applies the bold helper and parses and
 * renders a decimal.
 */
using SELMELIN.Utilities;
using System;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Both names come from the arguments only when at least two are given, so a single
            // argument is ignored and both defaults apply.
            string first = args.Length > 1 ? args[0] : "Γιώργος";
            string last = args.Length > 1 ? args[1] : "Παπαδόπουλος";
            string username = UsernameGenerator.New(first, last);
            Console.WriteLine("Username for " + first + " " + last + ": " + username);

            string password = RandomPasswordGenerator.GenerateRandomPassword();
            string encrypted = EncFunctions.encrypt(password, username);
            Console.WriteLine("Password " + password + " encrypted: " + encrypted);
            Console.WriteLine("Decrypted again: " + EncFunctions.decrypt(encrypted, username));

            var start = new DateTime(2026, 12, 7, 10, 0, 0);
            var meetings = CronDateFunction.GetDateTimesFromCronExpression("0 0 9 ? * MON", start, start.AddHours(1), start.AddDays(28), 1, 1, 2);
            // Only the result's values are read, and the keys are ignored. Each tuple's first item
            // is printed with its date and time, and the second with its time only.
            foreach (var meeting in meetings.Values)
                Console.WriteLine("Meeting from " + meeting.Item1.ToString("yyyy-MM-dd HH:mm") + " to " + meeting.Item2.ToString("HH:mm"));

            Console.WriteLine("Team wall text: " + Functions.BoldifyAsterisks("**Welcome** " + first));
            Console.WriteLine("Amount: " + languagefunctions.renderDecimal(languagefunctions.parseDecimal("1234,5"), ","));
        }
    }
}
