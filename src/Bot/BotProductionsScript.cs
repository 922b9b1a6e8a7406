/*
 * Unity UI handlers for three production buttons. Each one stores a different entry of
 * GameUtility.MissionTypes (indices 2, 3 and 4) under the shared mission-type PlayerPrefs key,
 * then opens the productions list scene.
 */
using UnityEngine;

namespace Bot
{
    public class BotProductionsScript : MonoBehaviour
    {
        public void LoadProduction1()
        {
            PlayerPrefs.SetString("lormelin_pxjr_global_missionType", GameUtility.MissionTypes[2]);
            // Save flushes the PlayerPrefs write to disk before the scene change starts.
            PlayerPrefs.Save();
            
            LoadMissionsList();
        }

        public void LoadProduction2()
        {
            PlayerPrefs.SetString("lormelin_pxjr_global_missionType", GameUtility.MissionTypes[3]);
            PlayerPrefs.Save();
            
            LoadMissionsList();
        }

        public void LoadProduction3()
        {
            PlayerPrefs.SetString("lormelin_pxjr_global_missionType", GameUtility.MissionTypes[4]);
            PlayerPrefs.Save();
            
            LoadMissionsList();
        }

        /// <summary>
        /// All three handlers open this same scene, so they differ only in the mission type they
        /// store.
        /// </summary>
        private static void LoadMissionsList()
        {
            GameManager.Instance.LoadScene("PxBotJrProductionsListScreen");
        }
        
    }
}
