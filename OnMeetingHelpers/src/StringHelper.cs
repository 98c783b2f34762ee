/*
 * String extension helpers for hashing, Base64, regex checks, Vietnamese accent removal, TripleDES
 * encryption, random strings and simple text edits. Nearly every method returns an empty string
 * for null or empty input instead of throwing. Encrypt and Decrypt form a pair: UTF-8 text is
 * encrypted with TripleDES in ECB mode with PKCS7 padding and emitted as Base64, and Decrypt
 * reverses each step. The two-argument overloads always derive the key by MD5-hashing securityKey,
 * so text encrypted with one setting of useHashing decrypts only with the same setting. Without an
 * IV, equal text and key always give equal output.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace OnMeetingHelpers
{
    public static class StringHelper
    {
        /// <summary>
        /// Null or empty input gives "" rather than the hash of an empty string.
        /// </summary>
        public static string HashMd5(this string input)
        {
            if (string.IsNullOrEmpty(input))
                return "";

            using (MD5 md5 = MD5.Create())
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte t in md5.ComputeHash(Encoding.UTF8.GetBytes(input)))
                {
                    // Lowercase hex, 32 characters; GetStringFromHash gives uppercase, so the two
                    // formats differ.
                    sb.Append(t.ToString("x2"));
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// IsMatch succeeds on a match anywhere in input unless the pattern is anchored; a null
        /// input throws rather than returning false.
        /// </summary>
        public static bool IsMatchPattern(this string input, string pattern)
        {
            // A new Regex is built on each call; an invalid pattern throws.
            Regex regex = new Regex(pattern);

            return regex.IsMatch(input);
        }


        public static bool IsEmail(this string input)
        {
            return IsMatchPattern(input, @"^\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$");
        }

        /// <summary>
        /// Example: "ab" is UTF-8 bytes 61 62, which encode to "YWI=".
        /// </summary>
        public static string EncodeBase64(this string str)
        {
            if (string.IsNullOrEmpty(str))
                return "";

            var strByte = Encoding.UTF8.GetBytes(str);
            return Convert.ToBase64String(strByte);
        }

        public static string DecodeBase64(this string str)
        {
            if (string.IsNullOrEmpty(str))
                return "";

            // Throws FormatException on text that is not valid Base64.
            var data = Convert.FromBase64String(str);
            // Bytes that are not valid UTF-8 become replacement characters rather than throwing.
            return Encoding.UTF8.GetString(data);
        }

        public static string GenerateSha256String(this string str)
        {
            if (string.IsNullOrEmpty(str))
                return "";

            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(str));

                // A 32-byte SHA-256 hash gives 64 uppercase hex characters.
                return GetStringFromHash(hash);
            }
        }

        public static string GenerateSha512String(this string str)
        {
            if (string.IsNullOrEmpty(str))
                return "";

            using (var sha512 = SHA512.Create())
            {
                byte[] hash = sha512.ComputeHash(Encoding.UTF8.GetBytes(str));

                // A 64-byte SHA-512 hash gives 128 uppercase hex characters.
                return GetStringFromHash(hash);
            }
        }

        /// <summary>
        /// Two uppercase hex digits per byte, with no separators.
        /// </summary>
        private static string GetStringFromHash(byte[] hash)
        {
            StringBuilder result = new StringBuilder();
            foreach (byte t in hash)
            {
                result.Append(t.ToString("X2"));
            }

            return result.ToString();
        }

        public static string ReplaceVnCharacters(this string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            // FormD splits accented letters into base letter plus marks, which this removes, e.g.
            // "ế" becomes "e".
            var regex = new Regex(@"\p{IsCombiningDiacriticalMarks}+");

            // Đ and đ have no decomposed form, so FormD leaves them intact and they are mapped to
            // D and d explicitly.
            return regex.Replace(text.Normalize(NormalizationForm.FormD), string.Empty)
                .Replace('\u0111', 'd').Replace('\u0110', 'D');
        }

        /// <summary>
        /// PKCS7 pads to the 8-byte block size and always adds padding, so 5 bytes of text become 8
        /// bytes of ciphertext (12 Base64 characters) and 8 bytes become 16 (24 characters).
        /// </summary>
        public static string Encrypt(this string str, string securityKey, bool useHashing)
        {
            if (string.IsNullOrEmpty(str))
                return "";

            byte[] keyArray;
            var toEncryptArray = Encoding.UTF8.GetBytes(str);

            if (useHashing)
            {
                var hashmd5 = new MD5CryptoServiceProvider();
                // Hashing yields a 16-byte key, a length TripleDES accepts; without hashing the
                // key bytes must themselves be 16 or 24 long.
                keyArray = hashmd5.ComputeHash(Encoding.UTF8.GetBytes(securityKey));
                hashmd5.Clear();
            }
            else
                keyArray = Encoding.UTF8.GetBytes(securityKey);

            // Assigning a key of an unsupported length throws CryptographicException here, before
            // anything is encrypted.
            var tDes = new TripleDESCryptoServiceProvider
            {
                Key = keyArray,
                Mode = CipherMode.ECB,
                Padding = PaddingMode.PKCS7
            };

            var cTransform = tDes.CreateEncryptor();
            var resultArray =
                cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            tDes.Clear();

            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }

        /// <summary>
        /// Always hashes the key, so its output matches only the two-argument Decrypt or Decrypt
        /// with useHashing true.
        /// </summary>
        public static string Encrypt(this string str, string securityKey)
        {
            if (string.IsNullOrEmpty(str))
                return "";

            return str.Encrypt(securityKey, true);
        }

        /// <summary>
        /// Must use the same key and useHashing as Encrypt; a wrong key usually throws on padding.
        /// </summary>
        public static string Decrypt(this string str, string securityKey, bool useHashing)
        {
            if (string.IsNullOrEmpty(str))
                return "";

            byte[] keyArray;
            // Text that is not valid Base64 throws FormatException before any key is derived.
            var toDecryptArray =
                Convert.FromBase64String(str);

            if (useHashing)
            {
                var hashmd5 = new MD5CryptoServiceProvider();
                // The key must be derived exactly as Encrypt did, or the padding check in
                // TransformFinalBlock fails.
                keyArray = hashmd5.ComputeHash(Encoding.UTF8.GetBytes(securityKey));
                hashmd5.Clear();
            }
            else
                keyArray = Encoding.UTF8.GetBytes(securityKey);

            var tDes = new TripleDESCryptoServiceProvider
            {
                Key = keyArray,
                Mode = CipherMode.ECB,
                Padding = PaddingMode.PKCS7
            };

            var cTransform = tDes.CreateDecryptor();
            var resultArray =
                cTransform.TransformFinalBlock(toDecryptArray, 0, toDecryptArray.Length);
            tDes.Clear();

            return Encoding.UTF8.GetString(resultArray);
        }

        public static string Decrypt(this string str, string securityKey)
        {
            if (string.IsNullOrEmpty(str))
                return "";

            return str.Decrypt(securityKey, true);
        }

        /// <summary>
        /// A length of zero or less skips the loop and returns an empty string.
        /// </summary>
        public static string GetRandomString(int length)
        {
            string result = string.Empty;
            // A new Random per call is seeded from the clock, so calls close together can return
            // the same string.
            Random rand = new Random();
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

            // Each character is drawn independently from the 62 letters and digits, so repeats
            // within one string are possible.
            for (int i = 0; i < length; i++)
            {
                int randomValue = rand.Next(chars.Length);
                result += chars[randomValue];
            }

            return result;
        }

        public static string GetSubString(this string str, int length)
        {
            if (string.IsNullOrEmpty(str))
                return string.Empty;
            // Keeps the first length words split on single spaces; "..." is added only when text
            // was cut.
            var lstWords = str.Split(' ').Take(length).ToList();
            // Empty words from repeated spaces still count toward length. Example: "a b c" with 2
            // gives "a b..." and with 3 returns the input unchanged; a length of 0 yields "...".
            var result = lstWords.Any() ? lstWords.Aggregate((a, b) => a + " " + b) : string.Empty;
            if (str.Equals(result)) return str;
            return result + "...";
        }

        public static string ReplaceAt(this string str, int index, char newChar)
        {
            // A negative index also throws, just as an index past the end does.
            if (string.IsNullOrEmpty(str)) return "";
            var charArray = str.ToCharArray();
            // index outside the string throws IndexOutOfRangeException.
            charArray[index] = newChar;
            return new string(charArray);
        }
    }
}
