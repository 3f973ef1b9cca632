/*
 * Turns off every listed renderer on each LateUpdate and skips destroyed entries, so anything that
 * re-enables them in Update is overridden.
 */
using UnityEngine;

namespace SpartanMod.Survivors.Spartan.Components
{
    internal class SpartanLegacyRendererGuard : MonoBehaviour
    {
        [SerializeField]
        internal Renderer[] renderers;

        void LateUpdate()
        {
            if (renderers == null)
                return;

            foreach (var renderer in renderers)
                if (renderer)
                    renderer.enabled = false;
        }
    }
}
