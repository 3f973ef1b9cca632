/*
 * Base of every character the mod defines. Initialize makes the instance reachable through the
 * static instance field, loads the character's asset bundle from the plug-in's AssetBundles
 * folder, and then runs InitializeCharacter, which the subclasses fill in.
 */
using SpartanMod.Modules;
using UnityEngine;

namespace SpartanMod.Modules.Characters
{
    public abstract class CharacterBase<T> where T : CharacterBase<T>, new()
    {
        public static T instance;

        public abstract string assetBundleName { get; }
        public abstract AssetBundle assetBundle { get; protected set; }
        public abstract string bodyName { get; }

        /// <summary>
        /// Without its bundle the character cannot be built, so setup stops with an error.
        /// </summary>
        public virtual void Initialize()
        {
            instance = this as T;
            assetBundle = Asset.LoadAssetBundle(assetBundleName);
            if (!assetBundle)
            {
                Debug.LogError("[Spartan] " + bodyName + " not set up: asset bundle " + assetBundleName + " could not be loaded.");
                return;
            }
            InitializeCharacter();
        }

        public abstract void InitializeCharacter();
    }
}
