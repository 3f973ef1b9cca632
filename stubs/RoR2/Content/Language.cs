// Stand-in for the game (RoR2): the language table (English only) that turns display tokens into text.
using System.Collections.Generic;

namespace RoR2
{
    // To add a string (e.g. from the mod's own language module):
    //     RoR2.Language.english.SetStringByToken(token, text);   or   RoR2.Language.AddString(token, text);
    // RoR2.Language.GetString(token) then returns the text (the token itself when it is missing).
    public partial class Language
    {
        public static readonly Language english = new Language("en");
        public static Language currentLanguage => english;

        public readonly string name;
        private readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public Language(string name)
        {
            this.name = name;
        }

        public void SetStringByToken(string token, string localizedString)
        {
            if (token != null)
            {
                strings[token] = localizedString;
            }
        }

        public string GetLocalizedStringByToken(string token)
        {
            if (token == null)
            {
                return "";
            }
            return strings.TryGetValue(token, out string text) ? text : token;
        }

        public static void AddString(string token, string text) => english.SetStringByToken(token, text);

        public static string GetString(string token) => currentLanguage.GetLocalizedStringByToken(token);

        public static string GetString(string token, string language) => english.GetLocalizedStringByToken(token);

        // The game's own strings used by the host (stand-in only).
        static Language()
        {
            var game = new Dictionary<string, string>
            {
                { "DEFAULT_SKIN", "Default" },
                { "KEYWORD_AGILE", "<style=cKeywordName>Agile</style><style=cSub>The skill can be used while sprinting.</style>" },
                { "COMMANDO_BODY_NAME", "Commando" },
                { "COMMANDO_BODY_SUBTITLE", "Soldier of Fortune" },
                { "COMMANDO_DESCRIPTION", "The Commando is a highly mobile soldier." },
                { "LEMURIAN_BODY_NAME", "Lemurian" },
                { "DIFFICULTY_EASY_NAME", "Drizzle" },
                { "DIFFICULTY_NORMAL_NAME", "Rainstorm" },
                { "DIFFICULTY_HARD_NAME", "Monsoon" },
                { "GAME_RESULT_WON", "Victory" },
                { "GAME_RESULT_LOST", "Defeat" },
                { "GAME_RESULT_UNKNOWN", "Obliterated" },
            };
            foreach (var pair in game)
            {
                english.SetStringByToken(pair.Key, pair.Value);
            }
        }
    }
}
