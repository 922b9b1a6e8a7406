/*
 * On start, restores the saved locale index (default 1) and applies it. While one change is still
 * waiting for localization to initialise, further ChangeLocale calls are ignored. SetLocale then
 * selects the locale, saves its index and dims every language button except the one at that index.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

public class LocaleSelector : MonoBehaviour
{
    private bool _active;

    [SerializeField] private Transform[] localButtons;
    
    // Start is called before the first frame update
    void Start()
    {
        var localeId = PlayerPrefs.GetInt(GameUtility.PlayerPrefKeySettings+"locale", 1);
        ChangeLocale(localeId);
    }

    public void ChangeLocale(int localeId)
    {
        // This drops requests made while SetLocale is still running, rather than queueing them.
        if (_active)
            return;

        StartCoroutine(SetLocale(localeId));
    }

    IEnumerator SetLocale(int _localeId)
    {
        _active = true;
        yield return LocalizationSettings.InitializationOperation;

        // An index past the end falls back to 1. For example, with two locales, a saved 5 becomes
        // 1.
        if (_localeId >= LocalizationSettings.AvailableLocales.Locales.Count)
        {
            _localeId = 1;
        }
        
        // Set the selected Locale
        LocalizationSettings.SelectedLocale =
            LocalizationSettings.AvailableLocales.Locales[_localeId];
        
        PlayerPrefs.SetInt(GameUtility.PlayerPrefKeySettings+"locale", _localeId);

        for (int i = 0; i < localButtons.Length; i++)
        {
            var img = localButtons[i].GetComponent<Image>();
            if (img != null)
            {
                // Button i stands for locale i. The selected one gets alpha 1 and the others 0.5,
                // with RGB kept unchanged.
                img.color = new Color(img.color.r, img.color.g, img.color.b, i == _localeId ? 1f : 0.5f);
            }
        }

        _active = false;
    }
}
