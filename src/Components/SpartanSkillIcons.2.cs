/*
 * Loads embedded PNG skill icons by name, turns them into sprites and caches them per name. A null
 * cache entry records a failed load, so that name returns the fallback from then on without
 * another attempt.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SpartanMod.Survivors.Spartan.Components
{
    internal static class SpartanSkillIcons
    {
        static readonly Dictionary<string, Sprite> icons = new Dictionary<string, Sprite>();

        internal static Sprite Get(string name, Sprite fallback)
        {
            // A cached null returns the fallback, so a missing icon is looked up only once.
            if (icons.TryGetValue(name, out Sprite cached)) return cached ? cached : fallback;
            Texture2D texture = null;
            try
            {
                using (var stream = typeof(SpartanSkillIcons).Assembly.GetManifestResourceStream(
                    "Spartan.SkillIcons." + name + ".png"))
                {
                    if (stream == null) throw new InvalidOperationException("Missing embedded icon: " + name);
                    using (var memory = new MemoryStream())
                    {
                        stream.CopyTo(memory);
                        texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                        if (!ImageConversion.LoadImage(texture, memory.ToArray(), true))
                            throw new InvalidOperationException("Could not decode icon: " + name);
                    }
                }
                // The "SpartanIcon-" + name texture name is also given to the sprite, and the
                // skill summary hook matches strips by that sprite name.
                texture.name = "SpartanIcon-" + name;
                texture.wrapMode = TextureWrapMode.Clamp;
                texture.filterMode = FilterMode.Bilinear;
                // The sprite covers the whole texture, with a center pivot and 100 pixels per
                // unit.
                Sprite sprite = Sprite.Create(texture,
                    new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f);
                sprite.name = texture.name;
                icons[name] = sprite;
                Debug.Log("[Spartan Icons] Loaded " + name);
                return sprite;
            }
            catch (Exception e)
            {
                // The texture is destroyed on failure so only the null marker is kept.
                if (texture) UnityEngine.Object.Destroy(texture);
                icons[name] = null;
                Debug.LogWarning("[Spartan Icons] Keeping original icon: " + e.Message);
                return fallback;
            }
        }
    }
}
