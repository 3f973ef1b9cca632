/*
 * Loads an embedded PNG portrait at most once per process and returns it, or returns the caller's
 * fallback if loading failed. The attempted flag means only the first call reads the resource.
 * Later calls return the cached texture or the fallback they are given, so a failure is never
 * retried.
 */
using System.IO;
using RoR2;
using UnityEngine;

namespace SpartanMod.Survivors.Spartan.Components
{
    /// <summary>
    /// Loads the embedded shield-forward portrait once. Any missing resource
    /// or decoding failure keeps the given fallback portrait.
    /// </summary>
    internal static class SpartanPortrait
    {
        private static Texture2D portrait;
        /// <summary>
        /// Set before loading, so a failed attempt is remembered too.
        /// </summary>
        private static bool attempted;

        internal static Texture Get(Texture fallback)
        {
            if (attempted)
            {
                // Unity's null test also sends a destroyed portrait to the fallback.
                return portrait ? portrait : fallback;
            }
            attempted = true;
            try
            {
                using (Stream stream = typeof(SpartanPortrait).Assembly
                    .GetManifestResourceStream("Spartan.Portraits.spartan-shield-forward.png"))
                {
                    if (stream == null)
                    {
                        throw new System.InvalidOperationException("Embedded portrait missing");
                    }
                    using (MemoryStream bytes = new MemoryStream())
                    {
                        stream.CopyTo(bytes);
                        // The 2x2 size is temporary, because LoadImage resizes the texture to the
                        // PNG. The true argument drops the CPU copy after upload.
                        portrait = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                        if (!portrait.LoadImage(bytes.ToArray(), true))
                        {
                            throw new System.InvalidOperationException("Portrait could not be decoded");
                        }
                    }
                }
                portrait.name = "SpartanShieldForwardPortrait";
                portrait.wrapMode = TextureWrapMode.Clamp;
                portrait.filterMode = FilterMode.Bilinear;
                UnityEngine.Debug.Log("[Spartan Portrait] Loaded shield-forward portrait");
                return portrait;
            }
            catch (System.Exception exception)
            {
                if (portrait)
                {
                    // A texture that was allocated but failed to decode is destroyed rather than
                    // kept.
                    Object.Destroy(portrait);
                }
                portrait = null;
                UnityEngine.Debug.LogWarning("[Spartan Portrait] Keeping original portrait: " + exception.Message);
                return fallback;
            }
        }
    }
}
