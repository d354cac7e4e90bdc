/*
 * Serves translations for one resolved XML file, for example one page in one language for one
 * company, with literal ids lowercased in an in-memory cache. TranslatorFactory creates and
 * periodically replaces these instances and passes RequestTranslator as the requester. Through it,
 * a non-zero company reaches the company-0 file for the same page and language. Misses fall back
 * to the caller's text or "_" plus the key, and only the company-0 translator with logging on
 * writes them to its file. The lock belongs to the instance and covers the cache and every
 * load-edit-save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SELMELIN.Utilities.Translation
{
    public class XMLTranslator : ITranslator
    {
        private string _file;
        /// <summary>
        /// Per instance: it guards this object's cache and file access, not other instances that
        /// resolve to the same file.
        /// </summary>
        private readonly object _lock = new object();
        private Dictionary<string, string> _translations = new Dictionary<string, string>();
        private int _companyId;

        private bool _log = false;
        private string _language;
        /// <summary>
        /// Takes (template, company id, language); the factory's requester returns null when the
        /// path leaves the base or the load fails.
        /// </summary>
        private Func<string, int, string, ITranslator> _translatorRequest;

        /// <summary>
        /// Example: ".../{company}/orders/list/p.{language}.xml" for company 0 and "en" becomes
        /// ".../default/orders/list/p.en.xml".
        /// </summary>
        private FileInfo translatorFile => new FileInfo(_file.Replace(TranslatorFactory.COMPANY, getCompanyName()).Replace(TranslatorFactory.LANGUAGE, _language));

        private string getCompanyName()
        {
            if (_companyId == 0)
            {
                return "default";
            }
            return $"company{_companyId}";
        }

        public void setLogging(bool log)
        {
            _log = log;
        }

        public XMLTranslator(string file, int company, string language, Func<string, int, string, ITranslator> requester)
        {
            _file = file;
            _companyId = company;
            _language = language;
            _translatorRequest = requester;
        }

        /// <summary>
        /// Copies each literal that has an id into the cache under its lowercased id, and a later
        /// duplicate overwrites an earlier one. A missing file yields an empty document and true,
        /// while false means an exception was printed. Nothing is saved.
        /// </summary>
        public bool load(bool logUnknown)
        {
            try
            {
                _log = logUnknown;
                var info = translatorFile;

                if (!Directory.Exists(info.DirectoryName))
                    Directory.CreateDirectory(info.DirectoryName);

                withLockedFile( (XDocument doc)=>
                {
                    foreach (var literal in doc.Root.Descendants("literal").Where(e => e.Attribute("id") != null))
                    {
                        string key = literal.Attribute("id").Value.ToLowerInvariant();
                        string text = literal.Value;

                        _translations[key] = text;
                    }

                    return false;
                } );
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// An empty fallback means a miss resolves to "_" plus the lowercased key, e.g. "Save"
        /// gives "_save".
        /// </summary>
        public string Translate(string key) => do_translate(key,"");
        public string Translate(string key, string fallback) => do_translate(key,fallback);
        private string do_translate(string key, string fallback)
        {
            key = key.ToLowerInvariant();
            lock (_lock)
            {
                if (_translations.ContainsKey(key))
                {
                    return _translations[key];
                }
            }

            // For a non-zero company the company-0 translator answers the miss completely, with
            // the key already lowercased and the same fallback.
            if (_companyId != 0 && _translatorRequest != null)
            {
                // Try fetching from the default translator, with company id 0
                var def = _translatorRequest(_file, 0, _language);
                if (def != null)
                {
                    return def.Translate(key, fallback);
                }
            }

            string translation = string.IsNullOrWhiteSpace(fallback) ? "_" + key : fallback;

            // Records the miss in the company-0 file with the returned text, so the next call is a
            // cache hit; I/O errors are ignored.
            if (_companyId == 0 && _log)
            {
                // Default translator, log it.
                try
                {
                    withLockedFile((doc) => { addTranslation(doc, key, translation); return true; });
                }
                catch(Exception){}
            }

            return translation;
        }

        /// <summary>
        /// Keys come only from the company-0 translator for this language, so company-only keys are
        /// absent, and the requester must yield XMLTranslator instances. With defLanguage "en", key
        /// "save" gets default_word from the English file, translation from this language's default
        /// file, and company_override from this cache or "".
        /// </summary>
        public List<WordTranslation> getTranslations(string defLanguage = "en")
        {
            XMLTranslator defTrans = null;
            XMLTranslator lanTrans = _translatorRequest(_file, 0, defLanguage) as XMLTranslator;

            if (_companyId == 0)
            {
                defTrans = this;
            }
            else
            {
                defTrans = _translatorRequest(_file, 0, _language) as XMLTranslator;
            }
            var keys = defTrans._translations.Keys.ToList();
            var translations = new List<WordTranslation>();

            keys.ForEach(key =>
            {
                string defWord = "";
                if (defTrans._translations.ContainsKey(key))
                    defWord = defTrans._translations[key];
                else
                    defWord = "_" + key;
                string systransWord = "";
                if (lanTrans._translations.ContainsKey(key))
                    systransWord = lanTrans._translations[key];
                else
                    systransWord = "_" + key;
                string customword = "";
                if (_translations.ContainsKey(key))
                    customword = _translations[key];

                translations.Add(new WordTranslation(key, systransWord, defWord, customword));
            });
            return translations;
        }

        /// <summary>
        /// Applies all pairs in one locked pass and saves once. A blank value removes the key for a
        /// non-zero company, so lookups fall back to company 0 again, but is skipped for company 0.
        /// A null dictionary returns an Exception instead of throwing, and success returns null.
        /// </summary>
        public Exception upSert(Dictionary<string, string> translations)
        {
            if (translations == null)
            {
                return new Exception("No translations supplied to upsert");
            }

            withLockedFile((doc) =>
            {
                foreach(var kvp in translations)
                {
                    if (string.IsNullOrWhiteSpace(kvp.Value))
                    {
                        if (_companyId != 0)
                            removeTranslation(doc, kvp.Key);
                    }
                    else
                        addTranslation(doc, kvp.Key, kvp.Value);
                }

                return true;
            });

            return null;
        }

        /// <summary>
        /// Drops every literal whose id equals the lowercased key, plus the cache entry; ids are
        /// compared exactly as stored.
        /// </summary>
        private void removeTranslation(XDocument doc, string key)
        {
            key = key.ToLowerInvariant();

            doc.Root.Descendants("literal").Where(l => l.Attribute("id")!=null && object.Equals(l.Attribute("id").Value ,key))
                .Remove();

            _translations.Remove(key);
        }

        /// <summary>
        /// Adds or updates the literal and mirrors the value into the cache; the enclosing
        /// withLockedFile saves it.
        /// </summary>
        private void addTranslation(XDocument doc, string key, string value)
        {
            key = key.ToLowerInvariant();

            var literal = doc.Root.Descendants("literal")
                .FirstOrDefault(e => e.Attribute("id") != null && object.Equals(e.Attribute("id").Value, key));

            if (literal == null)
            {
                literal = new XElement("literal");
                literal.Add(new XAttribute("id", key));
                doc.Root.Add(literal);
            }
            literal.Value = value;

            _translations[key] = value;
        }

        /// <summary>
        /// Every file read and write goes through here: it loads the file, or an empty
        /// "translations" document if the file does not exist yet, lets func edit it, and saves
        /// only when func returns true.
        /// </summary>
        private void withLockedFile(Func<XDocument, bool> func)
        {
            lock (_lock)
            {
                XDocument doc = null;
                var translatorFile = this.translatorFile;
                if (!Directory.Exists(translatorFile.DirectoryName))
                    Directory.CreateDirectory(translatorFile.DirectoryName);

                if (!translatorFile.Exists)
                    doc = new XDocument(new XElement("translations"));
                else
                    doc = XDocument.Load(translatorFile.FullName);

                if (func!=null && func(doc))
                    doc.Save(translatorFile.FullName);
            }            
        }

        /// <summary>
        /// Retrieves a dictionary with the translations key/value
        /// when no company was setted it'll return null; 
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> TranslationList()
        {
            // Returns null for company 0 or on any exception. With a cache, a non-zero company
            // gets the company-0 keys, each using its own override when present. With an empty
            // cache it gets the company-0 dictionary object itself, so edits to it reach that
            // translator.
            try
            {
                //If they're cached
                if (_translations != null && _translations.Count() > 0)
                {
                    //if it has cache, we need to check if this company has this field setted, and if not, set the default company's word.
                    if (_companyId != 0 && _translatorRequest != null)
                    {
                        var def = _translatorRequest(_file, 0, _language) as XMLTranslator;
                        if (def != null)
                        {
                            return def._translations.ToDictionary(x => x.Key, x => _translations.ContainsKey(x.Key) ? _translations[x.Key] : x.Value);
                        }
                    }
                }
                else if (_companyId != 0 && _translatorRequest != null) //If it doesn't have translations, fetch it from the company 0, as an example
                {
                    var def = _translatorRequest(_file, 0, _language) as XMLTranslator;
                    if (def != null)
                    {
                        return def._translations;
                    }
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
