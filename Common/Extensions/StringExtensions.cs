using System;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;

namespace Common.Extensions
{
    /// <summary>
    /// String helpers. All of them accept a null receiver.
    /// </summary>
    public static class StringExtensions
    {
        #region Fields

        /// <summary>
        /// AES-256 key of the app's stored secrets (proxy password, token).
        /// </summary>
        private static readonly byte[] EncryptionKey = SHA256.HashData(Encoding.UTF8.GetBytes("Common.Settings.EnrolmentAppSettings"));

        #endregion

        #region Compare

        /// <summary>
        /// Trimmed and lower-cased; null gives "".
        /// </summary>
        public static string ToLowerTrim(this string text)
        {
            return (text ?? string.Empty).Trim().ToLowerInvariant();
        }

        /// <summary>
        /// Trimmed and upper-cased; null gives "".
        /// </summary>
        public static string ToUpperTrim(this string text)
        {
            return (text ?? string.Empty).Trim().ToUpperInvariant();
        }

        /// <summary>
        /// Lower-cased with every white space removed, e.g. "Ready To Enrol" gives "readytoenrol".
        /// </summary>
        public static string ToLowerTrimSpaces(this string text)
        {
            return new string((text ?? string.Empty).Where(c => !char.IsWhiteSpace(c)).ToArray()).ToLowerInvariant();
        }

        public static bool IsNullOrWhiteSpace(this string text)
        {
            return string.IsNullOrWhiteSpace(text);
        }

        public static bool IsNotNullOrWhiteSpace(this string text)
        {
            return !string.IsNullOrWhiteSpace(text);
        }

        public static bool IsNullOrEmpty(this string text)
        {
            return string.IsNullOrEmpty(text);
        }

        public static bool IsNotNullOrEmpty(this string text)
        {
            return !string.IsNullOrEmpty(text);
        }

        /// <summary>
        /// The text without any occurrence of <paramref name="value"/>.
        /// </summary>
        public static string Remove(this string text, string value)
        {
            return string.IsNullOrEmpty(text) || string.IsNullOrEmpty(value) ? text : text.Replace(value, string.Empty);
        }

        #endregion

        #region Validate

        /// <summary>
        /// True for an absolute http or https address.
        /// </summary>
        public static bool IsValidUrl(this string text)
        {
            return Uri.TryCreate(text?.Trim(), UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// True when the text is a single e-mail address.
        /// </summary>
        public static bool IsValidEmailAddress(this string text)
        {
            return MailAddress.TryCreate(text?.Trim(), out var address) && address.Address == text.Trim();
        }

        /// <summary>
        /// True when the text is made of the digits 0-9 only.
        /// </summary>
        public static bool IsTextNumeric(this string text)
        {
            return !string.IsNullOrEmpty(text) && text.All(c => c >= '0' && c <= '9');
        }

        #endregion

        #region Files

        /// <summary>
        /// The decoded file name at the end of a URL, without its query; any other text is returned as it is.
        /// </summary>
        public static string ToUrlFileName(this string url)
        {
            if (!url.IsValidUrl())
            {
                return url ?? string.Empty;
            }

            return Uri.UnescapeDataString(new Uri(url.Trim()).AbsolutePath.Split('/').Last());
        }

        /// <summary>
        /// The file name of a path.
        /// </summary>
        public static string ToFileName(this string path)
        {
            return Path.GetFileName(path ?? string.Empty);
        }

        public static bool IsFileExists(this string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// The file's content in memory.
        /// </summary>
        public static MemoryStream ToMemoryStream(this string path)
        {
            return new MemoryStream(File.ReadAllBytes(path));
        }

        #endregion

        #region Secrets

        /// <summary>
        /// Encrypts with AES; the result is Base64 text that <see cref="Decrypt"/> reverses. Null or empty is
        /// returned as it is.
        /// </summary>
        public static string Encrypt(this string plainText)
        {
            if (string.IsNullOrEmpty(plainText))
            {
                return plainText;
            }

            using var aes = Aes.Create();
            aes.Key = EncryptionKey;
            var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV);
            return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
        }

        /// <summary>
        /// Reverses <see cref="Encrypt"/>; null, empty or text that cannot be decrypted gives "".
        /// </summary>
        public static string Decrypt(this string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return string.Empty;
            }

            try
            {
                var data = Convert.FromBase64String(cipherText);
                using var aes = Aes.Create();
                aes.Key = EncryptionKey;
                var ivLength = aes.BlockSize / 8;
                return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(ivLength), data.AsSpan(0, ivLength)));
            }
            catch (Exception ex)
            {
                Log.Event("Cannot decrypt the text", ex, Shared.SharedEnums.LogLevel.Warning);
                return string.Empty;
            }
        }

        #endregion
    }
}
