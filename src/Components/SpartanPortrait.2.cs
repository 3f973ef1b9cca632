/*
 * Loads the embedded PNG portrait once and caches it for every later call. Any failure logs a
 * warning and returns the caller's fallback, and a failed load is never tried again because
 * attempted is already set.
 */
using System;
using System.IO;
using UnityEngine;

namespace SpartanMod.Survivors.Spartan.Components
{
    internal static class SpartanPortrait
    {
        static Texture2D portrait;
        static bool attempted;

        internal static Texture Get(Texture fallback)
        {
            if (attempted) { return portrait ? (Texture)portrait : fallback; }
            // Set before loading, so even a failed attempt is not repeated.
            attempted = true;
            try
            {
                using (var stream = typeof(SpartanPortrait).Assembly.GetManifestResourceStream(
                    "Spartan.Portraits.spartan-shield-forward.png"))
                {
                    if (stream == null) throw new InvalidOperationException("Embedded portrait missing");
                    using (var memory = new MemoryStream())
                    {
                        stream.CopyTo(memory);
                        // The 2×2 size is only a placeholder that LoadImage resizes. Passing true
                        // discards the CPU-side pixel copy after upload.
                        portrait = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                        if (!ImageConversion.LoadImage(portrait, memory.ToArray(), true))
                            throw new InvalidOperationException("Portrait could not be decoded");
                    }
                }
                portrait.name = "SpartanShieldForwardPortrait";
                portrait.wrapMode = TextureWrapMode.Clamp;
                portrait.filterMode = FilterMode.Bilinear;
                Debug.Log("[Spartan Portrait] Loaded shield-forward portrait");
                return portrait;
            }
            catch (Exception e)
            {
                // A texture created before decoding failed is destroyed so it does not linger.
                if (portrait) UnityEngine.Object.Destroy(portrait);
                portrait = null;
                Debug.LogWarning("[Spartan Portrait] Keeping original portrait: " + e.Message);
                return fallback;
            }
        }
    }
}
