using FX_EffectSystem;
using Object = UnityEngine.Object;

namespace BulletWeaponPlus
{
    /// <summary>
    /// Beam weapon: one raycast sets the beam's end, a capsule overlap along it deals damage, and
    /// glowing pooled meshes fade out over time.
    /// </summary>
    public class BulletWeaponPlus_Beam : BulletWeaponPlus
    {
        public BeamSettings m_BeamSettings;

        public GameObject m_BeamVFXHolder;
        public GameObject m_BeamVFXPrefab;
        public List<GameObject> m_BeamVFXPool;

        // This means you probably won't have this many beams on screen
        // but can be readjusted. Simpler pagination than what functional
        // setups with memory chunk arrays would be.
        public int BeamVFXPoolIndex
        {
            // Any assignment steps the index forward by one, whatever value is assigned, and wraps
            // to 0 at 100 to match the 100 objects in the pool.
            get { return m_BeamVFXPoolIndex; }
            set { 
                m_BeamVFXPoolIndex++;
                if (m_BeamVFXPoolIndex >= 100) m_BeamVFXPoolIndex = 0;
            }
        }
        public int m_BeamVFXPoolIndex;

        public string[] m_Layers;
        public int m_LayerMask;

        public BulletWeaponPlus_Beam(IntPtr value) : base(value) { }

        /* OnBulletFire CB notifies sounds, animation, etc.. */
        public override event Action a_OnBulletFire;

        /* OnBulletHit CB notifies target VFX, decals, etc.. */
        public override event Action<Vector3> a_OnBulletHit;

        public override void FireBullet(Gear.BulletWeapon instance, float inaccuracy, int index)
        {
            // The base ray setup runs first; the offsets and spread below then change that
            // direction.
            SetupRaycast(instance, inaccuracy, index);

            Vector3 start = instance.MuzzleAlign.position;
            // beam doesn't pierce the walls or anything in vanilla
            // starting ray on shooting pos afaik is to account for the weapon being held next to a wall
            // while having a giant gun barrel or similar with a long muzzle

            if (m_LocalRayData.angOffsetX != 0)
            {
                m_LocalRayData.fireDir = Quaternion.AngleAxis(m_LocalRayData.angOffsetX, instance.MuzzleAlign.transform.up) * m_LocalRayData.fireDir;
            }

            if (m_LocalRayData.angOffsetY != 0)
            {
                m_LocalRayData.fireDir = Quaternion.AngleAxis(m_LocalRayData.angOffsetY, instance.MuzzleAlign.transform.right) * m_LocalRayData.fireDir;
            }

            if (m_LocalRayData.randomSpread > 0)
            {
                var randVec = Random.insideUnitCircle;
                randVec *= m_LocalRayData.randomSpread;
                m_LocalRayData.fireDir = Quaternion.AngleAxis(randVec.x, instance.MuzzleAlign.transform.up) * m_LocalRayData.fireDir;
                m_LocalRayData.fireDir = Quaternion.AngleAxis(randVec.y, instance.MuzzleAlign.transform.right) * m_LocalRayData.fireDir;
            }

            Vector3 end;

            // With no hit, the beam is drawn to its full Length; with a hit, it stops at the hit
            // distance and the hit event fires at that point.
            if (!Physics.Raycast(new Ray(start, m_LocalRayData.fireDir), out RaycastHit hit, m_LocalRayData.maxRayDist, m_LayerMask))
            {
                DrawBeam(m_Weapon.MuzzleAlign.position,m_BeamSettings.Length);
                end = start + (m_LocalRayData.fireDir * m_BeamSettings.Length);
            }
            else
            {
                DrawBeam(m_Weapon.MuzzleAlign.position,hit.distance);
                end = hit.point;
                a_OnBulletHit?.Invoke(end);
            }

            // this was done before, so the beam check would just do these layer types
            var cols = Physics.OverlapCapsule(start, end, m_AdvancedArchetype.BeamSettings.Radius, LayerManager.Current.GetMask(new[] {"EnemyDamagable", "PlayerSynced"}));

            // Pointers collected here make sure each player or enemy agent is damaged at most
            // once, even when several of its colliders are inside the capsule.
            var hitObjectPointers = new List<IntPtr>();

            foreach (var collider in cols)
            {
                var dmgComp = collider.GetComponent<IDamageable>();
                if (dmgComp == null) continue;

                // both these components derive from IDamageable, I believe they check player first / both just to reduce usage?
                Dam_PlayerDamageBase player = dmgComp.TryCast<Dam_PlayerDamageBase>();
                if (player != null)
                {
                    // no double hit
                    if (hitObjectPointers.Contains(player.Pointer)) continue;
                    hitObjectPointers.Add(player.Pointer);

                    // Damage is applied only on the master, but every client raises the hit event
                    // for its effects.
                    float dmg = instance.ArchetypeData.Damage;
                    if (SNet.IsMaster) player.BulletDamage(dmg, m_Owner, start, m_LocalRayData.fireDir, -m_LocalRayData.fireDir, true, instance.ArchetypeData.StaggerDamageMulti, instance.ArchetypeData.PrecisionDamageMulti);
                    a_OnBulletHit?.Invoke(player.transform.position);
                }

                Dam_EnemyDamageLimb enemy = dmgComp.TryCast<Dam_EnemyDamageLimb>();
                var enemyAgent = enemy?.GlueTargetEnemyAgent; 
                if (enemyAgent != null && !hitObjectPointers.Contains(enemyAgent.Pointer))
                {
                    // You shouldn't be able to hit people who are outside of zone you're in in any fashion
                    LevelGeneration.LG_Zone node = enemyAgent.CourseNode.m_zone;
                    // Enemies in another dimension, or in a zone other than the first whose gate
                    // has not been opened, are skipped.
                    if (node.DimensionIndex != m_Owner.DimensionIndex) continue;
                    if (node.LocalIndex != 0 && !node.m_sourceGate.HasBeenOpenedDuringPlay) continue;
                    // no double hit
                    hitObjectPointers.Add(enemyAgent.Pointer);

                    float dmg = instance.ArchetypeData.Damage;
                    if (SNet.IsMaster) enemy.BulletDamage(dmg, m_Owner, start, m_LocalRayData.fireDir, -m_LocalRayData.fireDir, true, instance.ArchetypeData.StaggerDamageMulti, instance.ArchetypeData.PrecisionDamageMulti);
                    a_OnBulletHit?.Invoke(enemyAgent.transform.position);
                }
                
            }

            // The tracer reads its rotation from the shared weapon ray data, not from this beam's
            // adjusted direction.
            var effect = Gear.BulletWeapon.s_tracerPool.AquireEffect();
            FX_Manager.EffectTargetPosition = end;
            FX_Manager.PlayLocalVersion = false;
            ((FX_EffectBase)effect).Play(null, instance.MuzzleAlign.position, Quaternion.LookRotation(Weapon.s_weaponRayData.fireDir));
            a_OnBulletFire?.Invoke();
        }

