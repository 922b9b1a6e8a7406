/*
 * Holds shared challenge helpers: a fixed palette that managers index by colour code, and a fetch
 * of the challenge list for one grade. GetChallenges shows a loading message and runs the request
 * as a coroutine on the caller's MonoBehaviour, because a static class cannot start one itself.
 * The coroutine turns each entry of the server reply into a ChallengeBase with French and English
 * text, then hands the array to the callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

namespace Challenges.Scripts
{
    public static class ChallengeUtility
    {
        /// <summary>
        /// There are ten colours indexed by code, so any code used with this list must stay between
        /// 0 and 9.
        /// </summary>
        public static readonly List<Color> Colors = new()
        {
            new Color(0.8f, 0, 1, 1), // Violet
            new Color(0.5f, 0.75f, 0.5f, 1), // Vert
            new Color(1, 0.7f, 0, 1), // Doré
            new Color(0, 0.75f, 1, 1), // Bleu
            new Color(1, 0, 0, 1), // Rouge
            new Color(1, 0.5f, 0, 1), // Orange
            new Color(0.25f, 0.75f, 0.25f, 1), // VertClair
            new Color(1, 0.5f, 0.4f, 1), // Saumon
            new Color(0.4f, 0.5f, 1, 1), // Lavande
            new Color(1, 0, 0.5f, 1) // RoseFuchsia
        };

        public static void GetChallenges(MonoBehaviour monoBehaviour, int grade, Action<ChallengeBase[]> callback)
        {
            LoadingScript.Loading(LocalizationHelper.GetStringSync("Loading", "loading_challenges"), monoBehaviour);
            monoBehaviour.StartCoroutine(FetchChallengesCoroutine(grade, callback));
        }

        private static IEnumerator FetchChallengesCoroutine(int grade, Action<ChallengeBase[]> callback)
        {
            yield return GameManager.Instance.lormelinApi.GetData("challenges/list/" + grade,
                result =>
                {
                    List<ChallengeBase> challenges = new List<ChallengeBase>();

                    try
                    {
                        // Entries are read in reply order. The reply's own keys are ignored, and
                        // only the fields inside each value are used.
                        foreach (KeyValuePair<string, JSONNode> pair in result)
                        {
                            string challengeKey = pair.Value["challengeKey"].Value;
                            string icon = pair.Value["icon"].Value;
                            string sceneName = pair.Value["sceneName"].Value;
                            string scriptName = pair.Value["scriptName"].Value;
                            bool onlyPC = pair.Value["onlyPC"].AsBool;
                            int hearts = pair.Value["hearts"].AsInt;
                            int pix = pair.Value["pix"].AsInt;

                            ChallengeBase challenge = new ChallengeBase(challengeKey, icon, sceneName, scriptName,
                                onlyPC,
                                hearts, pix);

                            // A language is added only when both its title and its description key
                            // are present, so a challenge can end up with two, one or no localized
                            // entries.
                            foreach (string lang in new[] { "fr", "en" })
                            {
                                string titleKey = $"title_{lang}";
                                string descKey = $"description_{lang}";

                                if (pair.Value.HasKey(titleKey) && pair.Value.HasKey(descKey))
                                {
                                    ChallengeBase.LocalizedContent content = new ChallengeBase.LocalizedContent
                                    {
                                        Title = pair.Value[titleKey].Value,
                                        Description = pair.Value[descKey].Value
                                    };
                                    challenge.LocalizedContents[lang] = content;
                                }
                            }

                            challenges.Add(challenge);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A parse error stops the loop, but the callback below still runs with the
                        // challenges built before the failure, which may be none.
                        Debug.LogError("Failed to parse data from server. Error: " + ex.Message);
                    }

                    callback(challenges.ToArray());
                });
        }
    }
}
