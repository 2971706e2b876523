using System;
using System.Collections.Generic;

namespace BrataRen.Framework.Services.DataPolicy
{
    internal static class Util
    {
        /// <summary>Countries where the GDPR applies: the EU, the other EEA states, and the United Kingdom.</summary>
        private static readonly HashSet<string> EEACountries = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "AT", "BE", "BG", "HR", "CY", "CZ", "DK", "EE", "FI", "FR", "DE", "GR", "HU", "IE", "IT", "LV", "LT", "LU",
            "MT", "NL", "PL", "PT", "RO", "SK", "SI", "ES", "SE", "IS", "LI", "NO", "GB"
        };

        /// <summary>True when the locale ("de_DE", "fr-FR", "sr-Latn-RS") names a country where the GDPR applies.</summary>
        public static bool IsEEAUser(string i_locale)
        {
            if (string.IsNullOrEmpty(i_locale)) {
                return false;
            }
            string[] parts = i_locale.Split('_', '-');
            for (int i = parts.Length - 1; i > 0; i--) {
                if (parts[i].Length == 2) {
                    return EEACountries.Contains(parts[i]);
                }
            }
            return false;
        }
    }
}
