// Stand-in for Unity Localization's LocalizedString (UnityEngine.Localization): a table name and an entry key.
using System.Collections.Generic;
using UnityEngine.Localization.Settings;

namespace UnityEngine.Localization
{
    [System.Serializable]
    public class LocalizedString
    {
        public string TableReference { get; set; }
        public string TableEntryReference { get; set; }

        // Format arguments applied to the entry's text.
        public IList<object> Arguments { get; set; }

        public LocalizedString() { }

        public LocalizedString(string tableReference, string entryReference)
        {
            TableReference = tableReference;
            TableEntryReference = entryReference;
        }

        public bool IsEmpty => string.IsNullOrEmpty(TableReference) || string.IsNullOrEmpty(TableEntryReference);

        public void SetReference(string table, string entry)
        {
            TableReference = table;
            TableEntryReference = entry;
        }

        // The text in the selected locale, as Unity shows a missing entry when there is none.
        public string GetLocalizedString()
        {
            var args = Arguments == null ? null : new List<object>(Arguments).ToArray();
            return LocalizationSettings.StringDatabase.GetLocalizedString(TableReference, TableEntryReference, args)
                ?? $"No translation found for '{TableEntryReference}' in {TableReference}";
        }
    }
}
