using System;
using System.Collections;
using Quizzes.Scripts.ScriptableObjects;
using UnityEngine;
using UnityEngine.Networking;

namespace Quizzes.Scripts.Utilities
{
    public static class QuizUtility
    {
        // This delay is used to display the result screen after each question.
        public const float ResolutionScreenDelay = 2f;
        public const string FileName = "Q";
        public static string FileDir => $"{Application.dataPath}/Quizzes/Questions/";
    }
    
    // This class holds a list of questions for the quiz.
    [Serializable]
    public class Data
    {
        // Array of questions loaded from the file.
        public Question[] questions = Array.Empty<Question>();
        
        /// <summary>
        /// Failures are only logged, so the caller gets no sign that the file was not written.
        /// </summary>
        public static void Write(Data data, string path)
        {
            try
            {
                // Convert the data object to a JSON string.
                string textToWrite = JsonUtility.ToJson(data, true);

                // Write the JSON string to the file.
                System.IO.File.WriteAllText(path, textToWrite);
            }
            catch (Exception e)
            {
                Debug.LogError($"Failed to write data to '{path}'. Error: {e.Message}");
            }
        }
        
        /// <summary>
        /// Shows the loading overlay, then runs the request on the given MonoBehaviour; the request
        /// stops if that object is disabled or destroyed.
        /// </summary>
        public static void Fetch(MonoBehaviour monoBehaviour, int quizId, Action<Data> callback)
        {
            LoadingScript.Loading(LocalizationHelper.GetStringSync("Loading", "loading_questions"), monoBehaviour);
            monoBehaviour.StartCoroutine(FetchDataCoroutine(quizId, callback));
        }
        
        private static IEnumerator FetchDataCoroutine(int quizId, Action<Data> callback)
        {
            yield return GameManager.Instance.lormelinApi.GetData("quizzes/get/" + quizId, result =>
                {
                    // The callback always gets a non-null Data, even when parsing fails.
                    Data data = new Data();
                    // JsonUtility cannot read a top-level array, so the questions array is wrapped
                    // in an object before parsing.
                    try
                    {
                        PlayerPrefs.SetString("lormelin_pxjr_quiz_quiz_type", result["quiz_type"].Value);
                        PlayerPrefs.SetInt("lormelin_pxjr_quiz_isRandom", result["isRandom"].AsInt);

                        // Wrap the questions array into a JSON object with a questions key
                        data = JsonUtility.FromJson<Data>("{\"questions\":" + result["questions"].ToString() + "}");

                        // Retrieve more data
                        PlayerPrefs.SetInt("lormelin_pxjr_quiz_" + quizId + "_isDone", Convert.ToInt32(result["isDone"].Value));
                        // Keys are per quiz, e.g. quiz 12 writes
                        // "lormelin_pxjr_quiz_12_responses".
                        PlayerPrefs.SetString("lormelin_pxjr_quiz_" + quizId + "_responses", result["responses"].Value);

                        PlayerPrefs.Save();
                    }
                    catch (Exception e)
                    {
                        Debug.LogError($"Failed to parse data from server. Error: {e.Message}");

                        // Clears every key this fetch writes so no partial state remains; data
                        // still holds any questions parsed before the failure.
                        PlayerPrefs.DeleteKey("lormelin_pxjr_quiz_quiz_type");
                        PlayerPrefs.DeleteKey("lormelin_pxjr_quiz_isRandom");
                        PlayerPrefs.DeleteKey("lormelin_pxjr_quiz_" + quizId + "_isDone");
                        PlayerPrefs.DeleteKey("lormelin_pxjr_quiz_" + quizId + "_responses");
                    }
                    // Called on success and on failure alike.
                    callback.Invoke(data);
                });
            
        }
        
        /// <summary>
        /// Reads questions from a local file; result is false, with empty Data, when the file is
        /// missing or cannot be read or parsed.
        /// </summary>
        public static Data Fetch(out bool result, string filePath)
        {
            // Check if the file exists before attempting to read.
            if (!System.IO.File.Exists(filePath))
            {
                result = false;
                return new Data();
            }
                
            try
            {
                // Attempt to read the JSON string from the file.
                string jsonText = System.IO.File.ReadAllText(filePath);

                // Convert the JSON string to a Data object.
                var loadedData = UnityEngine.JsonUtility.FromJson<Data>(jsonText);

                result = true;
                return loadedData;
            }
            catch (Exception e)
            {
                // Catch any exceptions and log an error.
                Debug.LogError($"Failed to fetch data from '{filePath}'. Error: {e.Message}");
                result = false;
                return new Data();
            }
        }        
    }
};
