/*
 * Builds a purely cosmetic ground wave from a stock boss wave effect and moves it along the
 * ground. CreatePrefab makes and registers the template once. Each spawned copy reads its origin,
 * rotation, range and mode from the EffectData it was spawned with. Start replaces the wave mesh
 * with rows of spear meshes. Update then moves the wave forward at 32 units per second, snaps it
 * and each spear to the terrain, and destroys the copy when the range is reached.
 */
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace SpartanMod.Survivors.Spartan.Components
{
    public class SpartanSlamWaveVisual : MonoBehaviour
    {
        Vector3 origin, direction;
        float age, range;
        Transform[] spearRows;
        bool radial;
        float distance;
        /// <summary>
        /// Static, so the readiness message is logged once per process rather than once per wave.
        /// </summary>
        static bool spearWaveLogged;

        /// <summary>
        /// Any failure, such as a missing asset or a missing "Size Parent", is logged and yields
        /// null instead of throwing.
        /// </summary>
        public static GameObject CreatePrefab()
        {
            try
            {
                GameObject original = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Brother/BrotherSunderWaveGhost.prefab").WaitForCompletion();
                if (!original) throw new System.InvalidOperationException("Mithrix wave ghost not found.");
                GameObject wave = R2API.PrefabAPI.InstantiateClone(original, "SpartanSlamWaveEffect", false);
                // Removes every script, collider and rigidbody, so the clone keeps only renderers
                // and particles and cannot hit or move anything.
                foreach(MonoBehaviour script in wave.GetComponentsInChildren<MonoBehaviour>(true))Object.DestroyImmediate(script);
                foreach(Collider collider in wave.GetComponentsInChildren<Collider>(true))Object.DestroyImmediate(collider);
                foreach(Rigidbody body in wave.GetComponentsInChildren<Rigidbody>(true))Object.DestroyImmediate(body);
                Transform hitbox = wave.transform.Find("Hitbox"); if(hitbox) hitbox.gameObject.SetActive(false);
                Transform size = wave.transform.Find("Size Parent"); if(!size) throw new System.InvalidOperationException("Mithrix wave size parent not found.");
                // A width of 9.375 matches the forward spear spread of -4.6875 to 4.6875 set in
                // PositionSpears.
                size.localScale = new Vector3(9.375f, 1f, 1f);
                foreach(Transform child in size)if(child.name=="Dust" || child.name=="Debris" || child.name=="Water")child.gameObject.SetActive(false);
                foreach(Renderer renderer in size.GetComponentsInChildren<Renderer>(true)){
                    Material[] materials = renderer.sharedMaterials;
                    for(int i=0;i<materials.Length;i++){
                        if(!materials[i]) continue;
                        // Each material is copied before tinting, so the source asset's shared
                        // materials keep their colours.
                        materials[i] = new Material(materials[i]);
                        Color color = new Color(1f,.72f,.22f,.65f);
                        if(materials[i].HasProperty("_TintColor"))materials[i].SetColor("_TintColor",color);
                        if(materials[i].HasProperty("_Color"))materials[i].SetColor("_Color",color);
                    }
                    renderer.sharedMaterials = materials;
                }
                foreach(ParticleSystem particle in size.GetComponentsInChildren<ParticleSystem>(true)){
                    var main = particle.main; main.startColor = new Color(1f,.72f,.22f,.6f);
                }
                EffectComponent effect = wave.AddComponent<EffectComponent>(); effect.applyScale=false; effect.soundName="";
                VFXAttributes attributes = wave.AddComponent<VFXAttributes>(); attributes.vfxPriority = VFXAttributes.VFXPriority.Always;
                wave.AddComponent<SpartanSlamWaveVisual>();
                SpartanEffectColors.Apply(wave);
                SpartanMod.Modules.Content.CreateAndAddEffectDef(wave);
                Debug.Log("[Spartan Visual] Mithrix-based cosmetic slam wave registered; no projectile logic.");
                return wave;
            }
            catch(System.Exception error){ Debug.LogError("[Spartan Visual] Slam wave visual unavailable: "+error); return null; }
        }

        void Start()
        {
            EffectData data=GetComponent<EffectComponent>().effectData;
            origin=data.origin; direction=data.rotation*Vector3.forward;
            // A genericUInt of 1 selects the 32-spear ring; any other value gives the 9-spear
            // forward row. A range of zero or less falls back to 12.
            range=data.genericFloat; radial=data.genericUInt==1u; if(range<=0f)range=ShieldSlamShockwave.Range;
            transform.rotation=radial?Quaternion.identity:data.rotation;
            BuildSpearRow(); PositionSpears();
        }

        void BuildSpearRow()
        {
            ProjectileController projectile=SpartanAssets.spearProjectilePrefab.GetComponent<ProjectileController>();
            GameObject ghost=projectile.ghostPrefab;
            // If the ghost is not the expected one with exactly four meshes, spearRows stays null
            // and the tinted stock wave stays visible instead of the spears.
            if(!ghost || ghost.name!="SpartanSpearGhost")return;
            MeshFilter[] parts=ghost.GetComponentsInChildren<MeshFilter>(true);
            if(parts.Length!=4)return;
            int count=radial?32:9;
            spearRows=new Transform[count];
            for(int row=0;row<count;row++){
                GameObject parent=new GameObject("Shockwave Spear "+row);
                parent.transform.SetParent(transform,false);
                spearRows[row]=parent.transform;
                // Copies only each mesh and its materials into plain objects, with shadows off, so
                // no behaviour of the ghost comes along.
                foreach(MeshFilter source in parts){
                    GameObject part=new GameObject(source.name);
                    part.layer=LayerIndex.defaultLayer.intVal;
                    part.transform.SetParent(parent.transform,false);
                    part.AddComponent<MeshFilter>().sharedMesh=source.sharedMesh;
                    MeshRenderer renderer=part.AddComponent<MeshRenderer>();
                    renderer.sharedMaterials=source.GetComponent<MeshRenderer>().sharedMaterials;
                    renderer.shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.Off;
                }
            }
            Transform size=transform.Find("Size Parent"); if(size)size.gameObject.SetActive(false);
            if(!spearWaveLogged){
                Debug.Log("[Spartan Visual] Spear waves ready; native spike particles disabled; forward=9, radial=32.");
                spearWaveLogged=true;
            }
        }

        void PositionSpears()
        {
            if(spearRows==null)return;
            // The wave advances 32 units per second, so its lifetime in seconds is range/32: a
            // range of 12 gives 0.375.
            float lifetime = range/ShieldSlamShockwave.Speed;
            // At age 0 this is 0.015/0.045 ≈ 0.33, and it reaches full size at age 0.03.
            float bodyFade=Mathf.Clamp01((age+.015f)/.045f);
            // Reaches zero exactly when the wave arrives at its range; it starts shrinking 0.07 s
            // before that. The floor of 0.05 keeps the scale at 0.09 or more.
            float tipFade=Mathf.Clamp01((lifetime-age)/.07f);
            float scale=1.8f*Mathf.Max(.05f,Mathf.Min(bodyFade,tipFade));
            for(int i=0;i<spearRows.Length;i++){
                Vector3 side=direction;
                Vector3 position;
                if(radial){
                    // 32 spears are set 11.25° apart, each tilted outward along its own radial
                    // direction.
                    float angle=Mathf.PI*2f*i/spearRows.Length;
                    side=new Vector3(Mathf.Sin(angle),0f,Mathf.Cos(angle));
                    position=origin+side*distance;
                }else{
                    // The nine forward spears are spaced 1.171875 units apart across the wave's
                    // right axis.
                    float lateral=Mathf.Lerp(-ShieldSlamShockwave.HalfWidth,ShieldSlamShockwave.HalfWidth,i/(spearRows.Length-1f));
                    position=origin+direction*distance+transform.right*lateral;
                }
                RaycastHit hit;
                // The ray covers 4 units above to 3 below the spear position. If it misses, the
                // spear keeps the origin's height.
                if(Physics.Raycast(position+Vector3.up*4f,Vector3.down,out hit,7f,LayerIndex.world.mask,QueryTriggerInteraction.Ignore))position.y=hit.point.y+.04f;
                Vector3 facing=(Vector3.up*.92f+side*.39f).normalized;
                spearRows[i].rotation=Quaternion.LookRotation(facing,Vector3.up);
                spearRows[i].localScale=Vector3.one*scale;
                // Shifts the spear along its tilted axis by a length scaled with the spear, so the
                // offset shrinks as it fades.
                spearRows[i].position=position+facing*(1.634f*scale);
            }
        }

        void Update()
        {
            age+=Time.deltaTime; distance=Mathf.Min(range,age*ShieldSlamShockwave.Speed);
            Vector3 position=origin+(radial?Vector3.zero:direction*distance)+Vector3.up;
            RaycastHit hit;
            // The probe starts 4 units above origin height. After the +1 and -1 offsets, the wave
            // sits 0.08 above the ground, or above origin height if the ray misses.
            if(Physics.Raycast(position+Vector3.up*3f,Vector3.down,out hit,7f,LayerIndex.world.mask,QueryTriggerInteraction.Ignore))position.y=hit.point.y+1f;
            transform.position=position-Vector3.up+Vector3.up*.08f;
            PositionSpears();
            // PositionSpears has already run this frame, so the final frame draws the spears at
            // their minimum scale before removal.
            if(distance>=range)Destroy(gameObject);
        }
    }
}
