using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace PeldeLix.API
{
    public static class Encryption
    {
        /// <summary>
        /// Lowercase hex HMAC-SHA256 of "score:timestamp" (timestamp in whole milliseconds), keyed
        /// with the app's secret; the back end checks scores with it.
        /// </summary>
        public static string Encrypt(int score, double timestamp)
        {
            SDK.Instance.Init();
            string message = score.ToString(CultureInfo.InvariantCulture) + ":" + ((long)timestamp).ToString(CultureInfo.InvariantCulture);
            byte[] key = Encoding.UTF8.GetBytes(SDK.Instance.Settings.Secret);
            return Convert.ToHexStringLower(HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(message)));
        }
    }
}
