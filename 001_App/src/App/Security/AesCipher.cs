/*
 * Extension methods encrypt and decrypt byte arrays with AES, with the key and IV passed as Base64
 * strings, and a helper makes a random key and IV pair. Both directions write the data through a
 * write-mode CryptoStream into a memory stream. Data encrypted with a pair from GenerateKeyAndIv
 * decrypts with that same pair.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace App.Security
{
    public static class AesCipher
    {
        public static byte[] DecryptAes(this byte[] data, string key, string iv)
        {
            using var aes = new AesManaged();
            // AES accepts a decoded key of 16, 24 or 32 bytes; GenerateKeyAndIv produces 16 bytes,
            // which is AES-128.
            aes.Key = Convert.FromBase64String(key);
            aes.IV = Convert.FromBase64String(iv);

            using var decryptedStream = new MemoryStream();
            using var decryptor = new CryptoStream(decryptedStream, aes.CreateDecryptor(), CryptoStreamMode.Write);

            decryptor.Write(data, 0, data.Length);
            // FlushFinalBlock writes the last block; on encryption it adds the padding, and on
            // decryption it checks and strips it, so ToArray is complete only after this call.
            decryptor.FlushFinalBlock();
            return decryptedStream.ToArray();
        }

        public static byte[] EncryptAes(this byte[] data, string key, string iv)
        {
            using var aes = new AesManaged();
            aes.Key = Convert.FromBase64String(key);
            aes.IV = Convert.FromBase64String(iv);

            using var decryptedStream = new MemoryStream();
            using var encryptor = new CryptoStream(decryptedStream, aes.CreateEncryptor(), CryptoStreamMode.Write);

            encryptor.Write(data, 0, data.Length);
            encryptor.FlushFinalBlock();
            return decryptedStream.ToArray();
        }

        public static (string, string) GenerateKeyAndIv()
        {
            // Sixteen random bytes encode to 24 Base64 characters, ending in two '=' signs.
            var key = GenerateRandomBase64(16);
            var iv = GenerateRandomBase64(16);

            return (key, iv);
        }

        private static string GenerateRandomBase64(int length)
        {
            using var provider = new RNGCryptoServiceProvider();
            var buffer = new byte[length];
            provider.GetBytes(buffer);
            return Convert.ToBase64String(buffer);
        }
    }
}
