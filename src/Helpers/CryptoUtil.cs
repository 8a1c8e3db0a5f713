using System;
using System.Security.Cryptography;
using System.Text;
using BrivoTra.Episerver.AdaptiveImages.Configuration;

namespace BrivoTra.Episerver.AdaptiveImages.Helpers
{
    /// <summary>
    /// Utility methods for generating image url request hashes
    /// </summary>
    internal static class CryptoUtil
    {
        /// <summary>
		/// Generates a SHA1 hash, keyed with AddonSettings.ImageRequestHashKey, of a get request for an adaptive image
		/// </summary>
        public static string GenerateAdaptiveImageRequestHash(
            string provider,
            string id,
            int width,
            int height,
            int cropTop,
            int cropRight,
            int cropBottom,
            int cropLeft)
        {
            // Provider and id must be non-blank. The size and crop values are not checked and may
            // be zero or negative.
            if (string.IsNullOrWhiteSpace(provider))
            {
                throw new ArgumentNullException("provider", "No image provider specified");
            }

            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentNullException("id", "No image id specified");
            }

            // The fields are joined in a fixed order. For example, provider "a", id "7", 800x600
            // and no crop gives "a||7||800||600||0||0||0||0". Changing the order or the separator
            // changes every hash already issued.
            return GenerateHash(string.Format("{0}||{1}||{2}||{3}||{4}||{5}||{6}||{7}",
                provider, id, width, height, cropTop, cropRight, cropBottom, cropLeft));
        }

        /// <summary>
		/// Generates a keyed SHA1 hash (HMAC) for a string input
		/// </summary>
        private static string GenerateHash(string input)
        {
            // The input is encoded as ASCII and the key as UTF-8. Both must stay unchanged for
            // stored hashes to keep matching.
            var bytes = Encoding.ASCII.GetBytes(input ?? string.Empty);
            bytes = new HMACSHA1(Encoding.UTF8.GetBytes(AddonSettings.ImageRequestHashKey)).ComputeHash(bytes);

            // HMAC-SHA1 yields 20 bytes, which become 40 hex characters.
            var sb = new StringBuilder(40);

            for (int c = 0, n = bytes.Length; c < n; c++)
            {
                sb.Append(bytes[c].ToString("x2"));
            }

            return sb.ToString();
        }

        /// <summary>
		/// Validates parameters against a provided keyed SHA1 hash
		/// </summary>
        public static bool IsValidAdaptiveImageRequestHash(
            string hash,
            string provider,
            string id,
            int width,
            int height,
            int cropTop,
            int cropRight,
            int cropBottom,
            int cropLeft)
        {
            if (string.IsNullOrWhiteSpace(hash))
            {
                // A blank hash throws rather than returning false.
                throw new ArgumentNullException("hash", "No hash specified");
            }

            string generatedHash = GenerateAdaptiveImageRequestHash(
                provider, id, width, height, cropTop, cropRight, cropBottom, cropLeft);

            // The comparison is ordinal and case-sensitive, so the supplied hash must be lowercase
            // hex.
            return hash.Equals(generatedHash);
        }
    }
}
