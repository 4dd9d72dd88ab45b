using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using weldaVo.Utilities;

namespace PasswordProtection
{
    /// <summary>
    /// Provides utility methods for encrypting a password safely.
    /// </summary>
    public static class CryptoPassword
    {
        /// <summary>
        /// The 50 characters here (20 upper-case and 20 lower-case consonants plus 10 digits) all
        /// appear in AlphaNumericPasswordCharacters, so a password from CreateRandomPassword passes
        /// the two-bound IsValid whenever its length is in range.
        /// </summary>
        private const string AlphaNumericForRandomPasswordCharacters = "BCDFGHJKLMNPQRSTVWXZbcdfghjklmnpqrstvwxz0123456789";

        /// <summary>
        /// Built lazily by the getter below with no lock; if two threads race, each may build a set
        /// and the later assignment wins, but both sets hold the same characters.
        /// </summary>
        private static HashSet<Char> _alphaNumericForRandomPasswordCharacterSet = null;
        /// <summary>
        /// getter for the character set for method CreateRandomPassword.
        /// </summary>
        private static HashSet<Char> AlphaNumericForRandomPasswordCharacterSet
        {
            get
            {
                if (_alphaNumericForRandomPasswordCharacterSet == null)
                {
                    _alphaNumericForRandomPasswordCharacterSet = CreateHashSet(AlphaNumericForRandomPasswordCharacters);
                }
                return _alphaNumericForRandomPasswordCharacterSet;
            }
        }

        /// <summary>
        /// The 62 characters accepted by the three-argument IsValid.
        /// </summary>
        private const string AlphaNumericPasswordCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        private static HashSet<Char> _alphaNumericPasswordCharacterSet = null;
        /// <summary>
        /// getter for the default character set.
        /// </summary>
        private static HashSet<Char> AlphaNumericPasswordCharacterSet
        {
            get
            {
                if (_alphaNumericPasswordCharacterSet == null)
                {
                    _alphaNumericPasswordCharacterSet = CreateHashSet(AlphaNumericPasswordCharacters);
                }
                return _alphaNumericPasswordCharacterSet;
            }
        }

        /// <summary>
        /// Duplicate characters collapse into one entry. A null or empty source gives an empty set,
        /// which the HashSet overload of IsValid treats as "nothing is valid".
        /// </summary>
        private static HashSet<Char> CreateHashSet(string source)
        {
            HashSet<Char> returnMe = new HashSet<Char>();
            if (!string.IsNullOrEmpty(source))
            {
                foreach (Char itemChar in source)
                {
                    returnMe.Add(itemChar);
                }
            }
            return returnMe;
        }

        /// <summary>
        /// Return true if testMe contains only MinimumLength .. MaximumLength 
        /// alpha-numeric characters, or false otherwise.
        /// </summary>
        /// <param name="testMe">User input that is supposed to contain only alpha-numeric characters.</param>
        /// <param name="minimumLength">The minimum valid length of testMe.</param>
        /// <param name="maximumLength">The maximum valid length of testMe.</param>
        /// <returns>True if testMe is an alphanumeric string; false if testMe is empty, or contains 
        /// whitespace, or symbols.</returns>
        public static bool IsValid(string testMe, int minimumLength, int maximumLength)
        {
            // Uses the cached set, so no set is built per call.
            return IsValid(testMe, minimumLength, maximumLength, AlphaNumericPasswordCharacterSet);
        }

        /// <summary>
        /// Return true if testMe contains only MinimumLength .. MaximumLength 
        /// characters from characterSet, or false otherwise.
        /// </summary>
        /// <param name="testMe">User input that is supposed to contain only characters in the characterSet string.</param>
        /// <param name="minimumLength">The minimum valid length of testMe.</param>
        /// <param name="maximumLength">The maximum valid length of testMe.</param>
        /// <param name="characterSet">Alphanumeric characters that are valid for testMe.</param>
        /// <returns>True if testMe contains only characters in the characterSet string; 
        /// otherwise false if testme is empty, or contains characters not in the characterSet string.</returns>
        public static bool IsValid(string testMe, int minimumLength, int maximumLength, string characterSet)
        {
            // Both bounds are inclusive; with 6 and 32, lengths 6 through 32 pass. Checking length
            // first means out-of-range input returns before a set is built.
            if (testMe == null || testMe.Length < minimumLength || testMe.Length > maximumLength)
            {
                return false;
            }

            return IsValid(testMe, minimumLength, maximumLength, CreateHashSet(characterSet));
        }

