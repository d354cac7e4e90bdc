/*
 * Exercises the utility library's static helpers through xUnit facts, each test feeding fixed
 * inputs and checking exact outputs, thrown exceptions or properties such as ranges and lengths.
 * The assembly attributes run test collections one at a time and hand their order to
 * SettingsFirst, which moves the MailSettingsTests collection to the front. Fruit, Basket and
 * Unserializable are small fixtures: an enum with one described member, a type marked serializable
 * and one that is not. Tests share no instance state, and temporary files and folders get unique
 * names and are deleted once their assertions pass.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using Xunit.Abstractions;

// Once System.Web has started outside a web host, Mono reads appSettings from machine.config alone,
// so the test of the settings runs first, before the tests that reach System.Web
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("SELMELIN.Utilities.Tests.SettingsFirst", "SELMELIN.Utilities.Tests")]

namespace SELMELIN.Utilities.Tests
{
    /// <summary>
    /// Apple carries a Description and Pear does not, so the enum tests cover both the attribute
    /// text and the fallback to the member name; the gap between 1 and 4 shows that numeric values,
    /// not positions, are reported.
    /// </summary>
    public enum Fruit { [Description("Red apple")] Apple = 1, Pear = 4 }

    /// <summary>
    /// Marked serializable so the clone tests have a type that can be copied; Items is a
    /// reference-typed member whose copy must be a separate list.
    /// </summary>
    [Serializable]
    public class Basket
    {
        public string Owner { get; set; }
        public List<string> Items { get; set; }
    }

    /// <summary>
    /// Lacks the serializable attribute, which is what the clone tests expect both clone entry
    /// points to refuse.
    /// </summary>
    public class Unserializable
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// Sorts collections by key: 0 for the one whose display name ends with the MailSettingsTests
    /// class name, 1 for all others.
    /// </summary>
    public class SettingsFirst : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections)
        {
            // OrderBy is a stable sort, so every collection other than the mail settings one keeps
            // its incoming order.
            return collections.OrderBy(c => c.DisplayName.EndsWith(nameof(MailSettingsTests)) ? 0 : 1);
        }
    }

    /// <summary>
    /// A class of its own forms its own xUnit collection, which is what lets the orderer move just
    /// this test to the front.
    /// </summary>
    public class MailSettingsTests
    {
        [Fact]
        public void ListUtilities_ReadMailListsFromTheSettings()
        {
            // Each expected array must match the configured setting entry for entry and in the
            // same order.
            Assert.Equal(new[] { "dev1@example.com", "dev2@example.com" }, ListUtilities.GetDevelopersMailList());
            Assert.Equal(new[] { "Admin", "Manager" }, ListUtilities.GetMailReceipientsAdministrativeRolesList());
            Assert.Equal(new[] { "Admin" }, ListUtilities.GetOnUserLockoutMailReciepientsRolesList());
            Assert.Equal(new[] { "Support" }, ListUtilities.GetOnUserForgotPassword_MailReciepientsRoles());
            Assert.Equal(new[] { "HR", "Admin" }, ListUtilities.GetOnUserCreateMailReceipientrRolesList());
            Assert.Equal(new[] { "Security" }, ListUtilities.GetOnUserPasswordChangedMailReceipientRolesList());
            Assert.Equal(new[] { "audit@example.com" }, ListUtilities.GetOnQuestionnaireCompletedBCCList());
        }
    }

    public class FunctionsTests
    {
        [Fact]
        public void EnumExtensions_GiveDescriptionDictionaryAndJson()
        {
            // GetDescription gives the Description text when present and the member name
            // otherwise.
            Assert.Equal("Red apple", Fruit.Apple.GetDescription());
            Assert.Equal("Pear", Fruit.Pear.GetDescription());
            // ToDictionary and ToJson list every member of the argument's enum type, whichever
            // member is passed, mapping names to their numeric values written as strings.
            Assert.Equal(new Dictionary<string, string> { ["Apple"] = "1", ["Pear"] = "4" }, EnumExtensions.ToDictionary(Fruit.Pear));
            Assert.Equal("[{\"Apple\":\"1\"},{\"Pear\":\"4\"}]", EnumExtensions.ToJson(Fruit.Apple));
        }

        [Fact]
        public void TextHelpers_TransformTheirInput()
        {
            // Pads on the left to the requested width: "42" with width 5 gains three zeroes.
            Assert.Equal("00042", Functions.CodeWithAppendedZeroes("42", 5));
            // Spaces, tabs and line breaks are all removed, inner ones included, not only at the
            // ends.
            Assert.Equal("abc", Functions.TrimAllWhitespace(" a b\t\r\nc "));
            // Each pair of double asterisks becomes a strong element, and several pairs on one
            // line are converted separately.
            Assert.Equal("<strong>a</strong> and <strong>b</strong>", Functions.BoldifyAsterisks("**a** and **b**"));
            // A single quote is doubled, the escaping used inside SQL string literals.
            Assert.Equal("O''Brien", Functions.EscapeSQLString("O'Brien"));
            Assert.Equal("\"x\"", Functions.GetDoubleQuoteString("x"));
            // Accepts a dotted local part, a hyphenated multi-level domain and a four-letter
            // top-level domain; only the success flag is checked here.
            Assert.True(Functions.ValidateEmail("first.last@mail-host.co.uk").success);
            Assert.True(Functions.ValidateEmail("info@example.info").success);
        }

        [Fact]
        public void TextHelpers_RejectWhatTheyCannotTake()
        {
            // A null code throws ArgumentNullException, and a code already longer than the width
            // throws InvalidOperationException rather than being cut.
            Assert.Throws<ArgumentNullException>(() => Functions.CodeWithAppendedZeroes(null, 3));
            Assert.Throws<InvalidOperationException>(() => Functions.CodeWithAppendedZeroes("1234", 3));
            // When the asterisks do not come in complete pairs the whole string comes back
            // unchanged, even the pair that did match.
            Assert.Equal("**a** and **b", Functions.BoldifyAsterisks("**a** and **b"));
            // Covers empty input, a missing domain, a domain without a dot, a one-letter top-level
            // domain and a space in the local part; each must fail with the single generic
            // message.
            foreach (string email in new[] { "", "user@", "user@host", "user@host.c", "us er@host.com" })
            {
                ValidateEmailResults result = Functions.ValidateEmail(email);
                Assert.False(result.success, email);
                Assert.Equal(new[] { "This e-mail is not valid" }, result.messages);
            }
        }

        [Fact]
        public void ParseHTMLForTeamWallImport_KeepsOnlyTheMessageText()
        {
            // Markup shaped like a word-processor export: header paragraphs with bold labels,
            // Office-namespace empty tags, a span used as a tab, non-breaking spaces and a
            // trailing table.
            string html = "<html xmlns:o=\"urn:office\">\n<head><title>x</title><style>p{}</style></head>\n<body lang=EN-US>\n" +
                          "<div class=WordSection1>\n<p class=MsoNormal><b>From:</b> Alice<o:p></o:p></p>\n<p><b>Sent:</b> Monday<o:p></o:p></p>\n" +
                          "<p>Hello&nbsp;<span style='color:red'>team</span><o:p></o:p></p>\n<p><span style='mso-tab-count:1'>&nbsp;</span>Lunch at noon<o:p></o:p></p>\n" +
                          "<table><tr><td>sig</td></tr></table>\n</div>\n</body>\n</html>";

            // Only the message paragraphs survive: head, bold-labelled header lines and the table
            // are dropped, &nbsp; becomes a space, the tab span yields the four leading spaces of
            // the second line, and paragraphs are joined with CRLF.
            Assert.Equal("Hello team\r\n    Lunch at noon", Functions.ParseHTMLForTeamWallImport(html));
        }

        [Fact]
        public void Generator_GivesDatesSince1995AndBothBooleans()
        {
            // Two hundred draws make it very unlikely that all dates coincide or that one boolean
            // never appears, so these checks are probabilistic but practically stable.
            var dates = Enumerable.Range(0, 200).Select(_ => Generator.GenerateDateTime()).ToList();
            // InRange is inclusive at both ends, so today itself is allowed.
            Assert.All(dates, d => Assert.InRange(d, new DateTime(1995, 1, 1), DateTime.Today));
            Assert.True(dates.Distinct().Count() > 1);
            var booleans = Enumerable.Range(0, 200).Select(_ => Generator.GenerateBoolean()).ToList();
            Assert.Contains(true, booleans);
            Assert.Contains(false, booleans);
        }

        [Fact]
        public void Clone_CopiesDeeplyAndRefusesUnserializableTypes()
        {
            var basket = new Basket { Owner = "Ann", Items = new List<string> { "pear" } };
            // Runs the same checks against the static ObjectCloner.Clone and the Clone extension
            // method.
            foreach (Basket copy in new[] { ObjectCloner.Clone(basket), basket.Clone() })
            {
                // NotSame on the list proves a deep copy; a shallow copy would share the Items
                // reference.
                Assert.NotSame(basket.Items, copy.Items);
                Assert.Equal("Ann", copy.Owner);
                Assert.Equal(basket.Items, copy.Items);
            }
            // A null source yields null instead of throwing.
            Assert.Null(ObjectCloner.Clone<Basket>(null));
            // A type without the serializable attribute is rejected with ArgumentException by both
            // entry points.
            Assert.Throws<ArgumentException>(() => ObjectCloner.Clone(new Unserializable()));
            Assert.Throws<ArgumentException>(() => new Unserializable().Clone());
        }

        [Fact]
        public void PasswordGenerators_MixEveryCharacterGroup()
        {
            // Only a minimum length is checked, plus at least one character from each group: upper
            // case, lower case, digit and one of the four listed symbols.
            string password = RandomPasswordGenerator.GenerateRandomPassword();
            Assert.True(password.Length >= 6);
            Assert.Contains(password, char.IsUpper);
            Assert.Contains(password, char.IsLower);
            Assert.Contains(password, char.IsDigit);
            Assert.Contains(password, c => "!@$_".IndexOf(c) >= 0);

            // The web generator has a fixed layout: six letters, two digits, then two symbols from
            // its own set, ten characters in all.
            string webPassword = WebFunctions.PasswordGenerator();
            Assert.Equal(10, webPassword.Length);
            Assert.All(webPassword.Substring(0, 6), c => Assert.True(char.IsLetter(c)));
            Assert.All(webPassword.Substring(6, 2), c => Assert.True(char.IsDigit(c)));
            Assert.All(webPassword.Substring(8), c => Assert.Contains(c, "$%#@!"));
        }

        [Fact]
        public void ListUtilities_ShuffleAndDistinctBy()
        {
            var numbers = Enumerable.Range(1, 50).ToList();
            // Shuffle works in place; sorting the result must give back 1 to 50, proving nothing
            // was lost or duplicated.
            numbers.Shuffle();
            Assert.Equal(Enumerable.Range(1, 50), numbers.OrderBy(n => n));
            // With 50 items the chance that a shuffle leaves the order unchanged is negligible, so
            // this catches a shuffle that does nothing.
            Assert.NotEqual(Enumerable.Range(1, 50), numbers);

            // DistinctBy keeps the first element per key; the key is the first letter, so "apple"
            // and "banana" win over later words with the same initial.
            Assert.Equal(new[] { "apple", "banana" }, new[] { "apple", "avocado", "banana", "blueberry" }.DistinctBy(s => s[0]));

            // Reads the property on a thread-pool thread; the checks below expect one cached
            // Random per thread, the same on repeated reads here and a different one elsewhere.
            Random other = Task.Run(() => ThreadSafeRandom.ThisThreadsRandom).Result;
            Assert.Same(ThreadSafeRandom.ThisThreadsRandom, ThreadSafeRandom.ThisThreadsRandom);
            Assert.NotSame(ThreadSafeRandom.ThisThreadsRandom, other);
        }

        [Fact]
        public void GetEmailTemplate_ReadsFromTheServiceAndFromAFolder()
        {
            // With fromService true the text, trailing newline included, comes from the template
            // service rather than a folder.
            Assert.Equal("Dear {name}, welcome.\n", Templates.GetEmailTemplate("welcome", fromService: true));

            // The trailing separator lets plain concatenation, as used for reset.txt below, build
            // file paths inside the folder.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            File.WriteAllText(folder + "reset.txt", "Reset your password");
            // The name is given without extension and resolved to a .txt file in the folder; a
            // missing file surfaces as FileNotFoundException.
            Assert.Equal("Reset your password", Templates.GetEmailTemplate("reset", false, folder));
            Assert.Throws<FileNotFoundException>(() => Templates.GetEmailTemplate("missing", false, folder));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void UsernameGenerator_TransliteratesGreekAndLatinNames()
        {
            // The username is the surname followed by the first initial, lower case and
            // transliterated, with accents dropped and each Greek letter mapped on its own, so ου
            // comes out as oy.
            Assert.Equal("papadopoylosg", UsernameGenerator.New("Γιώργος", "Παπαδόπουλος"));
            // Apostrophes are dropped from the surname.
            Assert.Equal("oneilj", UsernameGenerator.New("John", "O'Neil"));
            // With an empty first name only the surname is used, with no initial appended.
            Assert.Equal("thomas", UsernameGenerator.New("", "Θωμάς"));
            // ψ maps to the two letters ps and χ to x; spaces inside a word are removed.
            Assert.Equal("psyxi", TransformToLatin.getLatinWord("ψυχή"));
            Assert.Equal("abc", TransformToLatin.getLatinWord("ab c"));
        }

        [Fact]
        public void LanguageFunctions_ConvertDatesTimesDecimalsAndLists()
        {
            // String2Date trims and reads day/month/year order; an ISO-style string does not match
            // and gives DateTime.MinValue instead of throwing.
            Assert.Equal(new DateTime(2026, 3, 5), languagefunctions.String2Date(" 05/03/2026 "));
            Assert.Equal(DateTime.MinValue, languagefunctions.String2Date("2026-03-05"));
            // String2Time reads hours:minutes and gives TimeSpan.Zero for blank input.
            Assert.Equal(new TimeSpan(13, 45, 0), languagefunctions.String2Time("13:45"));
            Assert.Equal(TimeSpan.Zero, languagefunctions.String2Time(" "));
            // parseDate uses the given format, with two-digit years landing in the 2000s here;
            // unparseable input falls back to the current time, hence the one-minute window.
            Assert.Equal(new DateTime(2026, 3, 5), languagefunctions.parseDate("03-05-26", "MM-dd-yy"));
            Assert.InRange(languagefunctions.parseDate("junk", "MM-dd-yy"), DateTime.Now.AddMinutes(-1), DateTime.Now);
            // The very old date on the next line is treated as unset and renders empty, as does
            // null through the nullable overload.
            Assert.Equal("05/03/2026", languagefunctions.formatDate(new DateTime(2026, 3, 5), "dd/MM/yyyy"));
            Assert.Equal("", languagefunctions.formatDate(new DateTime(1899, 12, 31), "dd/MM/yyyy"));
            Assert.Equal("05-03-26", languagefunctions.formatDate((DateTime?)new DateTime(2026, 3, 5), "dd-MM-yy"));
            Assert.Equal("", languagefunctions.formatDate((DateTime?)null, "dd-MM-yy"));
            // renderTime and parseTime round-trip a zero-padded hours:minutes string.
            Assert.Equal("07:05", languagefunctions.renderTime(new TimeSpan(7, 5, 0)));
            Assert.Equal(new TimeSpan(7, 5, 0), languagefunctions.parseTime("07:05"));
            // Server formats use .NET patterns with MM for month; client formats use lower-case
            // mm, yy for a four-digit year and y for two digits. A format without day and month
            // parts gives the month-day-year fallback in each direction, whatever its year part.
            Assert.Equal("dd-mm-y", languagefunctions.convertDateFormat_SrvToCln("dd-MM-yy"));
            Assert.Equal("mm-dd-y", languagefunctions.convertDateFormat_SrvToCln("yyyy"));
            Assert.Equal("dd/mm/yy", languagefunctions.convertDateFormat_SrvToCln("dd/MM/yyyy"));
            Assert.Equal("dd/MM/yyyy", languagefunctions.convertDateFormat_ClnToSrv("dd/mm/yy"));
            Assert.Equal("MM-dd-yy", languagefunctions.convertDateFormat_ClnToSrv("yy"));
            // parseDecimal takes a comma as decimal separator and returns 0 for text it cannot
            // parse; renderDecimal writes two decimals with the given separator.
            Assert.Equal(1234.5m, languagefunctions.parseDecimal("1234,5"));
            Assert.Equal(0m, languagefunctions.parseDecimal("n/a"));
            Assert.Equal("1234,50", languagefunctions.renderDecimal(1234.5m, ","));
            // The list helpers join without spaces and give an empty string for an empty or null
            // list; splitting an empty or null string gives an empty list.
            Assert.Equal("1,2,3", languagefunctions.List2CommaString(new List<int> { 1, 2, 3 }));
            Assert.Equal("", languagefunctions.List2CommaString(new List<int>()));
            Assert.Equal("4,5", languagefunctions.convertIntListToCommaSepStr(new List<int> { 4, 5 }));
            Assert.Equal("", languagefunctions.convertIntListToCommaSepStr(null));
            Assert.Equal(new List<int> { 4, 5 }, languagefunctions.convertCommaSepStrToIntList("4,5"));
            Assert.Empty(languagefunctions.convertCommaSepStrToIntList(""));
            Assert.Equal("a,b", languagefunctions.convertCodeListToCommaSepStr(new List<string> { "a", "b" }));
            Assert.Equal("", languagefunctions.convertCodeListToCommaSepStr(null));
            Assert.Equal(new List<string> { "a", "b" }, languagefunctions.convertCommaSepStrToCodeList("a,b"));
            Assert.Empty(languagefunctions.convertCommaSepStrToCodeList(null));
        }

        [Fact]
        public void SetText_TakesTheLabelFromTheTranslationView()
        {
            // In-memory translation table with the columns SetText filters on; the second key
            // holds an apostrophe to test quoting inside the row filter.
            var table = new DataTable();
            foreach (string column in new[] { "key", "text", "language", "page_code" })
                table.Columns.Add(column);
            table.Rows.Add("title", "Τίτλος", "el", "home");
            table.Rows.Add("it's", "Apostrophe", "el", "home");
            // The starting filter matches nothing, which shows that SetText replaces whatever
            // filter the view already carries.
            var view = new DataView(table) { RowFilter = "key='none'" };

            string label = "fallback";
            // A found key overwrites the label with the text column.
            languagefunctions.SetText(view, "title", ref label);
            Assert.Equal("Τίτλος", label);
            languagefunctions.SetText(view, "it's", ref label);
            Assert.Equal("Apostrophe", label);

            // An unknown key leaves the label as it was, and the view's filter ends up cleared.
            languagefunctions.SetText(view, "unknown", ref label);
            Assert.Equal("Apostrophe", label);
            Assert.Equal("", view.RowFilter);
        }

        [Fact]
        public void Utf8Checker_TellsUtf8FromOtherEncodings()
        {
            string path = Path.GetTempFileName();
            // An ASCII prefix followed by two-, three- and four-byte sequences, written without a
            // byte order mark so the result rests on the bytes alone.
            File.WriteAllText(path, new string('x', 5000) + "Καλημέρα €𝄞", new UTF8Encoding(false));
            Assert.True(Utf8Checker.Check(path));
            // A single-byte Greek code page, whose bytes above 0x7F do not form valid UTF-8
            // sequences here.
            File.WriteAllBytes(path, Encoding.GetEncoding("iso-8859-7").GetBytes("Καλημέρα"));
            Assert.False(Utf8Checker.Check(path));
            File.Delete(path);

            Assert.True(Utf8Checker.IsUtf8(new MemoryStream(Encoding.UTF8.GetBytes("plain"))));
            int bytes = 0;
            // Rejects an overlong three-byte form, a code point above U+10FFFF, a truncated lead
            // byte and an overlong two-byte NUL; the valid four-byte sequence reports its length
            // through the ref argument.
            Assert.False(Utf8Checker.IsValid(new byte[] { 0xE0, 0x80, 0x80 }, 0, 3, ref bytes));
            Assert.False(Utf8Checker.IsValid(new byte[] { 0xF4, 0x90, 0x80, 0x80 }, 0, 4, ref bytes));
            Assert.False(Utf8Checker.IsValid(new byte[] { 0xC3 }, 0, 1, ref bytes));
            Assert.False(Utf8Checker.IsValid(new byte[] { 0xC0, 0x80 }, 0, 2, ref bytes));
            Assert.True(Utf8Checker.IsValid(new byte[] { 0xF0, 0x9D, 0x84, 0x9E }, 0, 4, ref bytes));
            Assert.Equal(4, bytes);
            // A count running past the end of the buffer is an argument error, not a false result.
            Assert.Throws<ArgumentException>(() => Utf8Checker.IsValid(new byte[1], 0, 2, ref bytes));
        }

        [Fact]
        public void GenerateUrlFriendlyGuid_IsAGuidWithoutSlashesOrPluses()
        {
            // 16 GUID bytes in base64 make 24 characters with padding; / and + are swapped for _
            // and -, and undoing the swap must decode back to 16 bytes.
            string id = WebFunctions.GenerateUrlFriendlyGuid();
            Assert.Equal(24, id.Length);
            Assert.DoesNotContain('/', id);
            Assert.DoesNotContain('+', id);
            Assert.Equal(16, Convert.FromBase64String(id.Replace("_", "/").Replace("-", "+")).Length);
            Assert.NotEqual(id, WebFunctions.GenerateUrlFriendlyGuid());
        }

        [Theory]
        [InlineData(1, 8)]
        [InlineData(7, 7)]
        public void TimeConvert_MovesBetweenAthensAndTheServerZone(int month, int utcHour)
        {
            // The UTC hour is chosen so the user's wall-clock time is 10:00 in both months, 08:00
            // UTC in January and 07:00 UTC in July, a two-hour offset in winter and three in
            // summer; the expected server time is that instant in the machine's local zone.
            DateTime server = TimeZoneInfo.ConvertTimeFromUtc(new DateTime(2026, month, 15, utcHour, 0, 0, DateTimeKind.Utc), TimeZoneInfo.Local);

            Assert.Equal(server, WebFunctions.TimeConvert_UserToServer("ignored", new DateTime(2026, month, 15), new TimeSpan(10, 0, 0)));

            DateTime date = server.Date;
            TimeSpan time = server.TimeOfDay;
            // ServerToUser must undo UserToServer, returning the user's date and 10:00 through the
            // ref parameters.
            WebFunctions.TimeConvert_ServerToUser("ignored", ref date, ref time);
            Assert.Equal(new DateTime(2026, month, 15), date);
            Assert.Equal(new TimeSpan(10, 0, 0), time);
        }
    }
}
