/*
 * Creates and registers the Spartan's buffs. The armor buff does not stack; the survivor's stat
 * hook turns it into 300 armor. Its icon comes from the bundle only when the bundle holds a
 * sprite named as a buff icon.
 */
using RoR2;
using System.Linq;
using UnityEngine;

namespace SpartanMod.Survivors.Spartan
{
    public static class SpartanBuffs
    {
        public static BuffDef armorBuff;

        public static void Init(AssetBundle bundle)
        {
            if (armorBuff)
            {
                return;
            }
            Sprite icon = bundle ? bundle.LoadAllAssets<Sprite>().FirstOrDefault(s => s.name.ToLowerInvariant().Contains("buff")) : null;
            armorBuff = CreateBuff("SpartanArmorBuff", icon, Color.white, false, false);
        }

        private static BuffDef CreateBuff(string buffName, Sprite icon, Color color, bool canStack, bool isDebuff)
        {
            BuffDef buffDef = ScriptableObject.CreateInstance<BuffDef>();
            buffDef.name = buffName;
            buffDef.iconSprite = icon;
            buffDef.buffColor = color;
            buffDef.canStack = canStack;
            buffDef.isDebuff = isDebuff;
            Modules.Content.AddBuffDef(buffDef);
            return buffDef;
        }
    }
}