        /// <summary>
        /// Return true if testMe contains only MinimumLength .. MaximumLength 
        /// characters from characterSet, or false otherwise.
        /// </summary>
        /// <param name="testMe">User input that is supposed to contain only characters in the characterSet string.</param>
        /// <param name="minimumLength">The minimum valid length of testMe.</param>
        /// <param name="maximumLength">The maximum valid length of testMe.</param>
        /// <param name="characterSet">Alphanumeric characters that are valid for testMe.</param>
        /// <returns>True if testMe contains only characters in the characterSet string; 
        /// otherwise false if testme is empty, or contains characters not in the characterSet string.</returns>
        public static bool IsValid(string testMe, int minimumLength, int maximumLength, HashSet<Char> characterSet)
        {
            // An empty or null set rejects everything. With a non-empty set and minimumLength 0,
            // the empty string passes because the loop below never runs.
            if (testMe == null || testMe.Length < minimumLength || testMe.Length > maximumLength || characterSet == null || characterSet.Count <= 0)
            {
                return false;
            }

            // Each UTF-16 code unit is looked up on its own, so a character outside the basic
            // plane arrives as two surrogates and fails unless both are in the set.
            foreach (Char itemChar in testMe)
            {
                if (!characterSet.Contains(itemChar))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Creates (and returns) a random string of length and only uses the characters in AlphaNumericForRandomPasswordCharacters.
        /// </summary>
        /// <param name="length">The number of characters to be returned.</param>
        /// <returns>A random string of the specified length, or a zero-length string if length is not positive; never null.</returns>
        public static string CreateRandomPassword(int length)
        {
            // With this 50-character set, a length of 12 draws each position from index 0..49.
            return CreateRandomString(length, CryptoPassword.AlphaNumericForRandomPasswordCharacters);
        }

        /// <summary>
        /// Creates (and returns) a random string of length and only uses the characters in characterSet.
        /// </summary>
        /// <param name="length">The number of characters to be returned.</param>
        /// <param name="characterSet">The characters that can be chosen for each character position in the return string.</param>
        /// <returns>A random string of the specified length, or a zero-length string if length is not positive 
        /// or characterSet is empty; never null.</returns>
        public static string CreateRandomString(int length, string characterSet)
        {
            string returnMe = string.Empty;
            // A null, empty or whitespace-only set gives an empty result. A set that mixes spaces
            // with other characters is used as given, spaces included.
            if (length > 0 && !string.IsNullOrWhiteSpace(characterSet))
            {
                using (RNGCryptoServiceProvider rngCsp = new RNGCryptoServiceProvider())
                {
                    /// each generated char will use four bytes (integer size), so create an array of length * 4 byte values
                    byte[] randomNumber = new byte[length * 4];
                    rngCsp.GetBytes(randomNumber);

                    StringBuilder sbRandom = new StringBuilder();
                    // This counts duplicates, so a character listed twice in characterSet is
                    // chosen twice as often.
                    int maximumValue = characterSet.Length;
                    for (int index = 0; index < length; index++)
                    {
                        // Each position uses its own 4-byte slice. For example, if a slice reads
                        // as 1234 and the set has 50 characters, then 1234 % 50 = 34, and the
                        // character at index 34 is used.
                        int position = Math.Abs(BitConverter.ToInt32(randomNumber, index * 4)) % maximumValue;
                        char indexedChar = characterSet[position];
                        sbRandom.Append(indexedChar);
                    }

                    returnMe = sbRandom.ToString();
                }
            }
            return returnMe;
        }

        /// <summary>
        /// Encrypt the data parameter and store encrypted data in pathAndFileName ONLY for the current user 
        /// (meaning that other users operating on this machine at the same time will not be able to decrypt these bytes).
        /// No exception is thrown if there is a runtime error; failure occurs silently .. 
        /// if the file specified by pathAndFileName exists, it will be overwritten.
        /// </summary>
        /// <param name="pathAndFileName">The file path and file name where encrypted data will be written.</param>
        /// <param name="data">The data that will be encrypted and protected.</param>
        /// <param name="optionalEntropy">Optional additional entropy that will be used to protect the data.</param>
        public static void CreateUserEncryptedFile(string pathAndFileName, string data, byte[] optionalEntropy)
        {
            // A null or empty string becomes a zero-length array rather than null, so the byte
            // overload still encrypts and writes it.
            byte[] bytes = ConvertData(data);
            CryptoPassword.CreateUserEncryptedFile(pathAndFileName, bytes, optionalEntropy);
        }

        /// <summary>
        /// Encrypt the data parameter and store encrypted data in pathAndFileName ONLY for the current user 
        /// (meaning that other users operating on this machine at the same time will not be able to decrypt these bytes).
        /// No exception is thrown if there is a runtime error; failure occurs silently .. 
        /// if the file specified by pathAndFileName exists, it will be overwritten.
        /// </summary>
        /// <param name="pathAndFileName">The file path and file name where encrypted data will be written.</param>
        /// <param name="data">The data that will be encrypted and protected.</param>
        /// <param name="optionalEntropy">Optional additional entropy that will be used to protect the data.</param>
        public static void CreateUserEncryptedFile(string pathAndFileName, byte[] data, byte[] optionalEntropy)
        {
            // A null or empty path writes nothing. If encryption fails, UserEncrypt returns a
            // zero-length array, and that empty array is still written, replacing any existing
            // file.
            if (!string.IsNullOrEmpty(pathAndFileName))
            {
                byte[] encryptedData = CryptoPassword.UserEncrypt(data, optionalEntropy);
                try
                {
                    // Write errors are swallowed, so callers cannot tell whether the file exists
                    // afterwards.
                    File.WriteAllBytes(pathAndFileName, encryptedData);
                }
                catch (Exception) { /* do nothing */ }
            }
        }

        /// <summary>
        /// Decrypts the data stored in pathAndFileName, so long as they were encrypted by the same user on this machine.  
        /// If optionalEntropy is provided, it must match the value supplied when pathAndFileName was created to successfully decrypt the data.
        /// No exception is thrown if there is a runtime error; failure occurs silently, 
        /// and a zero-length string will be returned (but never null).
        /// </summary>
        /// <param name="pathAndFileName">The file path and file name where the encrypted data exists.</param>
        /// <param name="optionalEntropy">Optional additional entropy that was used to protect the data.</param>
        /// <returns>A string representation of the data decrypted from pathAndFileName that was encrypted by this same (current) user.  
        /// If pathAndFileName was encrypted by a different user, then a zero-length string will be returned, 
        /// as this current user does not have permission to decrypt the encrypted (protected) data.  
        /// The returned string is never null, but could be a zero-length string.</returns>
        public static string ReadUserEncryptedFileAsString(string pathAndFileName, byte[] optionalEntropy)
        {
            // A decryption failure and a file that protected an empty string both come back as an
            // empty string.
            return CryptoPassword.ConvertData(CryptoPassword.ReadUserEncryptedFile(pathAndFileName, optionalEntropy));
        }

        /// <summary>
        /// Decrypts the data stored in pathAndFileName, so long as they were encrypted by the same user on this machine.  
        /// If optionalEntropy is provided, it must match the value supplied when pathAndFileName was created to successfully decrypt the data.
        /// No exception is thrown if there is a runtime error; failure occurs silently, 
        /// and a zero-length array will be returned (but never null).
        /// </summary>
        /// <param name="pathAndFileName">The file path and file name where the encrypted data exists.</param>
        /// <param name="optionalEntropy">Optional additional entropy that was used to protect the data.</param>
        /// <returns>An array of byte values decrypted from pathAndFileName.  
        /// If pathAndFileName was encrypted by a different user, then an empty array will be returned, 
        /// as this current user does not have permission to decrypt the encrypted (protected) data.  
        /// The returned value is never null, but could be a zero-length array.</returns>
        public static byte[] ReadUserEncryptedFile(string pathAndFileName, byte[] optionalEntropy)
        {
            byte[] returnMe = null;
            // A missing file returns an empty array without any read attempt.
            if (!string.IsNullOrEmpty(pathAndFileName) && File.Exists(pathAndFileName))
            {
                try
                {
                    byte[] encryptedData = File.ReadAllBytes(pathAndFileName);
                    returnMe = CryptoPassword.UserDecrypt(encryptedData, optionalEntropy);
                }
                catch (Exception) { /* do nothing */ }
            }
            return returnMe ?? new byte[] { };
        }

        private static byte[] ConvertData(string data)
        {
            byte[] returnMe = null;
            if (!string.IsNullOrEmpty(data))
            {
                try
                {
                    // UTF-8 here pairs with ConvertData(byte[]), so text round-trips unchanged
                    // through encrypt and decrypt.
                    returnMe = Encoding.UTF8.GetBytes(data);
                }
                catch (Exception) { /* do nothing */ }
            }
            return returnMe ?? new byte[] { };
        }

        private static string ConvertData(byte[] data)
        {
            string returnMe = null;
            if (data != null && data.Length > 0)
            {
                try
                {
                    // Encoding.UTF8 substitutes U+FFFD for invalid sequences instead of throwing,
                    // so bytes that are not UTF-8 still produce a string.
                    returnMe = Encoding.UTF8.GetString(data);
                }
                catch (Exception) { /* do nothing */ }
            }
            return returnMe ?? string.Empty;
        }

        /// <summary>
        /// Decrypts the encryptedData, useful only if encryptedData was encrypted by the same user on this machine.  
        /// If optionalEntropy is provided, it must match the value supplied when encryptedData was created to successfully decrypt the data.
        /// No exception is thrown if there is a runtime error; failure occurs silently, 
        /// and an empty string (but never null) will be returned.
        /// </summary>
        /// <param name="encryptedData">The data to be decrypted.</param>
        /// <param name="optionalEntropy">Optional additional entropy that was used to protect the data.</param>
        /// <returns>A decrypted string representing the encryptedData that was encrypted by this same (current) user.  
        /// If encryptedData was encrypted by a different user, then an empty value will be returned, 
        /// as this current user does not have permission to decrypt the encrypted (protected) data.  
        /// The returned value is never null, but could be a zero-length string.</returns>
        public static string UserDecryptAsString(byte[] encryptedData, byte[] optionalEntropy)
        {
            return CryptoPassword.ConvertData(CryptoPassword.UserDecrypt(encryptedData, optionalEntropy));
        }

        /// <summary>
        /// Decrypts the encryptedData, useful only if encryptedData was encrypted by the same user on this machine.  
        /// If optionalEntropy is provided, it must match the value supplied when encryptedData was created to successfully decrypt the data.
        /// No exception is thrown if there is a runtime error; failure occurs silently, 
        /// and an empty array (but never null) will be returned.
        /// </summary>
        /// <param name="encryptedData">The data to be decrypted.</param>
        /// <param name="optionalEntropy">Optional additional entropy that was used to protect the data.</param>
        /// <returns>An array of byte values from the encryptedData that was encrypted by this same (current) user.  
        /// If encryptedData was encrypted by a different user, then an empty value will be returned, 
        /// as this current user does not have permission to decrypt the encrypted (protected) data.  
        /// The returned value is never null, but could be a zero-length array.</returns>
        public static byte[] UserDecrypt(byte[] encryptedData, byte[] optionalEntropy)
        {
            byte[] returnMe = null;
            // Null or empty input returns an empty array without calling Unprotect.
            if (encryptedData != null && encryptedData.Length > 0)
            {
                try
                {
                    // With CurrentUser scope, Unprotect throws CryptographicException for another
                    // user's data or mismatched entropy; the exception is caught here and becomes
                    // an empty array.
                    returnMe = ProtectedData.Unprotect(encryptedData, optionalEntropy, DataProtectionScope.CurrentUser);
                }
                catch (Exception) { /* do nothing */ }
            }
            return returnMe ?? new byte[] { };
        }

        /// <summary>
        /// Encrypt the data parameter and return the protected (encrypted) data ONLY for the current user 
        /// (meaning that other users operating on this machine at the same time will not be able to decrypt these bytes).
        /// No exception is thrown if there is a runtime error; failure occurs silently.
        /// </summary>
        /// <param name="data">The data that will be encrypted and protected.</param>
        /// <param name="optionalEntropy">Optional additional entropy that will be used to protect the data.</param>
        /// <returns>A protected set of bytes from the data that were encrypted by the (current) user on this machine; the returned value 
        /// is never null, but could be a zero-length array.</returns>
        public static byte[] UserEncrypt(string data, byte[] optionalEntropy)
        {
            return CryptoPassword.UserEncrypt(CryptoPassword.ConvertData(data), optionalEntropy);
        }

        /// <summary>
        /// Encrypt the data parameter and return the protected (encrypted) data ONLY for the current user 
        /// (meaning that other users operating on this machine at the same time will not be able to decrypt these bytes).
        /// No exception is thrown if there is a runtime error; failure occurs silently.
        /// </summary>
        /// <param name="data">The data that will be encrypted and protected.</param>
        /// <param name="optionalEntropy">Optional additional entropy that will be used to protect the data.</param>
        /// <returns>A protected set of bytes from the data that were encrypted by the (current) user on this machine; the returned value 
        /// is never null, but could be a zero-length array.</returns>
        public static byte[] UserEncrypt(byte[] data, byte[] optionalEntropy)
        {
            byte[] returnMe = null;
            // Only null is skipped; a zero-length array is still passed to Protect.
            if (data != null)
            {
                try
                {
                    returnMe = ProtectedData.Protect(data, optionalEntropy, DataProtectionScope.CurrentUser);
                }
                catch (Exception) { /* do nothing */ }
            }
            return returnMe ?? new byte[] { };
        }

        /// <summary>
        /// This must stay 16 bytes, one 128-bit Rijndael block, because CreateEncryptor and
        /// CreateDecryptor require an IV of block size. Changing it makes existing key files
        /// undecryptable.
        /// </summary>
        private const string initVector = "imencryptdecrypt";
        /// <summary>
        /// In bits; keysize / 8 = 32 key bytes.
        /// </summary>
        private const int keysize = 256;

        /// <summary>
        ///     Encrypts a string
        /// </summary>
        /// <param name="plainText">Text to be encrypted</param>
        /// <returns>The encrypted string</returns>
        public static string EncryptString(string plainText)
        {
            byte[] initVectorBytes = Encoding.UTF8.GetBytes(initVector);
            // A null plainText throws here, and nothing in this method catches it.
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);

            // The key depends only on the lower-cased user name with a null salt. Any change to
            // this derivation stops DecryptString from reading files already written.
            var keyBytes = (new PasswordDeriveBytes(VelveMexEnvironment.UserName().ToLower(), null)).GetBytes(keysize / 8);

            var symmetricKey = new RijndaelManaged();
            // CBC with the default PKCS7 padding rounds output up to the next 16 bytes, adding a
            // full block when already aligned: 10 bytes become 16 (24 Base64 chars), and 16 bytes
            // become 32.
            symmetricKey.Mode = CipherMode.CBC;

            var encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes);
            var memoryStream = new MemoryStream();
            var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);
            cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
            // FlushFinalBlock must run before ToArray; otherwise the padded last block is missing
            // from the ciphertext.
            cryptoStream.FlushFinalBlock();
            byte[] cipherTextBytes = memoryStream.ToArray();
            memoryStream.Close();
            cryptoStream.Close();
            return Convert.ToBase64String(cipherTextBytes);
        }

