/*
 * Binds the Spartan's config entries on the plug-in's config file during setup, so the file holds
 * them, with their defaults, from the first start. The visual setup binds the same model toggle
 * again when it runs and gets this entry back.
 */
using BepInEx.Configuration;

namespace SpartanMod.Survivors.Spartan
{
    public static class SpartanConfig
    {
        public static ConfigEntry<bool> enableSpartanModel;

        public static void Init()
        {
            enableSpartanModel = SpartanPlugin.instance.Config.Bind("Visual Test", "Enable Spartan model", true,
                "Use the first custom Spartan model. Disable to return to the tutorial visuals.");
        }
    }
}
