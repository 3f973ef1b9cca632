/*
 * Builds and drives a purely cosmetic slam shockwave effect. CreatePrefab clones a game wave-ghost
 * prefab, strips its physics and behaviours, tints it, adds this component and registers it as an
 * effect. When the effect spawns, Start reads the origin, rotation, range and a radial flag from
 * the effect data, then builds rows of spear meshes copied from the spear projectile's ghost. Each
 * frame, Update moves the wave outward at 32 units per second, snaps it to the ground and
 * repositions and rescales the spears. The object is destroyed once the wave reaches its range.
 */
using RoR2;
using RoR2.Projectile;
using R2API;
using SpartanMod.Modules;
using System; using System.Collections;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace SpartanMod.Survivors.Spartan.Components {
    public class SpartanSlamWaveVisual:MonoBehaviour {
        /// <summary>
        /// distance is the wave's current travel from origin. spearRows stays null when the spear
        /// meshes could not be copied, and PositionSpears then does nothing.
        /// </summary>
        Vector3 origin,direction; float age,range; Transform[] spearRows; bool radial; float distance;
        /// <summary>
        /// Static, so the readiness message is logged once per process rather than once per spawned
        /// wave.
        /// </summary>
        static bool spearWaveLogged;

        /// <summary>
        /// Any failure, including a missing source or Size Parent, is logged and returns null
        /// instead of throwing. The Size Parent is widened on x by 150/16 (about 9.4). Materials
        /// are copied before tinting so the shared source materials keep their colours.
        /// </summary>
        public static GameObject CreatePrefab() { try { var source=Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Brother/BrotherSunderWaveGhost.prefab").WaitForCompletion(); if(!source) throw new System.InvalidOperationException("Mithrix wave ghost not found."); var e=PrefabAPI.InstantiateClone(source,"SpartanSlamWaveEffect",false); foreach(var behaviour in e.GetComponentsInChildren<MonoBehaviour>(true)) UnityEngine.Object.DestroyImmediate(behaviour); foreach(var collider in e.GetComponentsInChildren<Collider>(true)) UnityEngine.Object.DestroyImmediate(collider); foreach(var body in e.GetComponentsInChildren<Rigidbody>(true)) UnityEngine.Object.DestroyImmediate(body); var hitbox=e.transform.Find("Hitbox"); if(hitbox) hitbox.gameObject.SetActive(false); var size=e.transform.Find("Size Parent"); if(!size) throw new System.InvalidOperationException("Mithrix wave size parent not found."); size.localScale=new Vector3(150f/16f,1f,1f); foreach(Transform child in size) if(child.name=="Dust" || child.name=="Debris" || child.name=="Water") child.gameObject.SetActive(false); foreach(var renderer in size.GetComponentsInChildren<Renderer>(true)){var materials=renderer.sharedMaterials; for(int i=0;i<materials.Length;i++) if(materials[i]){materials[i]=new Material(materials[i]);var c=new Color(1f,.72f,.22f,.65f); if(materials[i].HasProperty("_TintColor"))materials[i].SetColor("_TintColor",c); if(materials[i].HasProperty("_Color"))materials[i].SetColor("_Color",c);} renderer.sharedMaterials=materials;} foreach(var p in size.GetComponentsInChildren<ParticleSystem>(true)){var m=p.main; m.startColor=new Color(1f,.72f,.22f,.6f);} var effect=e.AddComponent<EffectComponent>(); effect.applyScale=false; effect.soundName=""; e.AddComponent<VFXAttributes>().vfxPriority=VFXAttributes.VFXPriority.Always; e.AddComponent<SpartanSlamWaveVisual>(); SpartanEffectColors.Apply(e); Modules.Content.CreateAndAddEffectDef(e); UnityEngine.Debug.Log("[Spartan Visual] Mithrix-based cosmetic slam wave registered; no projectile logic."); return e; } catch(Exception ex){UnityEngine.Debug.LogError("[Spartan Visual] Slam wave visual unavailable: "+ex); return null;}}

        /// <summary>
        /// A genericUInt of 1 selects a radial ring. A non-positive genericFloat falls back to a
        /// 12-unit range. Radial waves ignore the spawn rotation.
        /// </summary>
        void Start() { var data=GetComponent<EffectComponent>().effectData; origin=data.origin; direction=data.rotation*Vector3.forward; range=data.genericFloat; radial=data.genericUInt==1; if(range<=0f)range=12f; transform.rotation=radial?Quaternion.identity:data.rotation; BuildSpearRow(); PositionSpears(); }

        void BuildSpearRow() {
            var source=SpartanAssets.spearProjectilePrefab.GetComponent<ProjectileController>().ghostPrefab;
            // If the ghost is missing, renamed or lacks exactly four mesh filters, no spears are
            // built and the native Size Parent visual stays visible.
            if(!source || source.name!="SpartanSpearGhost") return;
            var meshes=source.GetComponentsInChildren<MeshFilter>(true); if(meshes.Length!=4) return;
            // Radial waves get 32 rows spaced evenly around a ring, and forward waves get 9
            // side-by-side rows.
            int count=radial?32:9; spearRows=new Transform[count];
            for(int row=0;row<count;row++) {
                var parent=new GameObject("Shockwave Spear "+row); parent.transform.SetParent(transform,false); spearRows[row]=parent.transform;
                foreach(var mesh in meshes) { var child=new GameObject(mesh.name){layer=LayerIndex.defaultLayer.intVal}; child.transform.SetParent(parent.transform,false); child.AddComponent<MeshFilter>().sharedMesh=mesh.sharedMesh; var renderer=child.AddComponent<MeshRenderer>(); renderer.sharedMaterials=mesh.GetComponent<MeshRenderer>().sharedMaterials; renderer.shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.Off; }
            }
            // The native visual is hidden only after the spears exist, so it is replaced rather
            // than doubled.
            var size=transform.Find("Size Parent"); if(size) size.gameObject.SetActive(false);
            if(!spearWaveLogged) { UnityEngine.Debug.Log("[Spartan Visual] Spear waves ready; native spike particles disabled; forward=9, radial=32."); spearWaveLogged=true; }
        }

        /// <summary>
        /// step equals range/32, which is the wave's lifetime. Scale grows from a third at age 0 to
        /// full at 0.03 s, then shrinks over the last 0.07 s, with a floor of 5%. For example,
        /// range 12 gives step 0.375, so shrinking starts at 0.305 s. Forward rows span -4.6875 to
        /// 4.6875 sideways, about 1.17 apart. Each row snaps to ground found from 4 units above to
        /// 3 below, tilts outward and is pushed along that tilt by 1.634 times its scale.
        /// </summary>
        void PositionSpears() { if(spearRows==null) return; float step=range/32f; float rise=Mathf.Clamp01((age+.015f)/.045f); float exit=Mathf.Clamp01((step-age)/.07f); float scale=1.8f*Mathf.Max(.05f,Mathf.Min(rise,exit)); for(int row=0;row<spearRows.Length;row++){ Vector3 rowDirection=direction; Vector3 horizontal; if(radial){float angle=Mathf.PI*2f*row/spearRows.Length; rowDirection=new Vector3(Mathf.Sin(angle),0f,Mathf.Cos(angle)); horizontal=origin+rowDirection*distance;} else {float offset=Mathf.Lerp(-150f/32f,150f/32f,row/(float)(spearRows.Length-1)); horizontal=origin+direction*distance+transform.right*offset;} if(Physics.Raycast(horizontal+Vector3.up*4f,Vector3.down,out var hit,7f,LayerIndex.world.mask,QueryTriggerInteraction.Ignore)) horizontal.y=hit.point.y+.04f; var normal=(Vector3.up*.92f+rowDirection*.39f).normalized; spearRows[row].rotation=Quaternion.LookRotation(normal,Vector3.up); spearRows[row].localScale=Vector3.one*scale; spearRows[row].position=horizontal+normal*(1.634f*scale);} }

        void Update() {
            // The wave travels 32 units per second, capped at range. A radial wave's object stays
            // at the origin while its spears move outward.
            age+=Time.deltaTime; distance=Mathf.Min(range,age*32f); Vector3 p=origin+(radial?Vector3.zero:direction*distance);
            // On a hit, the effect rests 0.08 above the ground. Otherwise it sits 0.08 above the
            // point.
            Vector3 probe=p+Vector3.up; if(Physics.Raycast(probe+Vector3.up*3f,Vector3.down,out var hit,7f,LayerIndex.world.mask,QueryTriggerInteraction.Ignore))probe.y=hit.point.y+1f;
            transform.position=probe-Vector3.up+Vector3.up*.08f;
            PositionSpears();
            // The effect therefore lives for range/32 seconds.
            if(distance>=range)Destroy(gameObject);
        }
    }
}
