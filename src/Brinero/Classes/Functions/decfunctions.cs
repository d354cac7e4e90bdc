/*
 * Passes through to EncEngine's Encrypt and Decrypt with the username lower-cased, so a value
 * encrypted under one casing of a username decrypts under any other casing.
 */
using System;
using PwdEncEngine;

namespace SELMELIN.Utilities
{
    public class EncFunctions
    {
        
        //function encrypt
        public static string encrypt(string password, string username)
        {
            return EncEngine.Encrypt(password, username.ToLower());
        }

        //function decrypt
        public static string decrypt(string password, string username)
        {
            return EncEngine.Decrypt(password, username.ToLower());

        }


    }
}
