/*
 * Maps between display names of supported languages and culture ids through two index-aligned
 * arrays. It also maps loose culture codes onto a supported id, with German as the default.
 */
namespace FourTwelve2
{
    internal static class Languages
    {
        /// <summary>
        /// Entry i names the language whose culture id is LanguageIds[i], so both arrays must keep
        /// the same order and length.
        /// </summary>
        public static string[] SupportedLanguages = {
            // German
            "Deutsch",
            // English
            "English",
            // Spanish
            "Español",
            // French
            "Français",
            // Italian
            "Italiano",
            // Dutch
            "Nederlands",
            // Esperanto
            "Esperanto"
        };

        public static string[] LanguageIds = {
            // German
            "de-DE",
            // English
            "en-GB",
            // Spanish
            "es-ES",
            // French
            "fr-FR",
            // Italian
            "it-IT",
            // Dutch
            "nl-NL",
            // Esperanto, served through the Danish culture id
            "da-DK",
        };

        public static bool IsSupportedCulture(string culture)
        {
            foreach (var lang in LanguageIds)
            {
                if (lang == culture)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Maps a display name to its id. Example: "Italiano" is at index 4 and returns "it-IT";
        /// unknown names return "de-DE".
        /// </summary>
        public static string GetCultureId(string culture)
        {
            var index = 0;
            foreach (var lang in SupportedLanguages)
            {
                if (lang == culture)
                {
                    return LanguageIds[index];
                }

                index++;
            }

            return "de-DE";
        }

        /// <summary>
        /// The reverse of GetCultureId, except that an unknown id returns null instead of a
        /// default.
        /// </summary>
        public static string? GetLanguageById(string culture)
        {
            var index = 0;
            foreach (var lang in LanguageIds)
            {
                if (lang == culture)
                {
                    return SupportedLanguages[index];
                }

                index++;
            }

            return null;
        }

        /// <summary>
        /// Accepts bare or regional codes. Example: "eo" returns "da-DK", while "en-AU" or "pt"
        /// fall through to "de-DE".
        /// </summary>
        public static string GetFallbackCulture(string culture)
        {
            return culture switch
            {
                "en" or "en-GB" or "en-US" => "en-GB",
                "da" or "da-DK" or "eo" or "eo-001" => "da-DK",
                "es" or "es-ES" => "es-ES",
                "fr" or "fr-FR" => "fr-FR",
                "it" or "it-IT" => "it-IT",
                "nl" or "nl-NL" => "nl-NL",
                _ => "de-DE",  // de, de-DE and fallback
            };
        }
    }
}
