/*
 * Loads materials from an asset bundle and moves them onto the game's standard character shader,
 * keeping their colour and main texture. hotpoo is that shader; the visual
 * setup compares materials with it and builds new materials from it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SpartanMod.Modules
{
    public static class Materials
    {
        public static Shader hotpoo = Shader.Find("Hopoo Games/Deferred/Standard");

        // Each bundle material is converted once, however often it is asked for.
        private static readonly Dictionary<Material, Material> converted = new Dictionary<Material, Material>();

        public static Material LoadMaterial(AssetBundle bundle, string materialName)
        {
            Material source = bundle ? bundle.LoadAsset<Material>(materialName) : null;
            if (!source)
            {
                Debug.LogWarning("[Spartan] Material not found: " + materialName);
                return null;
            }
            if (!converted.TryGetValue(source, out Material material))
            {
                material = ConvertToCharacterShader(source);
                converted.Add(source, material);
            }
            return material;
        }

        private static Material ConvertToCharacterShader(Material source)
        {
            if (source.shader == hotpoo)
            {
                return source;
            }
            Material material = new Material(hotpoo);
            material.name = source.name;
            if (source.HasProperty("_Color"))
            {
                material.SetColor("_Color", source.GetColor("_Color"));
            }
            if (source.HasProperty("_MainTex"))
            {
                material.SetTexture("_MainTex", source.GetTexture("_MainTex"));
            }
            return material;
        }
    }
}
