/*
 * One comparison row for a translation key. Equals and GetHashCode use only key, compared
 * ordinally and case-sensitively, so rows with the same key and different texts are equal and
 * collapse in a HashSet.
 */
namespace SELMELIN.Utilities.Translation
{
    public class WordTranslation
    {
        public string key { get; set; }
        public string default_word { get; set; }
        public string translation { get; set; }
        public string company_override { get; set; }

        public WordTranslation() { }

        public WordTranslation(string key, string default_word, string translation, string company_override)
        {
            this.key = key;
            this.default_word = default_word;
            this.translation = translation;
            this.company_override = company_override;
        }

        public override int GetHashCode()
        {
            // A null key hashes to 0 and equals only another null key.
            return key == null ? 0 : key.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return obj != null && obj is WordTranslation && object.Equals(key, (obj as WordTranslation).key);
        }
    }
}
