// Stand-in for the remote servers: the wire cipher that the program's CommonService uses, mirrored.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace RemoteServer
{
    /// <summary>DES-CBC with PKCS7 padding; the first eight UTF-8 bytes of the key are key and IV; text as base64.</summary>
    public static class Cipher
    {
        /// <summary>The program's own key: the session id and the files it decrypts.</summary>
        public const string DefaultKey = "RalsaRio";

        public static string Encrypt(string text, string key)
        {
            return text == null ? null : Convert.ToBase64String(Transform(Encoding.UTF8.GetBytes(text), key, true));
        }

        /// <summary>Null for a null text or one that this key does not decrypt.</summary>
        public static string Decrypt(string text, string key)
        {
            try
            {
                return Encoding.UTF8.GetString(Transform(Convert.FromBase64String(text), key, false));
            }
            catch
            {
                return null;
            }
        }

        public static byte[] Transform(byte[] data, string key, bool encrypt)
        {
            byte[] keyBytes = new byte[8];
            Encoding.UTF8.GetBytes(key ?? "").Take(8).ToArray().CopyTo(keyBytes, 0);
            using (DES des = DES.Create())
            using (ICryptoTransform transform = encrypt ? des.CreateEncryptor(keyBytes, keyBytes) : des.CreateDecryptor(keyBytes, keyBytes))
            {
                return transform.TransformFinalBlock(data, 0, data.Length);
            }
        }
    }
}
