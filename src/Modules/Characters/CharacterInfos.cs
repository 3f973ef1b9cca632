/*
 * Plain data a character fills in for the base setup. BodyInfo holds the body's tokens, look and
 * stats; the stats it does not hold keep the cloned body's values. CustomRendererInfo names a
 * model child whose renderer the character model draws, with an optional material.
 */
using UnityEngine;

namespace SpartanMod.Modules.Characters
{
    public class BodyInfo
    {
        public string bodyName;
        public string bodyNameToken;
        public string subtitleNameToken;
        // The game body the new body is cloned from.
        public string bodyNameToClone = "Commando";

        public Texture characterPortrait;
        public Color bodyColor = Color.white;
        public float sortPosition = 100f;

        public GameObject crosshair;
        public GameObject podPrefab;

        public float maxHealth = 100f;
        public float healthRegen = 1f;
        public float armor;
        public int jumpCount = 1;
    }

    public class CustomRendererInfo
    {
        public string childName;
        public Material material;
        public bool ignoreOverlays;
    }
}
