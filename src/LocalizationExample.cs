using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using TMPro;

/// <summary>
/// Exemple d'utilisation du système de localisation
/// Ce script montre les deux méthodes principales de localisation
/// </summary>
public class LocalizationExample : MonoBehaviour
{
    /// <summary>
    /// Demonstrates declarative, async, formatted and synchronous lookups through
    /// LocalizationHelper.
    /// </summary>
    [Header("Example 1: Declarative Localization (Recommended for UI)")]
    [Tooltip("This component automatically updates text when locale changes")]
    public LocalizeStringEvent localizeStringEvent;

    [Header("Example 2: Programmatic Localization")]
    public TextMeshProUGUI programmaticText;

    void Start()
    {
        // === Méthode 1: Déclarative avec LocalizeStringEvent (RECOMMANDÉE) ===
        // Cette méthode met à jour automatiquement le texte quand la locale change
        // Setup existant : LocalizeStringEvent component
        if (localizeStringEvent != null)
        {
                // After changing the reference in code, the text is refreshed explicitly.
                localizeStringEvent.StringReference.SetReference("UI", "btn_play");
    
    // RefreshString OBLIGATOIRE pour forcer le rafraîchissement
    localizeStringEvent.RefreshString();
        }

        // === Méthode 2: Programmatique avec async ===
        // Cette méthode récupère la chaîne de manière asynchrone
        if (programmaticText != null)
        {
            LocalizationHelper.GetStringAsync("UI", "welcome", (string localizedString) =>
            {
                programmaticText.text = localizedString;
            });
        }

        // === Exemple avec formatage des chaînes ===
        // Pour des chaînes avec des paramètres dynamiques
        LocalizationHelper.GetFormattedStringAsync("Quiz", "quiz_score", (string formattedString) =>
        {
            // 42 fills placeholder {0} in the quiz_score entry.
            Debug.Log(formattedString);
        }, 42);

        // === Exemple synchrone ===
        string loginText = LocalizationHelper.GetStringSync("Auth", "auth_login");
        Debug.Log("Login button text: " + loginText);
    }

    // Méthode publique pour changer la langue via UI Button
    public void SwitchToEnglish()
    {
        // The codes must match the identifiers of the available locales, or ChangeLocale logs an
        // error and leaves the locale unchanged.
        LocalizationHelper.ChangeLocale("en-GB");
        RefreshProgrammaticText();
    }

    public void SwitchToFrench()
    {
        LocalizationHelper.ChangeLocale("fr-FR");
        RefreshProgrammaticText();
    }

    // Méthode pour basculer entre les langues
    public void ToggleLanguage()
    {
        // Any locale other than en-GB, including "unknown", switches to English.
        string currentLocale = LocalizationHelper.GetCurrentLocaleCode();
        if (currentLocale == "en-GB")
        {
            SwitchToFrench();
        }
        else
        {
            SwitchToEnglish();
        }
    }

    // Rafraîchir le texte programmatique après changement de locale
    private void RefreshProgrammaticText()
    {
        // The async text does not follow locale changes by itself, so it is fetched again after
        // each switch.
        if (programmaticText != null)
        {
            LocalizationHelper.GetStringAsync("UI", "welcome", (string localizedString) =>
            {
                programmaticText.text = localizedString;
            });
        }
    }
}
