/*
 * Shows a short message on one shared notification object, creating it from a Resources prefab the
 * first time. It then applies an optional panel width, picks background and text colours by
 * severity, sets the text and triggers the LeanPulse animation.
 */
using Lean.Gui;
using UnityEngine;
using UnityEngine.UI;

public static class Notification
{
    public static void Show(string message, NotificationType type = NotificationType.Info, float width = 0f)
    {
        GameObject notificationInstance = GameObject.Find("Notification_LeanPulse");
        if (notificationInstance == null)
        {
            // The prefab must create an object named Notification_LeanPulse with Panel,
            // Panel/Background and Panel/NotificationText children, because everything below finds
            // them by name right after instantiation.
            Object.Instantiate(Resources.Load<GameObject>("Prefabs/Notification_lormelin"), new Vector3(0, 0, 0), Quaternion.identity);
            notificationInstance = GameObject.Find("Notification_LeanPulse");
        }

        // A width of 0 or less keeps the panel's current size; a positive width also sets the
        // height to 60.
        if (width > 0)
        {
            notificationInstance.transform.Find("Panel").GetComponent<RectTransform>().sizeDelta = new Vector2(width, 60);
        }

        Transform textTransform = notificationInstance.transform.Find("Panel").Find("NotificationText");
        Image background = notificationInstance.transform.Find("Panel").Find("Background").GetComponent<Image>();
        Text notificationUIText = textTransform.GetComponent<Text>();

        background.color = type switch
        {
            NotificationType.Success => new Color(0.2f, 0.8f, 0.2f, 1f),
            NotificationType.Info => new Color(0.4f, 0.6f, 1.0f, 1f),
            NotificationType.Warning => new Color(0.8f, 0.8f, 0.2f, 1f),
            NotificationType.Error => new Color(0.8f, 0.2f, 0.2f, 1f),
            _ => new Color(1f, 1f, 1f, 1f),
        };

        // Text is black on every background except the red Error one, where it is white for
        // contrast.
        notificationUIText.color = type switch
        {
            NotificationType.Success => new Color(0f, 0f, 0f, 1f),
            NotificationType.Info => new Color(0f, 0f, 0f, 1f),
            NotificationType.Warning => new Color(0f, 0f, 0f, 1f),
            NotificationType.Error => new Color(1f, 1f, 1f, 1f),
            _ => new Color(0f, 0f, 0f, 1f),
        };

        notificationUIText.text = message;
        notificationInstance.GetComponent<LeanPulse>().Pulse();
    }
}
