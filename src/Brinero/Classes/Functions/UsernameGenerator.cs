/*
 * Builds a username from the transliterated last name followed by the first letter of the first
 * name. Before that, both names are lower-cased and stripped of everything except ASCII letters,
 * digits and Greek and Coptic characters.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace SELMELIN.Utilities
{
    public static class UsernameGenerator {

        public static string New(string first_name, string last_name) {
            first_name = Regex.Replace(first_name, "[^0-9A-Za-z\\p{IsGreekandCoptic}]*", "").ToLower();
            last_name = Regex.Replace(last_name, "[^0-9A-Za-z\\p{IsGreekandCoptic}]*", "").ToLower();

            var transformedLatinLastName = TransformToLatin.getLatinWord(last_name);
           
            // An empty first name adds nothing. For last name "Ώρα" and first name "Βήτα" the
            // result is "orab".
            var transformedLetter = first_name.Count() > 0 ? TransformToLatin.getLatinWord(GetFirstLetter(first_name)) : "";

            return transformedLatinLastName + transformedLetter;
        }

        private static string StripInvalidCharacter(string value) {
            return value.ToLower().Replace("   ", " ").Replace("  ", " ").Replace(" ", "_");
        }

        private static string GetFirstLetter(string word) {
            return (word.Length > 0) ? word[0].ToString() : string.Empty;
        }

        private static string GetFirstLetter(char letter)
        {
            var transformedLetter = letter.ToString();
            return (transformedLetter.Length > 0) ? transformedLetter[0].ToString() : string.Empty;
        }
    }
}
