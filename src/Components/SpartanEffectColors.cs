/*
 * Turns every colour in an effect prefab gold: material colour properties, the _RemapTex colour
 * ramp, decal materials found by type name, and particle start, lifetime and speed colours. Each
 * conversion keeps a colour's brightest channel as its brightness and fixes green and blue as
 * ratios of it. Apply writes new material copies onto the effect's renderers and decals, so the
 * source materials are never edited. It runs over children whether active or not.
 */
using UnityEngine;

namespace SpartanMod.Survivors.Spartan.Components
{
    /// <summary>
    /// Converts imported color values to Spartan gold, keeping each color's
    /// brightest channel as its intensity and its original alpha.
    /// </summary>
    internal static class SpartanEffectColors
    {
        private static Color Gold(Color color)
        {
            // Example: (0.2, 0.9, 0.5, alpha 0.3) has a maximum of 0.9, giving (0.9, 0.648, 0.144,
            // 0.3). Hue is discarded and black stays black.
            float luminance = Mathf.Max(color.r, Mathf.Max(color.g, color.b));
            return new Color(luminance, luminance * 0.72f, luminance * 0.16f, color.a);
        }

        private static Gradient Gold(Gradient source)
        {
            // colorKeys returns a copy; the edited keys go into a new gradient that keeps the
            // source's alpha keys and blend mode.
            GradientColorKey[] keys = source.colorKeys;
            for (int i = 0; i < keys.Length; i++)
            {
                keys[i].color = Gold(keys[i].color);
            }
            Gradient gradient = new Gradient();
            gradient.SetKeys(keys, source.alphaKeys);
            gradient.mode = source.mode;
            return gradient;
        }

        private static ParticleSystem.MinMaxGradient Gold(ParticleSystem.MinMaxGradient source)
        {
            switch (source.mode)
            {
                case ParticleSystemGradientMode.Color:
                    return new ParticleSystem.MinMaxGradient(Gold(source.color));
                case ParticleSystemGradientMode.TwoColors:
                    return new ParticleSystem.MinMaxGradient(Gold(source.colorMin), Gold(source.colorMax));
                case ParticleSystemGradientMode.TwoGradients:
                    return new ParticleSystem.MinMaxGradient(Gold(source.gradientMin), Gold(source.gradientMax));
                // Covers the Gradient and RandomColor modes, which both read the gradient. The
                // mode is set back because the single-gradient constructor sets it to Gradient.
                default:
                    return new ParticleSystem.MinMaxGradient(Gold(source.gradient))
                    {
                        mode = source.mode
                    };
            }
        }

        // Reads the _RemapTex ramp back through a temporary render texture and
        // returns a recoloured copy for the cloned material.
        private static Texture2D GoldRamp(Texture source)
        {
            // Returns null when there is no graphics device, and the caller then keeps the
            // original ramp.
            if (!source || SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null)
            {
                return null;
            }

            RenderTexture previous = RenderTexture.active;
            // The source may not be readable on the CPU, so it is blitted on the GPU into a
            // temporary render texture and read back with ReadPixels. The Linear setting here and
            // on the new texture keeps the values from being converted.
            RenderTexture temporary = RenderTexture.GetTemporary(source.width, source.height,
                0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
            try
            {
                Graphics.Blit(source, temporary);
                RenderTexture.active = temporary;
                Texture2D ramp = new Texture2D(source.width, source.height, TextureFormat.RGBA32, false, true);
                ramp.ReadPixels(new Rect(0f, 0f, source.width, source.height), 0, 0);
                ramp.Apply();

                Color[] pixels = ramp.GetPixels();
                for (int i = 0; i < pixels.Length; i++)
                {
                    pixels[i] = Gold(pixels[i]);
                }
                ramp.SetPixels(pixels);
                ramp.wrapMode = source.wrapMode;
                ramp.filterMode = source.filterMode;
                ramp.name = source.name + " Spartan Gold";
                ramp.Apply();
                return ramp;
            }
            finally
            {
                // Runs even if reading fails: the previous active render texture is restored and
                // the temporary one released.
                RenderTexture.active = previous;
                RenderTexture.ReleaseTemporary(temporary);
            }
        }

        public static void Apply(GameObject effect)
        {
            foreach (Renderer renderer in effect.GetComponentsInChildren<Renderer>(true))
            {
                // sharedMaterials returns an array copy; the entries are replaced and the whole
                // array is assigned back below.
                Material[] materials = renderer.sharedMaterials;
                for (int i = 0; i < materials.Length; i++)
                {
                    if (!materials[i])
                    {
                        // Empty material slots stay empty.
                        continue;
                    }
                    Material material = new Material(materials[i]);
                    material.name = materials[i].name + " Spartan Gold";
                    foreach (string name in new[] { "_Color", "_TintColor", "_EmColor", "_EmissionColor", "_RimColor" })
                    {
                        if (material.HasProperty(name))
                        {
                            material.SetColor(name, Gold(material.GetColor(name)));
                        }
                    }
                    if (material.HasProperty("_RemapTex"))
                    {
                        // When no ramp is produced, the copied material keeps the original ramp.
                        Texture2D ramp = GoldRamp(material.GetTexture("_RemapTex"));
                        if (ramp)
                        {
                            material.SetTexture("_RemapTex", ramp);
                        }
                    }
                    materials[i] = material;
                }
                renderer.sharedMaterials = materials;
            }

            // Decal components are addressed by type name and their material
            // field through reflection.
            foreach (MonoBehaviour component in effect.GetComponentsInChildren<MonoBehaviour>(true))
            {
                // Any other component type is skipped, and so is a decal with no Material field or
                // a null value.
                if (!component || component.GetType().FullName != "ThreeEyedGames.Decal")
                {
                    continue;
                }
                System.Reflection.FieldInfo materialField = component.GetType().GetField("Material",
                    System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic |
                    System.Reflection.BindingFlags.Instance);
                Material original = materialField != null ? materialField.GetValue(component) as Material : null;
                if (!original)
                {
                    continue;
                }
                Material material = new Material(original);
                material.name = original.name + " Spartan Gold Decal";
                foreach (string name in new[] { "_Color", "_TintColor", "_EmColor", "_EmissionColor", "_RimColor" })
                {
                    if (material.HasProperty(name))
                    {
                        material.SetColor(name, Gold(material.GetColor(name)));
                    }
                }
                if (material.HasProperty("_RemapTex"))
                {
                    Texture2D ramp = GoldRamp(material.GetTexture("_RemapTex"));
                    if (ramp)
                    {
                        material.SetTexture("_RemapTex", ramp);
                    }
                }
                // The gold copy goes back into the decal's field, which leaves the original
                // material unchanged.
                materialField.SetValue(component, material);
                UnityEngine.Debug.Log("[Spartan Visual] Recolored projected decal: " + material.name);
            }

            foreach (ParticleSystem particles in effect.GetComponentsInChildren<ParticleSystem>(true))
            {
                ParticleSystem.MainModule main = particles.main;
                main.startColor = Gold(main.startColor);
                ParticleSystem.ColorOverLifetimeModule color = particles.colorOverLifetime;
                // Disabled modules keep their colours.
                if (color.enabled)
                {
                    color.color = Gold(color.color);
                }
                ParticleSystem.ColorBySpeedModule colorBySpeed = particles.colorBySpeed;
                if (colorBySpeed.enabled)
                {
                    colorBySpeed.color = Gold(colorBySpeed.color);
                }
            }
        }
    }
}
