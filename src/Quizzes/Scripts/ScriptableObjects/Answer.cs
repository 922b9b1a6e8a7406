using System;
using UnityEngine;
using Quizzes.Scripts.Utilities;
using SimpleJSON;

namespace Quizzes.Scripts.ScriptableObjects
{
    // This is a serializable class that holds data for an answer in a quiz.
    [Serializable]
    public class Answer
    {
        // The text of the answer.
        public string text = string.Empty;
        /// <summary>
        /// These field names must stay "text_" + language code, because GetLocalizedText finds them
        /// by reflection.
        /// </summary>
        public string text_fr = string.Empty;
        public string text_en = string.Empty;

        // Image or audio or video URL of the answer.
        public string mediaURL = string.Empty;
        /// <summary>
        /// Picked by explicit "en"/"fr" checks in GetLocalizedMediaURL, not by reflection.
        /// </summary>
        public string mediaURLFr = string.Empty;
        public string mediaURLEn = string.Empty;

        // Images id of the answer.
        public int media_id_fr = 0;
        public int media_id_en = 0;

        // Indicates whether this answer is correct or not.
        public bool isCorrect = false;

        /// <summary>
        /// Order: current language, French, English, plain text, then "". A language with no
        /// matching field, such as "de", falls through because GetField returns null.
        /// </summary>
        public string GetLocalizedText()
        {
            string lang = LocalizationHelper.GetCurrentLanguageCode();
            string key = "text_" + lang;
            string val = typeof(Answer).GetField(key)?.GetValue(this) as string;
            if (!string.IsNullOrEmpty(val)) return val;
            if (!string.IsNullOrEmpty(text_fr)) return text_fr;
            if (!string.IsNullOrEmpty(text_en)) return text_en;
            if (!string.IsNullOrEmpty(text)) return text;
            return "";
        }

        /// <summary>
        /// Only "en" and "fr" have their own URLs; any other language gets French, then English,
        /// then mediaURL.
        /// </summary>
        public string GetLocalizedMediaURL()
        {
            string lang = LocalizationHelper.GetCurrentLanguageCode();
            
            // Return media specific to current language
            if (lang == "en" && !string.IsNullOrEmpty(mediaURLEn)) return mediaURLEn;
            if (lang == "fr" && !string.IsNullOrEmpty(mediaURLFr)) return mediaURLFr;
            
            // Fallback: French first, then English
            if (!string.IsNullOrEmpty(mediaURLFr)) return mediaURLFr;
            if (!string.IsNullOrEmpty(mediaURLEn)) return mediaURLEn;
            if (!string.IsNullOrEmpty(mediaURL)) return mediaURL;
            return "";
        }
    }
}
