/*
 * Stores login data for the shared security layer in Android shared preferences and exposes it as
 * read-only properties. Each getter reopens the preferences and reads its key again, so it returns
 * whatever the last committed save or clear left behind. SaveCredentials and SaveToken write
 * separate groups of keys, and Clear removes every key that either of them writes. The password is
 * encrypted with a key derived from the user name, so Password decrypts only while the stored
 * Username matches the one used at save time. The right checks search the comma-separated rights
 * string that SaveToken writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Android.Content;
using Java.Security;
using LanveTro.App.Security;

[assembly: Xamarin.Forms.Dependency(typeof(LanveTro.App.Droid.CredentialStore))]
namespace LanveTro.App.Droid
{
    /// <summary>
    /// Everything is stored in the private "LanveTro" shared preferences. Only the password is
    /// encrypted; token, rights and expiry are stored as plain strings.
    /// </summary>
    public class CredentialStore : ICredentialStore
    {
        /// <summary>
        /// GetAlgorithm uses this fixed salt for key derivation, so the same user name always
        /// yields the same key and IV, which Decrypt needs in order to reverse Encrypt.
        /// </summary>
        private static readonly byte[] Salt = Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");

        public CredentialStore()
        {
            var keyStore = KeyStore.GetInstance(KeyStore.DefaultType);
            keyStore.Load(null);
        }

        public short? IndexNumber
        {
            get
            {
                var prefs = Android.App.Application.Context.GetSharedPreferences("LanveTro", FileCreationMode.Private);
                // -1 marks a missing key, so a stored index of -1 also reads back as null.
                var indexNumber = prefs.GetInt("IndexNumber", -1);
                return indexNumber != -1 ? (short?)indexNumber : null;
            }
        }

        public string Password
        {
            get
            {
                var prefs = Android.App.Application.Context.GetSharedPreferences("LanveTro", FileCreationMode.Private);
                var passwordEncrypted = prefs.GetString("Password", null);

                // The current Username is the key password. A missing Username, a different one,
                // or corrupt data all make Decrypt return null.
                return passwordEncrypted != null ? CredentialStore.Decrypt(passwordEncrypted, this.Username) : null;
            }
        }

        public string Token
        {
            get
            {
                var prefs = Android.App.Application.Context.GetSharedPreferences("LanveTro", FileCreationMode.Private);
                return prefs.GetString("Token", null);
            }
        }

        public DateTime? TokenExpireDate
        {
            get
            {
                var prefs = Android.App.Application.Context.GetSharedPreferences("LanveTro", FileCreationMode.Private);
                var dateString = prefs.GetString("TokenExpireDate", null);
                if (dateString != null)
                {
                    try
                    {
                        // The value is parsed with the same default DateTime format that SaveToken
                        // writes; text that cannot be parsed is swallowed and reported as no
                        // expiry date.
                        return Convert.ToDateTime(dateString);
                    }
                    catch
                    {
                    }
                }
                return null;
            }
        }

        public string Username
        {
            get
            {
                var prefs = Android.App.Application.Context.GetSharedPreferences("LanveTro", FileCreationMode.Private);
                return prefs.GetString("Username", null);
            }
        }

        public IEnumerable<string> Rights
        {
            get
            {
                var prefs = Android.App.Application.Context.GetSharedPreferences("LanveTro", FileCreationMode.Private);
                var rightsString = prefs.GetString("Rights", null);
                // The split does not trim, so "A, B" yields "A" and " B". The result is null when
                // no rights were saved.
                return rightsString?.Split(',').AsEnumerable();
            }
        }

        public bool HasTerms
        {
            get
            {
                return this.CheckRight("Condities");
            }
        }

        public bool CanRequestOrder
        {
            get
            {
                return this.CheckRight("Klaarzetten");
            }
        }

        public bool CanOrder
        {
            get
            {
                return this.CheckRight("Bestellen");
            }
        }

        /// <summary>
        /// Credentials count as stored once a user name and a password that decrypts under it are saved.
        /// </summary>
        public bool HasCredentials()
        {
            return this.Username != null && this.Password != null;
        }

        public void SaveToken(string token, DateTime expireDate, string right)
        {
            var prefs = Android.App.Application.Context.GetSharedPreferences("LanveTro", FileCreationMode.Private);
            var prefEditor = prefs.Edit();
            prefEditor.PutString("Token", token);
            prefEditor.PutString("Rights", right);
            // The expiry is stored as text and parsed back by TokenExpireDate.
            prefEditor.PutString("TokenExpireDate", expireDate.ToString());
            // Commit writes synchronously, so getters called right after it see the new values.
            prefEditor.Commit();
        }

        public void SaveCredentials(string userName, short indexNumber, string password)
        {
            var prefs = Android.App.Application.Context.GetSharedPreferences("LanveTro", FileCreationMode.Private);
            var prefEditor = prefs.Edit();
            prefEditor.PutString("Username", userName);
            // The user name is the key password, which ties the ciphertext to the Username value
            // written alongside it.
            prefEditor.PutString("Password", CredentialStore.Encrypt(password, userName));
            prefEditor.PutInt("IndexNumber", indexNumber);
            prefEditor.Commit();
        }

        public void Clear()
        {
            var prefs = Android.App.Application.Context.GetSharedPreferences("LanveTro", FileCreationMode.Private);
            var prefEditor = prefs.Edit();
            prefEditor.Remove("Username");
            prefEditor.Remove("Password");
            prefEditor.Remove("IndexNumber");
            prefEditor.Remove("Rights");
            prefEditor.Remove("Token");
            prefEditor.Remove("TokenExpireDate");
            prefEditor.Commit();
        }

        internal static string Encrypt(string textToEncrypt, string encryptionPassword)
        {
            // A null encryptionPassword makes the key derivation throw here, before the empty-text
            // check, and Encrypt does not catch it. A null or empty text returns "" without
            // encrypting, and Decrypt maps "" back to "".
            var rijndaelManaged = CredentialStore.GetAlgorithm(encryptionPassword);

            if (string.IsNullOrEmpty(textToEncrypt))
            {
                return "";
            }

            byte[] encryptedText;
            using (ICryptoTransform encryptor = rijndaelManaged.CreateEncryptor(rijndaelManaged.Key, rijndaelManaged.IV))
            {
                var textToEncryptBytes = Encoding.UTF8.GetBytes(textToEncrypt);
                encryptedText = CredentialStore.InMemoryCrypt(textToEncryptBytes, encryptor);
            }

            // Only the cipher bytes are encoded to Base64; no IV is stored because Decrypt derives
            // it again from the same password.
            return Convert.ToBase64String(encryptedText);
        }

        internal static string Decrypt(string encryptedText, string encryptionPassword)
        {
            try
            {
                // Bad Base64, a padding error from a wrong key, a null password and every other
                // failure in this block are turned into null by the catch.
                var rijndaelManaged = CredentialStore.GetAlgorithm(encryptionPassword);
                if (string.IsNullOrEmpty(encryptedText))
                {
                    return "";
                }

                byte[] decryptedText;
                using (ICryptoTransform decryptor = rijndaelManaged.CreateDecryptor(rijndaelManaged.Key, rijndaelManaged.IV))
                {
                    var encryptedTextBytes = Convert.FromBase64String(encryptedText);
                    decryptedText = CredentialStore.InMemoryCrypt(encryptedTextBytes, decryptor);
                }

                return Encoding.UTF8.GetString(decryptedText);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private bool CheckRight(string right)
        {
            // Rights is read from preferences twice here, and the match is exact and
            // case-sensitive.
            return this.Rights != null && this.Rights.Any(r => r == right);
        }

        private static byte[] InMemoryCrypt(byte[] data, ICryptoTransform transform)
        {
            var memory = new MemoryStream();
            // Disposing the CryptoStream flushes the final padded block into memory, so ToArray
            // has to run after the using block.
            using (Stream stream = new CryptoStream(memory, transform, CryptoStreamMode.Write))
            {
                stream.Write(data, 0, data.Length);
            }
            return memory.ToArray();
        }

        private static RijndaelManaged GetAlgorithm(string encryptionPassword)
        {
            var deriveBytes = new Rfc2898DeriveBytes(encryptionPassword, CredentialStore.Salt);
            var algorithm = new RijndaelManaged();
            // RijndaelManaged defaults to a 256-bit key and a 128-bit block, so the derivation
            // first gives 32 key bytes and then the next 16 bytes for the IV. Both come from one
            // PBKDF2 stream, so the order of these two calls must stay the same for Decrypt to
            // match Encrypt.
            var keyBytes = algorithm.KeySize / 8;
            var blockBytes = algorithm.BlockSize / 8;
            algorithm.Key = deriveBytes.GetBytes(keyBytes);
            algorithm.IV = deriveBytes.GetBytes(blockBytes);
            return algorithm;
        }
    }
}
