// Stand-in for the game's hook assembly (On.*): the hook point of the character select strip rebuild.
using UnityEngine;

namespace On.RoR2.UI
{
    public static partial class CharacterSelectController
    {
        public delegate void orig_RebuildStrip(global::RoR2.UI.CharacterSelectController self, RectTransform skillStrip,
            global::RoR2.UI.CharacterSelectController.StripDisplayData stripDisplayData);

        public delegate void hook_RebuildStrip(orig_RebuildStrip orig, global::RoR2.UI.CharacterSelectController self,
            RectTransform skillStrip, global::RoR2.UI.CharacterSelectController.StripDisplayData stripDisplayData);

        public static event hook_RebuildStrip RebuildStrip;

        // Runs the subscribed hooks (last subscribed outermost) around the original method.
        internal static void InvokeRebuildStrip(orig_RebuildStrip original, global::RoR2.UI.CharacterSelectController self,
            RectTransform skillStrip, global::RoR2.UI.CharacterSelectController.StripDisplayData data)
        {
            orig_RebuildStrip chain = original;
            if (RebuildStrip != null)
            {
                foreach (hook_RebuildStrip hook in RebuildStrip.GetInvocationList())
                {
                    orig_RebuildStrip next = chain;
                    chain = (s, strip, d) => hook(next, s, strip, d);
                }
            }
            chain(self, skillStrip, data);
        }
    }
}
