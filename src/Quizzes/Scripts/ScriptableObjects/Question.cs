using System;
using System.Collections.Generic;
using Quizzes.Scripts.Utilities;
using UnityEngine;
using SimpleJSON;

namespace Quizzes.Scripts.ScriptableObjects
{
    // This is a class that defines a question in a quiz.
    [Serializable]
    public class Question
    {
        // The text of the question.
        public string question = string.Empty;
        /// <summary>
        /// These field names must stay "question_" + language code, because GetLocalizedQuestion
        /// finds them by reflection.
        /// </summary>
        public string question_fr = string.Empty;
        public string question_en = string.Empty;

        // Image or audio URL of the question.
        public string mediaURL = string.Empty;
        public string mediaURLFr = string.Empty;
        public string mediaURLEn = string.Empty;

        // This is the explanation that will be displayed after the answer is selected.
        public string explanation;

        // This is a list of options (answers) for the question.
        public Answer[] options;
        
        // This is the time limit in seconds for the question.
        // If it's 0, there is no time limit and the next question is displayed after validation.
        // If it's not 0, next question is displayed when the time limit is reached.
        public int timer;
    
        // This is the score that will be added to the total score if the question is answered correctly.
        public int addScore;
        
        public bool shouldBeCorrect;

        /// <summary>
        /// Returns the indexes of the correct options in their order, e.g. isCorrect [false, true,
        /// true] gives [1, 2]. The list is empty if none is correct, and options must not be null.
        /// </summary>
        public List<int> GetCorrectAnswers()
        {
            List<int> correctAnswers = new List<int>();
            for (int i = 0; i < options.Length; i++)
                if (options[i].isCorrect) correctAnswers.Add(i);
            return correctAnswers;
        }

        /// <summary>
        /// Order: current language, French, English, plain question, then "". A language without a
        /// field falls through to French.
        /// </summary>
        public string GetLocalizedQuestion()
        {
            string lang = LocalizationHelper.GetCurrentLanguageCode();
            string key = "question_" + lang;
            string val = typeof(Question).GetField(key)?.GetValue(this) as string;
            if (!string.IsNullOrEmpty(val)) return val;
            if (!string.IsNullOrEmpty(question_fr)) return question_fr;
            if (!string.IsNullOrEmpty(question_en)) return question_en;
            if (!string.IsNullOrEmpty(question)) return question;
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
