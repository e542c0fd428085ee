/*
 * Turns text into a salted SHA-256 digest encoded as Base64, a one-way value that can be compared
 * but not turned back into the text. Blank or whitespace-only input gives an empty string. Any
 * other input gives 44 characters, always the same for the same text.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Brarenix.Musketeer.Server
{
    public class SimpleEncryptor: ISimpleEncryptor
    {
        #region Consts

        private const string SaltPrefix = "R033";
        private const string SaltPostfix = "1@R3";

        #endregion

        #region Public Methods

        public string Encrypt(string text)
        {
            if ( string.IsNullOrWhiteSpace(text) )
                return string.Empty;

            var textWithSalt = SaltPrefix + "|$|" + text + "|$|" + SaltPostfix;
            using ( var sha = SHA256.Create() )
            {
                var encritPasswordArray = sha.ComputeHash(Encoding.UTF8.GetBytes(textWithSalt));
                return Convert.ToBase64String(encritPasswordArray);
            }
        }

        #endregion
    }
}
