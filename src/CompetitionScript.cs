/*
 * Lets UI events call the static competition loader with a scene name.
 */
using UnityEngine;

public class CompetitionScript : MonoBehaviour
{
    public void LoadCompetitionScene(string sceneName)
    {
        GameManager.LoadSceneCompetition(sceneName);
    }
}
