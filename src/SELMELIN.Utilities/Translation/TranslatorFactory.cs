/*
 * Hands out translators and lists the folder tree of XML translation files. GetTranslator builds
 * the template "<base>/{company}/<module>/<screen>/<page>.{language}.xml" and then calls either
 * the registered SQL delegate or RequestTranslator. RequestTranslator checks that the resolved
 * path stays under the part before the company placeholder. It then finds or adds a cached entry
 * per template, company and language, and reloads that entry's XMLTranslator once it is
 * LOAD_INTERVAL seconds old. SetXmlPath must run before calls that rely on the default base path,
 * and SetSQLInstantiator before any Sql lookup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Hosting;
using System.Xml.Linq;

namespace SELMELIN.Utilities.Translation
{
    public static class TranslatorFactory
    {
        /// <summary>
        /// Shared cache of entries, and also the lock object for searching, adding to and iterating
        /// it.
        /// </summary>
        private static List<TranslatorInfo> _Infos = new List<TranslatorInfo>();
        private static string _Path = string.Empty;
        private static bool _LogUnknown = false;
        private static TranslatorType _DefaultTranslator = DEFAULT_TYPE;
        private const TranslatorType DEFAULT_TYPE = TranslatorType.Sql;
        public const string COMPANY = "{company}";
        public const string LANGUAGE = "{language}";
        /// <summary>
        /// Seconds an XMLTranslator is reused before the next request replaces and reloads it.
        /// </summary>
        internal const int LOAD_INTERVAL = 600;

        private static Func<string, string, ITranslator> _SqlInstantiator;

        /// <summary>
        /// Replaces "~" with the application root and normalizes the result; if that throws, the
        /// base path is cleared and the exception is rethrown.
        /// </summary>
        public static void SetXmlPath(string files_path)
        {
            string rootPath = HostingEnvironment.MapPath("~");
            try
            {
                _Path = Path.GetFullPath(files_path.Replace("~", rootPath));
            }catch(Exception)
            {
                _Path = string.Empty;
                throw;
            }
        }

        public static void SetSQLInstantiator(Func<string,string, ITranslator> func)
        {
            _SqlInstantiator = func;
        }

        /// <summary>
        /// Pushes the flag to translators already cached; replacements created later receive it
        /// through load.
        /// </summary>
        public static void SetLogUnknown(bool logUnknown)
        {
            _LogUnknown = logUnknown;
            lock (_Infos)
                _Infos.ForEach(i => i.setLogging(_LogUnknown));
        }

        public static void SetTranslatorType(TranslatorType type)
        {
            // Invalid falls back to Sql.
            _DefaultTranslator = type == TranslatorType.Invalid? DEFAULT_TYPE : type;
        }

        private class TranslatorInfo
        {
            internal int companyId;
            internal string language;
            internal string file;
            internal ITranslator translator;
            private DateTime _lastUpdate = DateTime.MinValue;

            public TranslatorInfo(string file, int companyId, string language)
            {
                this.file = file;
                this.companyId = companyId;
                this.language = language;
                _lastUpdate = DateTime.MinValue;
            }

            internal bool load(bool logUnknown)
            {
                // Reuses a translator younger than the interval; otherwise it builds and loads a
                // new one that replaces the old. The timestamp is set before loading, so a
                // translator whose load failed counts as loaded for the rest of the interval.
                if (translator != null && (DateTime.Now - _lastUpdate).TotalSeconds < LOAD_INTERVAL)
                    return true;

                // renew
                translator = new XMLTranslator(file, companyId, language, TranslatorFactory.RequestTranslator);
                _lastUpdate = DateTime.Now;
                return (translator as XMLTranslator).load(logUnknown);
            }

            internal ITranslator getTranslator()
            {
                return translator;
            }

            internal void setLogging(bool logUnknown)
            {
                (translator as XMLTranslator)?.setLogging(logUnknown);
            }
        }

        
        /// <summary>
        /// Only Xml is accepted. Reads "&lt;base&gt;/&lt;page&gt;.xml". Languages are the distinct
        /// element names below any literal, so
        /// &lt;literal&gt;&lt;en/&gt;&lt;fr/&gt;&lt;/literal&gt; gives ["en","fr"], and version is
        /// the root's version attribute or 0. Any error, including a path outside the base, returns
        /// null.
        /// </summary>
        public static Tuple<int, List<string>> GetLanguageVersions(string page, TranslatorType type)
        {
            Tuple<int, List<string>> toRet = null;
            try
            {
                if (type != TranslatorType.Xml)
                    throw new Exception("Invalid type");

                var path = System.IO.Path.Combine(_Path, page + ".xml");

                if (!isUnderBase(_Path, path))
                    throw new Exception($"could not locate file {path}");

                if (!System.IO.File.Exists(path))
                    throw new Exception($"could not locate file {path}");
                var xdoc = XDocument.Load(path);

                var languages = xdoc.Root.Descendants("literal").Descendants().Select(e => e.Name.ToString()).Distinct().ToList();
                int version = 0;

                if (xdoc.Root.Attribute("version")!=null)
                {
                    int.TryParse(xdoc.Root.Attribute("version").Value, out version);
                }

                toRet = new Tuple<int, List<string>>(version, languages);
            }
            catch(Exception)
            {
                toRet = null;
            }

            return toRet;
        }

        public static List<string> GetModules(string path = null)
        {
            return System.IO.Directory.GetDirectories(System.IO.Path.Combine(getPath(path), "default")).Select(d => (new DirectoryInfo(d)).Name).ToList();
        }

        /// <summary>
        /// Maps each screen folder under "default/&lt;module&gt;" to its files split on dots, e.g.
        /// "list.fr.xml" gives ("list", "fr").
        /// </summary>
        public static Dictionary<string, List<Tuple<string, string>>> GetPages(string module, string path = null)
        {
            string basePath = getPath(path);
            path = System.IO.Path.Combine(basePath, "default", module);
            // Rejects module names, such as one starting with "..", that resolve outside the base
            // directory.
            if (!isUnderBase(basePath, path))
                throw new DirectoryNotFoundException($"could not locate module {module}");
            var screens = System.IO.Directory.GetDirectories(path).Select(d => (new DirectoryInfo(d)).Name).ToList();
            var pages = screens.ToDictionary(s => s, s => new List<Tuple<string, string>>());
            pages.ToList().ForEach(r =>
            {
                r.Value.AddRange(
                    System.IO.Directory.GetFiles(System.IO.Path.Combine(path, r.Key))
                    .Select(f => new Tuple<string,string>((new FileInfo(f)).Name.Split('.')[0], (new FileInfo(f)).Name.Split('.')[1]))
                    );
            });
            return pages;
        }

        public static ITranslator GetTranslator(int companyId, string module, string screen, string language, string page, TranslatorType type = TranslatorType.Invalid, string path = null)
        {
            // The placeholders stay unresolved here; XMLTranslator fills them per company and
            // language, and this template is the cache key.
            string file = System.IO.Path.Combine(getPath(path), COMPANY, module, screen, string.Join(".", new string[] { page, LANGUAGE, "xml" }));

            if (type == TranslatorType.Invalid)
                type = _DefaultTranslator;

            switch (type)
            {
                // The SQL path uses only language and page, and ignores company, module and
                // screen.
                case TranslatorType.Sql:
                    return _SqlInstantiator(language, page);
                case TranslatorType.Xml:
                    return RequestTranslator(file, companyId, language);
                default:
                    return null;
            }
        }

        private static string getPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return _Path;
            else
                return path;
        }

        /// <summary>
        /// Normalizes both paths and appends a separator to the base, so C:\t2\x is not under C:\t.
        /// The comparison ignores case, an empty base means the current directory, and any
        /// exception means false.
        /// </summary>
        private static bool isUnderBase(string basePath, string candidate)
        {
            try
            {
                string root = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath)
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                return Path.GetFullPath(candidate).StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static ITranslator RequestTranslator(string file, int companyId, string language)
        {
            // Everything before the company placeholder is the base. A company folder or a
            // language with enough ".." segments to lead out of it yields null.
            int baseEnd = file.IndexOf(COMPANY, StringComparison.Ordinal);
            string companyName = companyId == 0 ? "default" : $"company{companyId}";
            if (baseEnd < 0 || !isUnderBase(file.Substring(0, baseEnd), file.Replace(COMPANY, companyName).Replace(LANGUAGE, language)))
                return null;

            TranslatorInfo trans;
            // The lock covers only lookup and insertion; loading happens outside it.
            lock (_Infos)
            {
                trans = _Infos.FirstOrDefault(i => i.file == file && i.companyId == companyId && i.language == language);
                if (trans == null)
                {
                    trans = new TranslatorInfo(file, companyId, language);
                    _Infos.Add(trans);
                }
            }

            // A failed load returns null, which XMLTranslator treats as having no default
            // translator.
            if (trans.load(_LogUnknown))
                return trans.getTranslator();
            else
                return null;
        }

        public static TranslatorType GetTranslatorType(int translator_type)
        {
            // Maps 0 to 2 directly; 3 or -1, for example, gives Invalid.
            if (translator_type > (int)TranslatorType.Xml || translator_type < 0)
                return TranslatorType.Invalid;
            else
                return (TranslatorType)translator_type;
        }

        /// <summary>
        /// Runs the same check as GetPages, but returns only the screen folder names.
        /// </summary>
        public static List<string> GetOnlyPages(string module, string path = null)
        {
            string basePath = getPath(path);
            path = System.IO.Path.Combine(basePath, "default", module);
            if (!isUnderBase(basePath, path))
                throw new DirectoryNotFoundException($"could not locate module {module}");
            var pages = System.IO.Directory.GetDirectories(path).Select(d => (new DirectoryInfo(d)).Name).ToList();
            return pages;
        }
    }
}
