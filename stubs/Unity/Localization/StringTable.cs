// Stand-in for Unity Localization's StringTable and StringTableEntry (UnityEngine.Localization.Tables).
using System.Collections.Generic;

namespace UnityEngine.Localization.Tables
{
    public class StringTableEntry
    {
        public string Key { get; }
        public string Value { get; set; }

        public StringTableEntry(string key, string value) { Key = key; Value = value; }

        // Plain (non-smart) entries are formatted with string.Format when arguments are given.
        public string GetLocalizedString(params object[] args)
        {
            if (args == null || args.Length == 0) return Value;
            return string.Format(Value, args);
        }
    }

    public class StringTable
    {
        private readonly Dictionary<string, StringTableEntry> _entries = new Dictionary<string, StringTableEntry>();

        public string TableCollectionName { get; }
        public LocaleIdentifier LocaleIdentifier { get; }

        /// <summary>
        /// Unity's StringTable is a ScriptableObject made through ScriptableObject.CreateInstance,
        /// whereas this stub is constructed directly with its collection name and locale.
        /// </summary>
        public StringTable(string tableCollectionName, LocaleIdentifier localeIdentifier)
        {
            TableCollectionName = tableCollectionName;
            LocaleIdentifier = localeIdentifier;
        }

        public StringTableEntry AddEntry(string key, string value)
        {
            var entry = new StringTableEntry(key, value);
            _entries[key] = entry;
            return entry;
        }

        // Null when the key is not in the table.
        public StringTableEntry GetEntry(string key)
        {
            return key != null && _entries.TryGetValue(key, out var entry) ? entry : null;
        }
    }
}
