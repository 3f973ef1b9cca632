/*
 * Turns embedded PNGs, one per ability name, into sprites and caches them by name. A failure
 * caches null, so that name is never loaded again and the fallback is returned every time.
 * Textures and sprites are named SpartanIcon- followed by the ability name, and
 * SpartanSkillSummaries matches those names to choose its text, so renaming affects both.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SpartanMod.Survivors.Spartan.Components
{
    /// <summary>
    /// Decodes one embedded PNG per Spartan ability. Any resource, allocation or
    /// decode failure leaves the prefab's original icon untouched.
    /// </summary>
    internal static class SpartanSkillIcons
    {
        /// <summary>
        /// A null value marks a name whose load failed.
        /// </summary>
        private static readonly Dictionary<string, Sprite> icons = new Dictionary<string, Sprite>();

        internal static Sprite Get(string name, Sprite fallback)
        {
            if (icons.TryGetValue(name, out Sprite existing))
            {
                // Unity's null test also treats a destroyed sprite as missing.
                return existing ? existing : fallback;
            }
            Texture2D texture = null;
            try
            {
                using (Stream stream = typeof(SpartanSkillIcons).Assembly
                    .GetManifestResourceStream("Spartan.SkillIcons." + name + ".png"))
                {
                    if (stream == null)
                    {
                        throw new System.InvalidOperationException("Missing embedded icon: " + name);
                    }
                    using (MemoryStream bytes = new MemoryStream())
                    {
                        stream.CopyTo(bytes);
                        texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                        if (!texture.LoadImage(bytes.ToArray(), true))
                        {
                            throw new System.InvalidOperationException("Could not decode icon: " + name);
                        }
                    }
                }
                texture.name = "SpartanIcon-" + name;
                texture.wrapMode = TextureWrapMode.Clamp;
                texture.filterMode = FilterMode.Bilinear;
                Sprite sprite = Sprite.Create(texture,
                    new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f);
                sprite.name = texture.name;
                icons[name] = sprite;
                UnityEngine.Debug.Log("[Spartan Icons] Loaded " + name);
                return sprite;
            }
            catch (System.Exception exception)
            {
                if (texture)
                {
                    Object.Destroy(texture);
                }
                // Records the failure so later calls skip loading.
                icons[name] = null;
                UnityEngine.Debug.LogWarning("[Spartan Icons] Keeping original icon: " + exception.Message);
                return fallback;
            }
        }
    }
}
