/*
 * Logs one render report for the character model on its 120th LateUpdate. The report first gives
 * how many base renderer infos are registered and how many have no renderer. It then lists, for
 * each renderer that exists, whether it is enabled and active, plus its mesh, shader, texture and
 * bounds size.
 */
using System.Linq;
using UnityEngine;

namespace SpartanMod.Survivors.Spartan.Components
{
    internal sealed class SpartanRenderDiagnostics : MonoBehaviour
    {
        private int frames;

        private void LateUpdate()
        {
            // The counter passes 120 once, so the report is written a single time. If no
            // CharacterModel is present on that frame, nothing is logged later.
            if (++frames != 120)
                return;

            var characterModel = GetComponent<RoR2.CharacterModel>();
            if (!characterModel)
                return;

            Debug.Log($"[Spartan Render 1.0.4] {name} registered={characterModel.baseRendererInfos.Length} missing={characterModel.baseRendererInfos.Count(i => !i.renderer)}");
            foreach (var rendererInfo in characterModel.baseRendererInfos)
            {
                var renderer = rendererInfo.renderer;
                if (!renderer)
                    continue;

                var skinned = renderer as SkinnedMeshRenderer;
                var material = renderer.sharedMaterial;
                Debug.Log($"[Spartan Render 1.0.4] {renderer.name} enabled={renderer.enabled} active={renderer.gameObject.activeInHierarchy} mesh={(skinned && skinned.sharedMesh ? skinned.sharedMesh.name : "none")} shader={(material && material.shader ? material.shader.name : "none")} texture={(material && material.mainTexture ? material.mainTexture.name : "none")} bounds={renderer.bounds.size}");
            }
        }
    }
}