        public override void SetupRaycast(Gear.BulletWeapon instance, float inaccuracy, int index)
        {
            base.SetupRaycast(instance, inaccuracy, index);
            // The ray can reach no further than the beam's own length.
            m_LocalRayData.maxRayDist = m_AdvancedArchetype.BeamSettings.Length;
        }

        // this all just kinda works
        // there is some unseen perf cost to those CreatePrimitive methods
        // still perf improvements possible, anyways.
        public override void SetupAdvancedArchetype(Gear.BulletWeapon instance)
        {
            base.SetupAdvancedArchetype(instance);

            m_BeamSettings = m_AdvancedArchetype.BeamSettings;

            // layerer?
            List<string> layers = new List<string>();
            // A penetration setting removes its layers from the raycast mask, so the beam passes
            // through those objects and runs on toward the full length.
            if (!m_AdvancedArchetype.BeamSettings.EnemyPenetration)
            {
                layers.Add("EnemyDamagable");
                layers.Add("PlayerSynced");
            }
            if (!m_AdvancedArchetype.BeamSettings.WorldPenetration)
            {
                layers.Add("Default");
                layers.Add("Default_NoGraph");
                layers.Add("Default_BlockGraph");
                layers.Add("ProjectileBlocker");
                layers.Add("Dynamic");
            }
            m_Layers = layers.ToArray();
            m_LayerMask = LayerManager.Current.GetMask(m_Layers);


            // All beam objects go under one holder, so destroying the holder also destroys the
            // pool.
            m_BeamVFXHolder = new GameObject("BeamVFXPool");
            m_BeamVFXHolder.transform.localPosition = Vector3.zero;
            m_BeamVFXHolder.transform.localEulerAngles = Vector3.zero;
            m_BeamVFXHolder.transform.localScale = Vector3.one;

            // prefab
            m_BeamVFXPrefab = BuildBeamVFXGO( new Color(
                m_BeamSettings.StartColor.Red,
                m_BeamSettings.StartColor.Green,
                m_BeamSettings.StartColor.Blue,
                m_BeamSettings.StartColor.Alpha
            ));

            m_BeamVFXPool = new List<GameObject>();

            // init pool with 100, hardcoded.
            for (int i = 0; i < 100; i++)
            {
                GameObject beamObj = UnityEngine.Object.Instantiate<GameObject>(m_BeamVFXPrefab, m_BeamVFXHolder.transform);
                beamObj.active = false;

                // eh does this cost a few cpu cycles per clone?
                // some option to disable colliders would be nice, or just inherit IL2CPP object and build Rigidbody, meshfilter, etc..
                // basically, New() instantiate the il2cpp gameobject, add rigidbody to aceel to target pos, build meshfilter / renderer
                var colliders = beamObj.GetComponentsInChildren<Collider>();

                // Leftover colliders on each copy are removed so beam visuals never block rays,
                // overlaps or physics.
                foreach (var collider in colliders)
                {
                    Object.Destroy(collider);
                }

                m_BeamVFXPool.Add(beamObj);
            }
        }

