using System;
using System.Globalization;

namespace MELMEVEX_AppCoreResources.Core
{
    public static class Utility
    {
        /// <summary>Adds the user's UI language to a web link, e.g. "https://x/y" becomes "https://x/y?lang=en".</summary>
        public static string AddLanguageArgument(string url)
        {
            if (string.IsNullOrEmpty(url)) return url;
            string lang = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            if (string.IsNullOrEmpty(lang) || lang == "iv") lang = "en";
            return url + (url.Contains("?") ? "&" : "?") + "lang=" + Uri.EscapeDataString(lang);
        }
    }
}
