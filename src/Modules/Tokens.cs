/*
 * Builds the display tokens the game gives an achievement registered under an identifier.
 */
namespace SpartanMod.Modules
{
    public static class Tokens
    {
        public static string GetAchievementNameToken(string identifier) => "ACHIEVEMENT_" + identifier.ToUpperInvariant() + "_NAME";

        public static string GetAchievementDescriptionToken(string identifier) => "ACHIEVEMENT_" + identifier.ToUpperInvariant() + "_DESCRIPTION";
    }
}