        // made this a public method in case people want to rebuild the prefab, test it independent of
        // build sequence, etc...
        // can always just settle for what i have above, it doesn't look shabby with enough stacking.
        public GameObject BuildBeamVFXGO(Color color)
        {

            // bleegh disguised as "components"
            var beamVFXHolder = new GameObject(m_Weapon.PublicName + "_BeamVFXHolder");

            var beamCylinderHolder = new GameObject(m_Weapon.PublicName + "_BeamCylinderHolder");
            beamCylinderHolder.transform.parent = beamVFXHolder.transform;

            // setup / build core vfx sphere
            var beamPrimCore = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            beamPrimCore.name = m_Weapon.PublicName + "_BeamVFXCore";
            UnityEngine.Object.Destroy(beamPrimCore.GetComponent<Collider>());
            beamPrimCore.transform.parent = beamVFXHolder.transform;
            
            var beamPrimAxis = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            beamPrimAxis.name = m_Weapon.PublicName + "_BeamVFX";
            UnityEngine.Object.Destroy(beamPrimAxis.GetComponent<Collider>());
            beamPrimAxis.transform.parent = beamCylinderHolder.transform;
            // The cylinders sit one unit forward and are turned 90 degrees onto the z axis, so a
            // holder with z scale of length * 0.5 covers the whole beam length.
            beamPrimAxis.transform.localScale = new Vector3(0.8f, 1, 0.8f);
            beamPrimAxis.transform.localPosition = new Vector3(0, 0, 1f);
            beamPrimAxis.transform.localEulerAngles = new Vector3(90, 0, 0);

            var beamOuterTube = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            beamOuterTube.name = m_Weapon.PublicName + "_BeamVFX_OuterTube";
            UnityEngine.Object.Destroy(beamOuterTube.GetComponent<Collider>());
            beamOuterTube.transform.parent = beamCylinderHolder.transform;
            beamOuterTube.transform.localPosition = new Vector3(0, 0, 1f);
            beamOuterTube.transform.localEulerAngles = new Vector3(90, 0, 0);

            var beamInnerShape = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            beamInnerShape.name = m_Weapon.PublicName + "_BeamVFX_InnerTube";
            UnityEngine.Object.Destroy(beamInnerShape.GetComponent<Collider>());
            beamInnerShape.transform.parent = beamCylinderHolder.transform;
            beamInnerShape.transform.localScale = new Vector3(0.4f, 1, 0.4f);
            beamInnerShape.transform.localPosition = new Vector3(0, 0, 1f);
            beamInnerShape.transform.localEulerAngles = new Vector3(90, 0, 0);

            // shared mats.
            var sharedVFXMat = beamPrimAxis.GetComponent<Renderer>().sharedMaterial;
            sharedVFXMat.color = color;
            sharedVFXMat.shader = Shader.Find("Effects/GlowAdditive");
            sharedVFXMat.SetColor("_TintColor", color);
            sharedVFXMat.SetFloat("_CutOutLightCore", 1f);
            // conveniently, this controls when halo dims.
            // too dim it becomes borderless core
            sharedVFXMat.SetFloat("_InvFade", 0.0005f * m_BeamSettings.VFXIntensity);
            beamPrimCore.GetComponent<Renderer>().material = sharedVFXMat;

            beamVFXHolder.active = false;
            return beamVFXHolder;
        }

        public void DrawBeam(Vector3 position, float length)
        {
            // Reading the property gives the current slot; the increment below moves on to the
            // next one, so after 100 beams the oldest is reused.
            GameObject beam = m_BeamVFXPool[BeamVFXPoolIndex];

            // i hate primitive cylinders
            Transform beamTube = beam.transform.GetChild(1);
            // Child 1 is the core sphere, scaled evenly to the beam radius.
            beamTube.transform.localScale = Vector3.one * m_AdvancedArchetype.BeamSettings.Radius;
            
            Transform cylinderHolder = beam.transform.GetChild(0);

            // bleeh deductive coordinates
            // works fine tho
            beam.transform.position = position; 
            beam.transform.rotation = Quaternion.LookRotation(m_LocalRayData.fireDir);
            // A primitive cylinder is 2 units tall, so a z scale of length * 0.5 makes it exactly
            // length long; a 10 unit beam gets a z scale of 5.
            cylinderHolder.transform.localScale = 
                new Vector3(m_AdvancedArchetype.BeamSettings.Radius, m_AdvancedArchetype.BeamSettings.Radius, length * 0.5f);

            beam.active = true;

            // could've done this management from static method, but eh, weapon compatiblity
            BeamVFXPoolIndex++;

            var startColor = new Color(
                m_BeamSettings.StartColor.Red,
                m_BeamSettings.StartColor.Green,
                m_BeamSettings.StartColor.Blue
            );

            var endColor = new Color(
                m_BeamSettings.EndColor.Red,
                m_BeamSettings.EndColor.Green,
                m_BeamSettings.EndColor.Blue
            );

            // important note -> material alpha is not controlled by normal color, but _TintColor, first component of Shader.
            // TintColor doesn't affect either RGB, so that too needs a separate code path to operate.
            CoroutineHandler.Add(BeamFadeCoroutine(startColor, endColor, m_BeamSettings.VFXLifeTime, beam));
        }

