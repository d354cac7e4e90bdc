/*
 * Tests the translation layer against XML files in a fresh temporary folder per test.
 * TranslatorFactory keeps static settings, namely the XML root, unknown-key logging, the SQL
 * instantiator and the default translator type, so each test sets what it relies on or passes its
 * root explicitly. Translators are picked by company id, module, folder, language and page;
 * company 0 holds the default words, while other companies store overrides in their own folder and
 * fall back to the defaults. Words are written through upSert and read back through Translate,
 * TranslationList and getTranslations.
 */
using SELMELIN.Utilities.Translation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace SELMELIN.Utilities.Tests
{
    public class TranslationTests
    {
        /// <summary>
        /// A unique folder under the temp path, so each test starts with no translation files.
        /// </summary>
        private static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "translations-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// A one-entry word map, the shape upSert takes and TranslationList returns.
        /// </summary>
        private static Dictionary<string, string> Words(string key, string value)
        {
            return new Dictionary<string, string> { [key] = value };
        }

        [Fact]
        public void TranslatorFactory_TranslatesPerCompanyAndLanguageFromXmlFiles()
        {
            string root = NewFolder();
            // No path argument is passed below, so these translators use the root set here.
            TranslatorFactory.SetXmlPath(root);
            ITranslator english = TranslatorFactory.GetTranslator(0, "crm", "customers", "en", "list", TranslatorType.Xml);
            ITranslator greek = TranslatorFactory.GetTranslator(0, "crm", "customers", "el", "list", TranslatorType.Xml);
            ITranslator company = TranslatorFactory.GetTranslator(7, "crm", "customers", "el", "list", TranslatorType.Xml);

            // upSert returns null on success and something non-null for null input; keys match
            // without regard to case, as Title stored and TITLE read show.
            Assert.Null(english.upSert(Words("Title", "Customers")));
            Assert.Null(greek.upSert(Words("title", "Πελάτες")));
            Assert.Equal("Customers", english.Translate("TITLE"));
            // Company 7 has no word of its own yet, so it reads the Greek default.
            Assert.Equal("Πελάτες", company.Translate("title"));
            // An unknown key returns the fallback supplied by the caller.
            Assert.Equal("Save", english.Translate("save_button", "Save"));
            Assert.NotNull(english.upSert(null));

            // The override is stored for company 7 only and wins over the default for that
            // company.
            company.upSert(Words("title", "Οι πελάτες μας"));
            Assert.Equal("Οι πελάτες μας", company.Translate("title"));
            Assert.Equal(Words("title", "Οι πελάτες μας"), company.TranslationList());
            // Each word pairs its key with the word in the requested reference language, the
            // default in this translator's language and the company override.
            var word = company.getTranslations("en").Single();
            Assert.Equal(new[] { "title", "Customers", "Πελάτες", "Οι πελάτες μας" }, new[] { word.key, word.default_word, word.translation, word.company_override });
            // Overrides land at company<id>/module/folder/page.language.xml under the root.
            Assert.True(File.Exists(Path.Combine(root, "company7", "crm", "customers", "list.el.xml")));

            // An empty value removes the company override so the default shows again, while an
            // empty default leaves the stored default in place.
            company.upSert(Words("title", ""));
            Assert.Equal("Πελάτες", company.Translate("title"));
            greek.upSert(Words("title", ""));
            Assert.Equal("Πελάτες", greek.Translate("title"));
        }

        [Fact]
        public void SetLogUnknown_WritesUnknownKeysToTheDefaultFile()
        {
            string root = NewFolder();
            // The root is passed explicitly here, so the factory's shared XML root is not used.
            ITranslator english = TranslatorFactory.GetTranslator(0, "crm", "orders", "en", "edit", TranslatorType.Xml, root);
            // Logging is off at this point, so this key must not end up in the file checked below.
            Assert.Equal("Unlogged", english.Translate("unlogged", "Unlogged"));
            TranslatorFactory.SetLogUnknown(true);
            try
            {
                Assert.Equal("Logged", english.Translate("logged", "Logged"));
            }
            finally
            {
                // Reset in finally because the flag is static and would otherwise carry into later
                // tests even if the assertion fails.
                TranslatorFactory.SetLogUnknown(false);
            }
            // Unknown keys are written as literal elements with an id attribute in the default
            // company's file for this page.
            var ids = XDocument.Load(Path.Combine(root, "default", "crm", "orders", "edit.en.xml")).Root.Elements("literal").Select(l => l.Attribute("id").Value);
            Assert.Equal(new[] { "logged" }, ids);
        }

        [Fact]
        public void XMLTranslator_FallsBackToTheDefaultCompany()
        {
            // The path is built from the factory's COMPANY and LANGUAGE constants rather than
            // literal folder and language names.
            string file = Path.Combine(NewFolder(), TranslatorFactory.COMPANY, "hr", "staff", "list." + TranslatorFactory.LANGUAGE + ".xml");
            // Declared before it is assigned so the lambda can pass itself to XMLTranslator, which
            // uses it to request other translators such as the default company's.
            Func<string, int, string, ITranslator> request = null;
            request = (f, companyId, language) =>
            {
                var translator = new XMLTranslator(f, companyId, language, request);
                // load(false) must succeed while the file does not yet exist; a false result would
                // give null.
                return translator.load(false) ? translator : null;
            };
            ITranslator standard = request(file, 0, "en");
            ITranslator company = request(file, 3, "en");

            standard.upSert(new Dictionary<string, string> { ["name"] = "Name", ["role"] = "Role" });
            // An unknown key with no fallback comes back as the key prefixed with an underscore.
            Assert.Equal("_unknown", standard.Translate("unknown"));
            // Company 3 has no words yet and finds role through the default company, ignoring
            // case.
            Assert.Equal("Role", company.Translate("ROLE"));
            company.upSert(Words("role", "Position"));
            // TranslationList merges the default words with the company override.
            Assert.Equal(new Dictionary<string, string> { ["name"] = "Name", ["role"] = "Position" }, company.TranslationList());
            // A fresh translator for company 3 reads the override back from disk; words with an
            // empty company_override show the default translation instead.
            Assert.Equal(new[] { "Name", "Position" }, request(file, 3, "en").getTranslations("en").Select(w => w.company_override == "" ? w.translation : w.company_override));
        }

        [Fact]
        public void TranslatorFactory_ListsModulesPagesAndVersions()
        {
            string root = NewFolder();
            // One page in two languages gives one module, one folder and two files.
            TranslatorFactory.GetTranslator(0, "crm", "customers", "en", "list", TranslatorType.Xml, root).upSert(Words("title", "Customers"));
            TranslatorFactory.GetTranslator(0, "crm", "customers", "el", "list", TranslatorType.Xml, root).upSert(Words("title", "Πελάτες"));

            Assert.Equal(new[] { "crm" }, TranslatorFactory.GetModules(root));
            Assert.Equal(new[] { "customers" }, TranslatorFactory.GetOnlyPages("crm", root));
            var pages = TranslatorFactory.GetPages("crm", root);
            // GetPages maps each folder to (page, language) pairs; they are sorted by language
            // because directory listing order is not fixed.
            Assert.Equal(new[] { Tuple.Create("list", "el"), Tuple.Create("list", "en") }, pages["customers"].OrderBy(p => p.Item2));
            // Names that climb out of the root with .. throw DirectoryNotFoundException here, and
            // GetTranslator returns null for them.
            Assert.Throws<DirectoryNotFoundException>(() => TranslatorFactory.GetPages(Path.Combine("..", ".."), root));
            Assert.Throws<DirectoryNotFoundException>(() => TranslatorFactory.GetOnlyPages(Path.Combine("..", ".."), root));
            Assert.Null(TranslatorFactory.GetTranslator(0, Path.Combine("..", "..", ".."), "x", "en", "p", TranslatorType.Xml, root));

            TranslatorFactory.SetXmlPath(root);
            // A single-file document with a version attribute and, under each literal, one element
            // per language.
            new XDocument(new XElement("translations", new XAttribute("version", "3"),
                new XElement("literal", new XAttribute("id", "title"), new XElement("en", "Customers"), new XElement("el", "Πελάτες")))).Save(Path.Combine(root, "legacy.xml"));
            // Returns the version number and the language names in document order; null comes back
            // for the Sql type, a missing file and a name that leaves the root.
            var versions = TranslatorFactory.GetLanguageVersions("legacy", TranslatorType.Xml);
            Assert.Equal(3, versions.Item1);
            Assert.Equal(new[] { "en", "el" }, versions.Item2);
            Assert.Null(TranslatorFactory.GetLanguageVersions("legacy", TranslatorType.Sql));
            Assert.Null(TranslatorFactory.GetLanguageVersions("missing", TranslatorType.Xml));
            Assert.Null(TranslatorFactory.GetLanguageVersions(Path.Combine("..", "legacy"), TranslatorType.Xml));
        }

        [Fact]
        public void TranslatorFactory_PicksTheTranslatorType()
        {
            string root = NewFolder();
            // Integer codes map to types: 2 is Xml, while 3 and -1 are Invalid.
            Assert.Equal(TranslatorType.Xml, TranslatorFactory.GetTranslatorType(2));
            Assert.Equal(TranslatorType.Invalid, TranslatorFactory.GetTranslatorType(3));
            Assert.Equal(TranslatorType.Invalid, TranslatorFactory.GetTranslatorType(-1));

            var sql = new DummyTranslator();
            // The SQL instantiator receives language and page and may return null; this one serves
            // only Greek list pages.
            TranslatorFactory.SetSQLInstantiator((language, page) => language == "el" && page == "list" ? sql : null);
            Assert.Same(sql, TranslatorFactory.GetTranslator(0, "crm", "customers", "el", "list", TranslatorType.Sql, root));
            // Without a type argument the factory uses the type set here; after setting Invalid
            // the same call reaches the SQL instantiator again.
            TranslatorFactory.SetTranslatorType(TranslatorType.Xml);
            Assert.IsType<XMLTranslator>(TranslatorFactory.GetTranslator(0, "crm", "customers", "el", "list", path: root));
            Assert.NotSame(sql, TranslatorFactory.GetTranslator(0, "crm", "customers", "el", "list", path: root));
            TranslatorFactory.SetTranslatorType(TranslatorType.Invalid);
            Assert.Same(sql, TranslatorFactory.GetTranslator(0, "crm", "customers", "el", "list", path: root));
        }
    }
}
