/*
 * Transliterates Greek letters to Latin one character at a time and joins the results into a word.
 */
namespace SELMELIN.Utilities
{
    public static class TransformToLatin
    {

        public static string getLatinLetter(char greek_letter)
        {
            // Accented and diaeresis forms map like their plain letters. η and ι both give i, υ
            // gives y, ξ and χ both give x, θ and ψ give two letters, and only a space maps to the
            // empty string.
            switch (greek_letter)
            {
                case 'ά':
                case 'α': return "a";
                case 'β': return "b";
                case 'γ': return "g";
                case 'δ': return "d";
                case 'έ':
                case 'ε': return "e";
                case 'ζ': return "z";
                case 'ή':
                case 'η': return "i";
                case 'θ': return "th";
                case 'ί':
                case 'ι':
                case 'ϊ': return "i";
                case 'κ': return "k";
                case 'λ': return "l";
                case 'μ': return "m";
                case 'ν': return "n";
                case 'ξ': return "x";
                case 'ό':
                case 'ο': return "o";
                case 'π': return "p";
                case 'ρ': return "r";
                case 'σ': return "s";
                case 'ς': return "s";
                case 'τ': return "t";
                case 'υ':
                case 'ϋ':
                case 'ύ': return "y";
                case 'φ': return "f";
                case 'χ': return "x";
                case 'ψ': return "ps";
                case 'ώ':
                case 'ω': return "o";
                case ' ': return ""; 
                default: 
                    // Upper-case Greek and any non-Greek character come back unchanged, which is
                    // why UsernameGenerator lower-cases its input before calling.
                    return greek_letter.ToString();
            }
        }

        public static string getLatinWord(string greek_word)
        {
            string latin_word = string.Empty;
            foreach (var greek_letter in greek_word)
            {
                var latin_letter = getLatinLetter(greek_letter);
                // Empty results come only from spaces, so this check removes spaces from the word.
                if (latin_letter != "")
                {
                    latin_word += latin_letter;
                }
                else
                {
                    continue;
                }
            }
            return latin_word;
        }

    }

}