        /// <summary>
        /// Fades from the start to the end colour over the given time, shrinks the beam's width to
        /// half, then hides it. It runs one step each frame.
        /// </summary>
        private System.Collections.IEnumerator BeamFadeCoroutine(Color startCol, Color endCol, float duration, GameObject beam)
        {
            float counter = 0f;

            // no clue if these also introduce performance problems, but i'll work on saving them in future.

            // thinking of it, instead of getchild like this, it might be better to save the reference to the whole material.
            var coreMat = beam.transform.GetChild(1).GetComponent<Renderer>().material;
            var beamMat = beam.transform.GetChild(0).GetChild(0).GetComponent<Renderer>().material;
            var shellMat = beam.transform.GetChild(0).GetChild(1).GetComponent<Renderer>().material;
            var innerMat = beam.transform.GetChild(0).GetChild(2).GetComponent<Renderer>().material;

            // The scale is reset because a reused pool object may still be shrunk from its last
            // fade.
            beam.transform.localScale = Vector3.one;

            while (counter < duration)
            {
                counter += Time.deltaTime;

                float lerpVal = counter / duration;

                float lerpCoreR = Mathf.Lerp(startCol.r, endCol.r, lerpVal);
                float lerpCoreG = Mathf.Lerp(startCol.g, endCol.g, lerpVal);
                float lerpCoreB = Mathf.Lerp(startCol.b, endCol.b, lerpVal);

                // The outer colour runs at double speed and is clamped by Lerp, so it reaches the
                // end colour halfway through.
                float lerpAltR = Mathf.Lerp(startCol.r, endCol.r, lerpVal * 2);
                float lerpAltG = Mathf.Lerp(startCol.g, endCol.g, lerpVal * 2);
                float lerpAltB = Mathf.Lerp(startCol.b, endCol.b, lerpVal * 2);

                // i don't know why these need to be 1000 times higher, but they do, otherwise they fade like a painting in the sun :P
                float lerpFade = Mathf.Lerp(0.0005f, 0, lerpVal);

                // fade for decay animation
                float lerpScale = Mathf.Lerp(1.0f, 0.5f, lerpVal);
                beam.transform.localScale = new Vector3(lerpScale, lerpScale, 1.0f);

                ChangeBeamColor(coreMat,beamMat,shellMat,innerMat,
                    new Color(lerpCoreR, lerpCoreG, lerpCoreB), // inner color
                    new Color(lerpAltR, lerpAltG, lerpAltB), // outer color
                    lerpFade
                );

                yield return null;
            }

            beam.active = false;
        }

        public void ChangeBeamColor(Material coreMat, Material beamMat, Material shellMat, Material innerMat, Color innerColor, Color outerColor, float InvFade)
        {
            coreMat.SetColor("_TintColor", outerColor);
            // Each part uses its own fraction of the halo: the core 0.25, the shell 0.5, and the
            // beam and inner tube the full value.
            coreMat.SetFloat("_InvFade", InvFade * m_BeamSettings.VFXIntensity * 0.25f);

            beamMat.SetColor("_TintColor", innerColor);
            beamMat.SetFloat("_InvFade", InvFade * m_BeamSettings.VFXIntensity);
            
            innerMat.SetColor("_TintColor", innerColor);
            innerMat.SetFloat("_InvFade", InvFade * m_BeamSettings.VFXIntensity);

            shellMat.SetColor("_TintColor", outerColor);
            shellMat.SetFloat("_InvFade", InvFade * m_BeamSettings.VFXIntensity * 0.5f);

        }
        
        public void OnDestroy()
        {
            if (m_BeamVFXPrefab != null) 
            {
                UnityEngine.Object.Destroy(m_BeamVFXPrefab);
            }

            // Destroys after pool complete, holder is just holder, should be okay
            if (m_BeamVFXHolder != null)
            {
                UnityEngine.Object.Destroy(m_BeamVFXHolder);
            }

        }
    }
}
