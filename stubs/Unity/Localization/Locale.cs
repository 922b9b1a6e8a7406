// Stand-in for Unity Localization's Locale and LocaleIdentifier (UnityEngine.Localization).
namespace UnityEngine.Localization
{
    public struct LocaleIdentifier
    {
        public string Code { get; }
        public LocaleIdentifier(string code) { Code = code; }
        public override string ToString() => Code;
    }

    public class Locale
    {
        public LocaleIdentifier Identifier { get; }
        public string LocaleName { get; }

        /// <summary>
        /// Unity creates locales through Locale.CreateLocale, whereas this stub is built directly
        /// from a code and a display name.
        /// </summary>
        public Locale(string code, string name)
        {
            Identifier = new LocaleIdentifier(code);
            LocaleName = name;
        }

        public override string ToString() => $"{LocaleName} ({Identifier.Code})";
    }
}
