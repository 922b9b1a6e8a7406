using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

/// <summary>
/// Helper class pour gérer la localisation des chaînes de caractères
/// </summary>
public static class LocalizationHelper
{
    /// <summary>
    /// Obtient une chaîne localisée de manière asynchrone
    /// </summary>
    /// <param name="tableName">Nom de la table de strings (ex: "UI", "Quiz", etc.)</param>
    /// <param name="key">Clé de la chaîne dans la table</param>
    /// <param name="onComplete">Callback appelé avec la chaîne localisée</param>
    public static void GetStringAsync(string tableName, string key, System.Action<string> onComplete)
    {
        // The callback runs when the operation finishes, possibly in a later frame, so callers
        // must not expect the result right away.
        var stringOperation = LocalizationSettings.StringDatabase.GetLocalizedStringAsync(tableName, key);
        stringOperation.Completed += (AsyncOperationHandle<string> op) =>
        {
            if (op.Status == AsyncOperationStatus.Succeeded)
            {
                onComplete?.Invoke(op.Result);
            }
            else
            {
                Debug.LogWarning($"Failed to load localized string: {tableName}.{key}");
                // On failure the key is returned in brackets, e.g. "[welcome]", so missing text
                // shows up in the UI.
                onComplete?.Invoke($"[{key}]"); // Fallback
            }
        };
    }

    /// <summary>
    /// Obtient une chaîne localisée avec formatage de chaîne
    /// </summary>
    /// <param name="tableName">Nom de la table de strings</param>
    /// <param name="key">Clé de la chaîne dans la table</param>
    /// <param name="onComplete">Callback appelé avec la chaîne localisée</param>
    /// <param name="args">Arguments pour le formatage de chaîne</param>
    public static void GetFormattedStringAsync(string tableName, string key, System.Action<string> onComplete, params object[] args)
    {
        GetStringAsync(tableName, key, (string result) =>
        {
            try
            {
                // If the arguments do not match the placeholders, the unformatted string is
                // returned and no exception escapes.
                string formattedResult = string.Format(result, args);
                onComplete?.Invoke(formattedResult);
            }
            catch (System.FormatException)
            {
                Debug.LogWarning($"Format error for: {tableName}.{key}");
                onComplete?.Invoke(result); // Return unformatted string
            }
        });
    }

    /// <summary>
    /// Obtient une chaîne localisée de manière synchrone (à utiliser avec précaution)
    /// </summary>
    /// <param name="tableName">Nom de la table de strings</param>
    /// <param name="key">Clé de la chaîne dans la table</param>
    /// <returns>Chaîne localisée ou placeholder si non trouvée</returns>
    public static string GetStringSync(string tableName, string key)
    {
        // Does not wait for initialization; failures of any kind come back as "[key]" instead of
        // throwing.
        try
        {
            var table = LocalizationSettings.StringDatabase.GetTable(tableName);
            if (table == null)
            {
                Debug.LogWarning($"Table '{tableName}' not found");
                return $"[{key}]";
            }

            var entry = table.GetEntry(key);
            if (entry == null)
            {
                Debug.LogWarning($"Entry '{key}' not found in table '{tableName}'");
                return $"[{key}]";
            }

            return entry.GetLocalizedString();
        }
        catch (System.Exception e)
        {
            Debug.LogWarning($"Error getting localized string: {tableName}.{key} - {e.Message}");
            return $"[{key}]";
        }
    }

    /// <summary>
    /// Change la locale actuelle
    /// </summary>
    /// <param name="localeCode">Code de la locale (ex: "fr", "en", "es")</param>
    public static void ChangeLocale(string localeCode)
    {
        // A code that is not found leaves the current locale unchanged.
        var locale = LocalizationSettings.AvailableLocales.GetLocale(localeCode);
        if (locale != null)
        {
            LocalizationSettings.SelectedLocale = locale;
            Debug.Log($"Locale changed to: {localeCode}");
        }
        else
        {
            Debug.LogError($"Locale '{localeCode}' not found");
        }
    }

    /// <summary>
    /// Change la locale actuelle par index
    /// </summary>
    /// <param name="localeIndex">Index de la locale</param>
    public static void ChangeLocaleByIndex(int localeIndex)
    {
        // Indexes outside the range are logged and ignored, unlike LocaleSelector, which resets
        // them to 1.
        if (localeIndex >= 0 && localeIndex < LocalizationSettings.AvailableLocales.Locales.Count)
        {
            LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.Locales[localeIndex];
            Debug.Log($"Locale changed to index: {localeIndex}");
        }
        else
        {
            Debug.LogError($"Invalid locale index: {localeIndex}");
        }
    }

    /// <summary>
    /// Obtient le code de la locale actuelle
    /// </summary>
    /// <returns>Code de la locale actuelle</returns>
    public static string GetCurrentLocaleCode()
    {
        // Returns "unknown" while no locale is selected.
        return LocalizationSettings.SelectedLocale?.Identifier.Code ?? "unknown";
    }

    /// <summary>
    /// Obtient le code de langue à partir d'un code de locale
    /// </summary>
    /// <param name="localeCode">Code de locale (ex: "fr-FR", "en-US")</param>
    /// <returns>Code de langue (ex: "fr", "en")</returns>
    public static string GetLanguageCode(string localeCode)
    {
        if (string.IsNullOrEmpty(localeCode))
            return "fr"; // Default to French

        // Split by '-' and take first part
        return localeCode.Split('-')[0].ToLower();
    }

    /// <summary>
    /// Obtient le code de langue de la locale actuelle
    /// </summary>
    /// <returns>Code de langue actuelle</returns>
    public static string GetCurrentLanguageCode()
    {
        return GetLanguageCode(GetCurrentLocaleCode());
    }

    /// <summary>
    /// Attend que la localisation soit prête
    /// </summary>
    /// <returns>Coroutine à yield</returns>
    public static System.Collections.IEnumerator WaitForLocalizationReady()
    {
        yield return LocalizationSettings.InitializationOperation;
    }

    /// <summary>
    /// Vérifie si la localisation est prête
    /// </summary>
    /// <returns>True si la localisation est initialisée</returns>
    public static bool IsReady()
    {
        // False until the async initialization finishes; GetStringSync may fail before that.
        return LocalizationSettings.InitializationOperation.IsDone;
    }
}
