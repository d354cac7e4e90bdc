/*
 * Declares the translator contract: lookup with an optional fallback, key/value listing,
 * comparison rows, and a bulk upsert that returns its error.
 */
using System;
using System.Collections.Generic;

namespace SELMELIN.Utilities.Translation
{
    public interface ITranslator
    {
        string Translate(string key);
        string Translate(string key, string fallback);
        Dictionary<string, string> TranslationList();
        List<WordTranslation> getTranslations(string defLanguage = "en");
        Exception upSert(Dictionary<string, string> translations);
    }

    public enum TranslatorType
    {
        /// <summary>
        /// Value 0, which the factory replaces with its configured default type.
        /// </summary>
        Invalid,
        Sql,
        Xml
    }
}
