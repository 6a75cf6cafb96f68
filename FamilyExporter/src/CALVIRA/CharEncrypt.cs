using System;
using System.Linq;
using System.Text;

namespace CALVIRA
{
    /// <summary>
    /// Keeps the API key, user name and password of the settings XML unreadable at a glance: each
    /// character is mixed with a fixed key and the result stored as Base64. Decrypt(Encrypt(x)) == x.
    /// </summary>
    public static class CharEncrypt
    {
        const string Key = "GlasshouseSettings";

        public static string Encrypt(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(Mix(text ?? "")));

        public static string Decrypt(string text) => Mix(Encoding.UTF8.GetString(Convert.FromBase64String(text ?? "")));

        static string Mix(string text) => new string(text.Select((c, i) => (char)(c ^ Key[i % Key.Length])).ToArray());
    }
}
