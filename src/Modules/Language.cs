/*
 * Registers the mod's display text under its tokens in the game's English language table, so the
 * game's token lookup returns it.
 */
namespace SpartanMod.Modules
{
    public static class Language
    {
        public static void Add(string token, string text)
        {
            RoR2.Language.english.SetStringByToken(token, text);
        }
    }
}
