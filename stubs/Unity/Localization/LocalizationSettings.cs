// Stand-in for Unity Localization's LocalizationSettings, LocalizedStringDatabase and LocalesProvider (UnityEngine.Localization.Settings); reads src/Localization/StringTables.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization.Settings
{
    public class LocalesProvider
    {
        public List<Locale> Locales { get; } = new List<Locale>();

        // Null when no locale has that exact code.
        public Locale GetLocale(string code)
        {
            foreach (var locale in Locales)
                if (locale.Identifier.Code == code) return locale;
            return null;
        }
    }

    public class LocalizedStringDatabase
    {
        // table name -> locale code -> table
        private Dictionary<string, Dictionary<string, StringTable>> _tables;

        public static string DataFile => Path.Combine(AppContext.BaseDirectory, "Localization", "StringTables.json");

        // File layout: { "<table>": { "<key>": { "<locale code>": "<text>", ... }, ... }, ... }
        internal void Load()
        {
            if (_tables != null) return;
            var tables = new Dictionary<string, Dictionary<string, StringTable>>();
            using (var doc = JsonDocument.Parse(File.ReadAllText(DataFile)))
            {
                foreach (var table in doc.RootElement.EnumerateObject())
                {
                    var byLocale = new Dictionary<string, StringTable>();
                    tables[table.Name] = byLocale;
                    foreach (var entry in table.Value.EnumerateObject())
                    {
                        foreach (var text in entry.Value.EnumerateObject())
                        {
                            if (!byLocale.TryGetValue(text.Name, out var stringTable))
                                byLocale[text.Name] = stringTable = new StringTable(table.Name, new LocaleIdentifier(text.Name));
                            stringTable.AddEntry(entry.Name, text.Value.GetString());
                        }
                    }
                }
            }
            _tables = tables;
        }

        // The table for the given locale (the selected one by default); null when there is none.
        public StringTable GetTable(string tableName, Locale locale = null)
        {
            Load();
            locale ??= LocalizationSettings.SelectedLocale;
            if (locale == null || tableName == null) return null;
            if (!_tables.TryGetValue(tableName, out var byLocale)) return null;
            return byLocale.TryGetValue(locale.Identifier.Code, out var table) ? table : null;
        }

        // Null when the table or the entry is missing.
        public string GetLocalizedString(string tableName, string key, params object[] args)
        {
            return GetTable(tableName)?.GetEntry(key)?.GetLocalizedString(args);
        }

        // Looks the text up now, in the selected locale, and completes on the next frame:
        // Succeeded with the text, or Failed when the table or the entry is missing.
        public AsyncOperationHandle<string> GetLocalizedStringAsync(string tableName, string key, params object[] args)
        {
            var text = GetLocalizedString(tableName, key, args);
            var handle = new AsyncOperationHandle<string>();
            Engine.NextFrame(() => handle.Complete(text, text != null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed));
            return handle;
        }
    }

    public class LocalizationSettings
    {
        private static readonly LocalizationSettings Instance = new LocalizationSettings();
        private static AsyncOperationHandle<LocalizationSettings> Initialization;

        private LocalizationSettings() { }

        // Engine.Reset puts the selected locale back (the lead may also call ResetForEngine directly).
        static LocalizationSettings() => Engine.Resetting += ResetForEngine;

        public static LocalizedStringDatabase StringDatabase { get; } = new LocalizedStringDatabase();

        // en-GB then fr-FR.
        public static LocalesProvider AvailableLocales { get; } = CreateLocales();

        // Starts as French, the app's own language.
        private static Locale _selectedLocale = AvailableLocales.GetLocale("fr-FR");

        // Raised when SelectedLocale is set to a different locale.
        public static event Action<Locale> SelectedLocaleChanged;

        public static Locale SelectedLocale
        {
            get => _selectedLocale;
            set
            {
                if (ReferenceEquals(_selectedLocale, value)) return;
                _selectedLocale = value;
                SelectedLocaleChanged?.Invoke(value);
            }
        }

        // Initialization starts on first use and, as in Unity, completes on a later frame; once done it stays done.
        public static AsyncOperationHandle<LocalizationSettings> InitializationOperation
        {
            get
            {
                if (Initialization == null)
                {
                    var handle = Initialization = new AsyncOperationHandle<LocalizationSettings>();
                    StringDatabase.Load();
                    Engine.NextFrame(() => handle.Complete(Instance, AsyncOperationStatus.Succeeded));
                }
                return Initialization;
            }
        }

        private static LocalesProvider CreateLocales()
        {
            var provider = new LocalesProvider();
            provider.Locales.Add(new Locale("en-GB", "English (United Kingdom)"));
            provider.Locales.Add(new Locale("fr-FR", "French (France)"));
            return provider;
        }

        // Called by Engine.Reset: back to the starting locale (no event), handlers cleared, initialization to run again.
        internal static void ResetForEngine()
        {
            SelectedLocaleChanged = null;
            Initialization = null;
            _selectedLocale = AvailableLocales.GetLocale("fr-FR");
        }
    }
}
