/*
 * Creates skin definitions for a character model from its renderer infos.
 */
using RoR2;
using UnityEngine;

namespace SpartanMod.Modules
{
    public static class Skins
    {
        /// <summary>
        /// A skin with every other field left at its default; unlockableDef gates it when set.
        /// </summary>
        public static SkinDef CreateSkinDef(string skinName, Sprite skinIcon, CharacterModel.RendererInfo[] rendererInfos,
            GameObject root, UnlockableDef unlockableDef = null)
        {
            SkinDef skinDef = ScriptableObject.CreateInstance<SkinDef>();
            skinDef.name = skinName;
            skinDef.nameToken = skinName;
            skinDef.icon = skinIcon;
            skinDef.rendererInfos = rendererInfos;
            skinDef.rootObject = root;
            skinDef.unlockableDef = unlockableDef;
            return skinDef;
        }
    }
}
