// Stand-in for Unity Localization's LocalizeStringEvent component (UnityEngine.Localization.Components).
using TMPro;
using UnityEngine.Events;
using UnityEngine.Localization.Settings;

namespace UnityEngine.Localization.Components
{
    public class LocalizeStringEvent : MonoBehaviour
    {
        [SerializeField] private LocalizedString m_StringReference = new LocalizedString();
        [SerializeField] private UnityEvent<string> m_UpdateString = new UnityEvent<string>();

        public LocalizedString StringReference
        {
            get => m_StringReference;
            set => m_StringReference = value;
        }

        public UnityEvent<string> OnUpdateString
        {
            get => m_UpdateString;
            set => m_UpdateString = value;
        }

        // While enabled, the text follows the selected locale.
        private void OnEnable()
        {
            LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
            if (m_StringReference != null && !m_StringReference.IsEmpty)
                RefreshString();
        }

        private void OnDisable()
        {
            LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
        }

        private void OnLocaleChanged(Locale locale)
        {
            if (m_StringReference != null && !m_StringReference.IsEmpty)
                RefreshString();
        }

        // Looks the text up in the selected locale and hands it to OnUpdateString; with no listener
        // there, the TMP_Text on the same GameObject gets it.
        public void RefreshString()
        {
            if (m_StringReference == null) return;
            var text = m_StringReference.GetLocalizedString();
            if (m_UpdateString != null && m_UpdateString.ListenerCount > 0)
                m_UpdateString.Invoke(text);
            else
            {
                var label = GetComponent<TMP_Text>();
                if (label != null) label.text = text;
            }
        }
    }
}
