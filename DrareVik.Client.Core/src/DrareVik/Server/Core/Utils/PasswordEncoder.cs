using System.Security.Cryptography;
using System.Text;

namespace DrareVik.Server.Core.Utils
{
    /// <summary>
    /// Keeps the passwords the login screen remembers out of the local database as plain text: AES-CBC with a fresh
    /// IV before the cipher text, in Base64. Text in any other form (an old plain password) fails to decrypt.
    /// </summary>
    public static class PasswordEncoder
    {
        private static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("DrareVik.Client saved password"));

        public static string AesEncrypt(string text)
        {
            using var aes = Aes.Create();
            aes.Key = Key;
            var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
            return Convert.ToBase64String([.. aes.IV, .. cipher]);
        }

        public static string AesDecrypt(string text)
        {
            var data = Convert.FromBase64String(text);
            using var aes = Aes.Create();
            aes.Key = Key;
            return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
        }
    }
}
