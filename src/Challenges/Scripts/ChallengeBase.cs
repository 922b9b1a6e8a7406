using System.Collections.Generic;
using UnityEngine;

namespace Challenges.Scripts
{
    /// <summary>
    /// Data for one challenge: scene and manager script to launch, icon, platform limit, and
    /// per-language title and description.
    /// </summary>
    public class ChallengeBase
    {
        public string ChallengeKey { get; protected set; }
        public string ChallengeIcon { get; protected set; }
        public string SceneName { get; protected set; }
        public string ScriptName { get; protected set; }
        public bool OnlyPC { get; protected set; }
        public int Hearts { get; protected set; }
        public double Pix { get; protected set; }
        
        public Dictionary<string, LocalizedContent> LocalizedContents { get; protected set; }

        public ChallengeBase(string challengeId, string challengeIcon, string sceneName, string scriptName,
            bool onlyPC, int hearts, double pix)
        {
            this.ChallengeKey = challengeId;
            this.ChallengeIcon = challengeIcon;
            this.SceneName = sceneName;
            this.ScriptName = scriptName;
            this.OnlyPC = onlyPC;
            this.Hearts = hearts;
            this.Pix = pix;
            // The dictionary starts empty, so titles and descriptions are "" until content is
            // added.
            this.LocalizedContents = new();
        }
        public string GetTitle(string locale = "")
        {
            return GetLocalizedValue(locale, content => content.Title);
        }

        public string GetDescription(string locale = "")
        {
            return GetLocalizedValue(locale, content => content.Description);
        }

        /// <summary>
        /// Lookup order is the requested language, then "fr", then the first non-empty value in the
        /// dictionary's enumeration order. The result is never null.
        /// </summary>
        private string GetLocalizedValue(string locale, System.Func<LocalizedContent, string> getValue)
        {
            // Normaliser la locale pour utiliser uniquement le code du langage
            if (string.IsNullOrEmpty(locale))
            {
                // A null or empty locale means the current game language.
                locale = LocalizationHelper.GetCurrentLanguageCode();
            }
            else
            {
                // Si une locale complète a été passée (ex: fr_FR), extraire juste le code du langage
                locale = LocalizationHelper.GetLanguageCode(locale);
            }

            // Tenter de récupérer la traduction pour la locale spécifique
            if (LocalizedContents.TryGetValue(locale, out var localizedContent))
            {
                // A matching entry is returned even when its value is empty. It does not fall
                // through to "fr".
                return getValue(localizedContent) ?? "";
            }

            // Fallback vers la langue par défaut (fr)
            if (LocalizedContents.TryGetValue("fr", out var defaultContent))
            {
                return getValue(defaultContent) ?? "";
            }

            // Fallback vers la première langue disponible si le français n'existe pas non plus
            foreach (var content in LocalizedContents.Values)
            {
                var value = getValue(content);
                if (!string.IsNullOrEmpty(value))
                    return value;
            }

            return "";
        }

        public class LocalizedContent
        {
            public string Title { get; set; }
            public string Description { get; set; }
        }
    }
}
