/*
 * SlapdFixture builds a throwaway LDAP directory in a fresh temp folder from the files under
 * Data/ldap. It starts slapd on a free loopback port and returns once the port accepts
 * connections. xUnit builds one fixture for AdministrationTests and disposes it after they run,
 * which stops slapd and deletes the folder. The tests log in as alice with a password that
 * EncFunctions.encrypt has encrypted under a user name. They also check that decrypt returns the
 * text only for the same name, whatever its case.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace SELMELIN.Utilities.Tests
{
    // OpenLDAP's slapd on 127.0.0.1, standing in for Active Directory
    public sealed class SlapdFixture : IDisposable
    {
        private readonly Process _slapd;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "slapd-" + Guid.NewGuid().ToString("N"));
        public int Port { get; }

        public SlapdFixture()
        {
            Directory.CreateDirectory(_folder);
            string conf = Path.Combine(_folder, "slapd.conf");
            // The template's {dir} marks are replaced with the temp folder, so this run's database
            // and files stay inside it.
            File.WriteAllText(conf, File.ReadAllText(Path.Combine("Data", "ldap", "slapd.conf")).Replace("{dir}", _folder));
            // slapadd loads the LDIF entries into the database; waiting for it to exit makes sure
            // the load is done before slapd opens the same database.
            Run("/usr/sbin/slapadd", $"-f {conf} -l {Path.GetFullPath(Path.Combine("Data", "ldap", "directory.ldif"))}").WaitForExit();

            // Port 0 lets the system pick a free port, which is read back and released so slapd
            // can listen on it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _slapd = Run("/usr/sbin/slapd", $"-d 0 -f {conf} -h ldap://127.0.0.1:{Port}/");
            // Polls up to 100 times, 100 ms apart (about 10 seconds), and returns on the first
            // connection that succeeds.
            for (int i = 0; i < 100; i++)
            {
                try { using (new TcpClient("127.0.0.1", Port)) return; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            throw new InvalidOperationException("slapd did not start");
        }

        private static Process Run(string program, string arguments)
        {
            return Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
        }

        public void Dispose()
        {
            // Waiting for the killed process to exit comes before deleting the folder, which holds
            // the files slapd had open.
            _slapd.Kill();
            _slapd.WaitForExit();
            Directory.Delete(_folder, true);
        }
    }

    public class AdministrationTests : IClassFixture<SlapdFixture>
    {
        private const string Alice = "cn=alice,ou=people,dc=example,dc=com";
        private readonly string _domain;

        public AdministrationTests(SlapdFixture slapd)
        {
            // Host and port, then the base DN after a slash, in the form LoginToAD is given here.
            _domain = $"127.0.0.1:{slapd.Port}/dc=example,dc=com";
        }

        [Fact]
        public void LoginToAD_AcceptsTheRightPasswordOnly()
        {
            // The password is handed over encrypted with alice's DN as the key; only the password
            // stored for alice in directory.ldif may succeed.
            Assert.True(ADAuthentication.LoginToAD(_domain, Alice, EncFunctions.encrypt("Wonder1and", Alice)));
            Assert.False(ADAuthentication.LoginToAD(_domain, Alice, EncFunctions.encrypt("Looking-glass", Alice)));
        }

        [Fact]
        public void LoginToAD_AnswersFalseForAPasswordEncryptedForAnotherUser()
        {
            // Encrypted under another name, the right password must still give false rather than
            // an exception.
            Assert.False(ADAuthentication.LoginToAD(_domain, Alice, EncFunctions.encrypt("Wonder1and", "cn=bob")));
        }

        [Fact]
        public void EncryptDecrypt_RoundTripsPerUserIgnoringCase()
        {
            string encrypted = EncFunctions.encrypt("S3cret!", "Alice");
            Assert.NotEqual("S3cret!", encrypted);
            Assert.Equal("S3cret!", EncFunctions.decrypt(encrypted, "ALICE"));
            // Decrypt throwing and decrypt returning a different text both satisfy ThrowsAny,
            // because the inner Assert.Equal throws on a mismatch.
            Assert.ThrowsAny<Exception>(() => Assert.Equal("S3cret!", EncFunctions.decrypt(encrypted, "bob")));
        }
    }
}
