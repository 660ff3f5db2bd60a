/*
 * Extension helpers: Normalize cuts text down to a hyphenated name of at most 64 characters, and
 * ToAttributeDictionary turns an SDK attribute Hashtable into the case-insensitive string map that
 * the model wrappers read their tags from.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Cyleno.Backup.PublicStoragePlugin.PelsaRo.Model
{
    public static class SfUtility
    {
        public static string Normalize(this string original)
        {
            if (string.IsNullOrWhiteSpace(original))
            {
                throw new ArgumentNullException(nameof(original));
            }
            // Example: "Job 1_a" becomes "Job-1-a".
            var normalized = Regex.Replace(original, @"[^A-Za-z0-9-]", "-");
            return normalized.Length > 64 ? normalized.Substring(0, 64) : normalized;
        }

        public static IDictionary<string, string> ToAttributeDictionary(this Hashtable attributes)
        {
            if (attributes == null)
            {
                throw new ArgumentNullException(nameof(attributes));
            }
            // Keys that differ only in case keep the first one enumerated, so ToDictionary never
            // sees a duplicate key.
            return attributes.Keys.Cast<string>()
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToDictionary(k => k, k => attributes[k].ToString(), StringComparer.OrdinalIgnoreCase);
        }
    }

}
