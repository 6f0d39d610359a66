using System;
using System.Text;
using System.Security.Cryptography;

namespace SynoLia
{
    /// <summary>
    /// Two-way TripleDES helper. Stored passwords are written by Encrypt and read back by Decrypt,
    /// so both sides must use the same key string and the same useHashing flag, or the text cannot
    /// be recovered.
    /// </summary>
    class CryptorEngine
    {
        public static string Encrypt(string plainText, bool useHashing)
        {
            // Null or empty input is returned as an empty string without encryption, and Decrypt
            // maps empty back to empty, so the round trip still holds.
            if (string.IsNullOrEmpty(plainText)) return String.Empty;
            byte[] keyArray;
            // Without hashing, the key string's UTF-8 bytes are the key itself and must be 16 or
            // 24 bytes long, or setting Key throws.
            if (useHashing)
            {
                //if hashing was used get the hash code with regards to your key
                MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                // MD5 always yields 16 bytes, which is a valid two-key TripleDES length whatever
                // the key string is.
                keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes("<ENCRYPTION_KEY>"));
                //release any resource held by the MD5CryptoServiceProvider
                hashmd5.Clear();
            }
            else
            {
                //if hashing was not implemented get the byte code of the key
                keyArray = (System.Text.Encoding.UTF8.GetBytes("<ENCRYPTION_KEY>"));
            }

            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            //set the secret key for the tripleDES algorithm
            tdes.Key = keyArray;
            // ECB takes no IV, so equal input always gives equal Base64 output. Login encrypts the
            // typed password and compares it with the stored ciphertext, and depends on this.
            tdes.Mode = CipherMode.ECB;
            // PKCS7 pads to a multiple of 8 bytes: 5 bytes become 8, and exactly 8 become 16.
            tdes.Padding = PaddingMode.PKCS7;

            ICryptoTransform cTransform = tdes.CreateEncryptor();
            // Length is counted in UTF-8 bytes, not characters; "é" counts as 2.
            byte[] resultArray = cTransform.TransformFinalBlock(UTF8Encoding.UTF8.GetBytes(plainText), 0, UTF8Encoding.UTF8.GetBytes(plainText).Length);
            //Release resources held by TripleDes Encryptor
            tdes.Clear();
            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }

        public static string Decrypt(string cipherText, bool useHashing)
        {
            if (string.IsNullOrEmpty(cipherText)) return String.Empty;
            byte[] keyArray;

            // FromBase64CharArray throws FormatException when the text is not Base64.
            byte[] toEncryptArray = Convert.FromBase64CharArray(cipherText.ToCharArray(), 0, cipherText.Length);
            if (useHashing)
            {
                //if hashing was used get the hash code with regards to your key
                MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes("<ENCRYPTION_KEY>"));
                //release any resource held by the MD5CryptoServiceProvider
                hashmd5.Clear();
            }
            else
            {
                //if hashing was not implemented get the byte code of the key
                keyArray = UTF8Encoding.UTF8.GetBytes("<ENCRYPTION_KEY>");
            }

            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();

            //set the secret key for the tripleDES algorithm
            tdes.Key = keyArray;

            tdes.Mode = CipherMode.ECB;

            tdes.Padding = PaddingMode.PKCS7;

            ICryptoTransform cTransform = tdes.CreateDecryptor();
            // A wrong key or a mismatched useHashing flag normally fails the padding check and
            // throws CryptographicException.
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            //Release resources held by TripleDes Encryptor                
            tdes.Clear();
            return UTF8Encoding.UTF8.GetString(resultArray);
        }
    }
}
