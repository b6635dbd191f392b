/*
 * Encrypts and decrypts UTF-8 text with TripleDES in ECB mode with PKCS7 padding, and the
 * ciphertext travels as Base64. Both directions build the cipher through Create, so both calls
 * must get the same key and the same useHashing value.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Perfect.Utils.Security2
{
    /// <summary>
    /// Encrypts a text with a key (TripleDES); the key is hashed with MD5 when useHashing is true.
    /// </summary>
    public class MyEncryption
    {
        public static string Encrypt(string text, string key, bool useHashing)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            using (TripleDES des = Create(key, useHashing))
                return Convert.ToBase64String(des.CreateEncryptor().TransformFinalBlock(data, 0, data.Length));
        }

        public static string Decrypt(string cipherText, string key, bool useHashing)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            using (TripleDES des = Create(key, useHashing))
                return Encoding.UTF8.GetString(des.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
        }

        private static TripleDES Create(string key, bool useHashing)
        {
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);
            // MD5 gives 16 bytes, a valid TripleDES key size for any text. Without hashing, the
            // key's UTF-8 bytes must already be 16 or 24 long, so a key like "pw" (2 bytes) makes
            // the Key setter throw a CryptographicException.
            if (useHashing)
            {
                using (MD5 md5 = MD5.Create())
                    keyBytes = md5.ComputeHash(keyBytes);
            }
            TripleDES des = TripleDES.Create();
            des.Key = keyBytes;
            des.Mode = CipherMode.ECB;
            des.Padding = PaddingMode.PKCS7;
            return des;
        }
    }
}
