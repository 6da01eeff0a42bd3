/*
 * Lists the languages and converts each one to a two-letter code used in folder and file names,
 * and to display names in Japanese and English. Default and Envea have no code or name, so every
 * converter here returns null for them.
 */
namespace DalraDor.Localize
{
    public enum LanguageType
    {
        Default,
        JP,
        EN,
        CN,   // 簡体字
        TW,   // 繁体字
        Envea,  // 文字コードなし（ToText は null）、パス表・シーンテキストの対象外
    }

    public static class LanguageTypeExtension
    {
        private const string typeJP = "JP";
        private const string typeEN = "EN";
        private const string typeCN = "CN";
        private const string typeTW = "TW";

        public static string ToText(this LanguageType type)
        {
            return type switch
            {
                LanguageType.JP => typeJP,
                LanguageType.EN => typeEN,
                LanguageType.CN => typeCN,
                LanguageType.TW => typeTW,
                _ => null,
            };
        }

        /// <summary>
        /// The match is exact and case-sensitive: "EN" gives EN, while "en" or "Default" gives
        /// null.
        /// </summary>
        public static LanguageType? FromText(string text)
        {
            return text switch
            {
                typeJP => LanguageType.JP,
                typeEN => LanguageType.EN,
                typeCN => LanguageType.CN,
                typeTW => LanguageType.TW,
                _ => null,
            };
        }

        public static string ToJapaneseName(this LanguageType type)
        {
            return type switch
            {
                LanguageType.JP => "日本語",
                LanguageType.EN => "英語",
                LanguageType.CN => "中国語（簡体字）",
                LanguageType.TW => "台湾華語（繁体字）",
                _ => null,
            };
        }

        public static string ToEnglishName(this LanguageType type)
        {
            return type switch
            {
                LanguageType.JP => "Japanese",
                LanguageType.EN => "English",
                LanguageType.CN => "Simplified Chinese",
                LanguageType.TW => "Traditional Chinese",
                _ => null,
            };
        }
    }
}
