/*
 * Unity UI handlers for the bot menu. Discover and Supervised store MissionTypes entries 0 and 1
 * under the mission-type key and open the missions list, while Production opens the production
 * screen without touching that key.
 */
using UnityEngine;

namespace Bot
{
    public class BotScript : MonoBehaviour
    {
        public void LoadDiscover()
        {
            PlayerPrefs.SetString("lormelin_pxjr_global_missionType", GameUtility.MissionTypes[0]);
            PlayerPrefs.Save();
            
            LoadMissionsList();
        }

        public void LoadSupervised()
        {
            PlayerPrefs.SetString("lormelin_pxjr_global_missionType", GameUtility.MissionTypes[1]);
            PlayerPrefs.Save();
            
            LoadMissionsList();
        }

        /// <summary>
        /// This handler leaves any previously stored mission type in place.
        /// </summary>
        public void LoadProduction()
        {
            GameManager.Instance.LoadScene("PxBotJrProductionScreen");
        }
        
        private static void LoadMissionsList()
        {
            GameManager.Instance.LoadScene("PxBotJrMissionsListScreen");
        }
    }
}
