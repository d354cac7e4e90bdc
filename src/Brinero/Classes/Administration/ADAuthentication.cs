using System;
using System.DirectoryServices;

namespace SELMELIN.Utilities {
    /// <summary>
    /// Checks a user against the directory by binding with the decrypted password and running a
    /// search. Any exception, including one from decryption, is reported as false.
    /// </summary>
    public static class ADAuthentication {

        /// <summary>
        /// Authenticates user against Active Directory to verify if they exists
        /// </summary>
        /// <param name="domain">AD Directory Path</param>
        /// <param name="username">User Logon Name</param>
        /// <param name="encrypted_password">Encrypted User Password</param>
        /// <returns>Authentication Result - Success or Failure</returns>
        public static bool LoginToAD(string domain, string username, string encrypted_password) {
            try {

                bool authentic = false;
                string decrypted_password = EncFunctions.decrypt(encrypted_password, username);

                DirectoryEntry entry = new DirectoryEntry("LDAP://" + domain, username, decrypted_password);
                DirectorySearcher search = new DirectorySearcher(entry);
                // The bind happens only when the search runs. A search that finds nothing or
                // throws counts as a failed login.
                search.SearchScope = SearchScope.OneLevel;

                try {
                    authentic = (search.FindOne() != null);
                }
                catch {
                    authentic = false;
                }
                entry.Dispose();
                return authentic;
            }
            catch (System.Exception) {
                return false;
            }
        }
    }
}
