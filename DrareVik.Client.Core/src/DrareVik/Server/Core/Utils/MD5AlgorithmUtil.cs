using System.IO;
using System.Security.Cryptography;

namespace DrareVik.Server.Core.Utils
{
    public static class MD5AlgorithmUtil
    {
        /// <summary>The MD5 of a file's content, as lower-case hex.</summary>
        public static string GetMD5HashCodeFromFile(string fileName)
        {
            using var stream = File.OpenRead(fileName);
            return Convert.ToHexStringLower(MD5.HashData(stream));
        }
    }
}
