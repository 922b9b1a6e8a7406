/*
 * Lets a teacher switch the active grade: students get an error notification, otherwise the grade
 * is saved and the scene reloads.
 */
using UnityEngine;

public class ActiveGrade : MonoBehaviour
{
    public void SetActiveGrade(int grade)
    {
        if (GameManager.IsStudent())
        {
            Notification.Show("Seuls les enseignants peuvent changer de classe.", NotificationType.Error);
            return;
        }

        PlayerPrefs.SetInt("lormelin_pxjr_global_activeGrade", grade);
        PlayerPrefs.Save();
        GameManager.ReloadScene();
    }
}
