/*
 * Translates a code string into resource text through two lookup tables that are built on first
 * use. Each table maps the resource text of a key id to that id's position in its array. That
 * position then selects the value id at the same index in the paired array, and StringResources
 * turns that id into the returned text.
 */
using System.Collections.Generic;

namespace App.Documents
{
    internal sealed class CodeLookup
    {
        /// <summary>
        /// Key and value arrays pair by position: the key text from PrimaryKeyIds[i] maps to the
        /// text of PrimaryValueIds[i], so both arrays must keep the same length and order.
        /// </summary>
        private static readonly int[] PrimaryKeyIds =
        {
            727, 734, 741, 748, 755, 6377, 6384, 6391, 6398, 6405, 762,
            769, 776, 790, 797, 6412, 6419, 6426, 6433, 6440, 6447
        };

        private static readonly int[] PrimaryValueIds =
        {
            6454, 6521, 6590, 6697, 6776, 6821, 6936, 6989, 7133, 7260, 7325,
            7360, 7391, 7426, 7485, 7485, 7526, 7551, 7632, 7782, 7782
        };

        private static readonly int[] SecondaryKeyIds =
        {
            762, 769, 776, 790, 797, 6412, 6419, 713, 7885, 7894, 7903, 7912, 7921, 7930
        };

        private static readonly int[] SecondaryValueIds =
        {
            4770, 1087, 7939, 1252, 7974, 8015, 8064, 8089, 8200, 8346, 8484, 8557, 8680, 8773
        };

        /// <summary>
        /// Returned by MapSecondaryCode when a non-empty code matches no secondary key.
        /// </summary>
        private const int SecondaryFallbackId = 5013;

        private static Dictionary<string, int> primaryCodes;

        private static Dictionary<string, int> secondaryCodes;

        public CodeLookup()
        {
        }

        public static string MapPrimaryCode(string code)
        {
            string result = "";
            // Null yields "", as does an unmatched code; an empty string is still looked up.
            if (code == null)
            {
                return result;
            }
            // Built once and reused by later calls.
            if (primaryCodes == null)
            {
                primaryCodes = BuildIndex(PrimaryKeyIds);
            }
            int index;
            if (primaryCodes.TryGetValue(code, out index))
            {
                result = StringResources.GetString(PrimaryValueIds[index]);
            }
            return result;
        }

        public static string MapSecondaryCode(string code)
        {
            if (string.IsNullOrEmpty(code))
            {
                return "";
            }
            if (secondaryCodes == null)
            {
                secondaryCodes = BuildIndex(SecondaryKeyIds);
            }
            int index;
            if (secondaryCodes.TryGetValue(code, out index))
            {
                return StringResources.GetString(SecondaryValueIds[index]);
            }
            return StringResources.GetString(SecondaryFallbackId);
        }

        private static Dictionary<string, int> BuildIndex(int[] keyIds)
        {
            var index = new Dictionary<string, int>(keyIds.Length);
            for (int i = 0; i < keyIds.Length; i++)
            {
                // Add throws if two ids resolve to the same text, so the key texts must be
                // distinct.
                index.Add(StringResources.GetString(keyIds[i]), i);
            }
            return index;
        }
    }
}