        /// <summary>
        ///     Decrypts a string
        /// </summary>
        /// <param name="cipherText">Text to be decrypted</param>
        /// <param name="useLowerCaseUserName">Whether the key is derived from the lower-case user name</param>
        /// <returns>The decrypted string</returns>
        public static string DecryptString(string cipherText, bool useLowerCaseUserName)
        {
            // ASCII here and UTF-8 in EncryptString yield identical bytes for this all-ASCII IV.
            var initVectorBytes = Encoding.ASCII.GetBytes(initVector);
            // Invalid Base64 throws FormatException, and a wrong key typically throws
            // CryptographicException during unpadding. Both propagate to the caller.
            var cipherTextBytes = Convert.FromBase64String(cipherText);
            // EncryptString always lower-cases the name, so only true matches what it writes.
            // False serves files keyed from the name exactly as returned.
            var keyBytes = (new PasswordDeriveBytes(useLowerCaseUserName ? VelveMexEnvironment.UserName().ToLower() : VelveMexEnvironment.UserName(), null)).GetBytes(keysize / 8);
            var symmetricKey = new RijndaelManaged();
            symmetricKey.Mode = CipherMode.CBC;
            var decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes);
            var memoryStream = new MemoryStream(cipherTextBytes);
            var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);
            // Plaintext is never longer than ciphertext, so this size is enough;
            // decryptedByteCount excludes the padding.
            var plainTextBytes = new byte[cipherTextBytes.Length];
            var decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
            memoryStream.Close();
            cryptoStream.Close();
            return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
        }

        public static string DecryptString(string cipherText)
        {
            // Lower-cased by default to match EncryptString.
            return DecryptString(cipherText, true);
        }
    }
}
