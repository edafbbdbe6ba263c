/*
 * Builds the character's prefabs, effects, icons, meshes, shaders and buff once at load time and
 * exposes them as static fields for the rest of the mod. CreatePrefabs loads game assets by
 * Addressables path through Load and mod assets through Assets. It clones game prefabs with
 * PrefabAPI, edits their components and materials, then registers effects through
 * Utils.RegisterEffect and projectiles through ContentAddition.AddProjectile. Each impact effect
 * and ghost is built before the projectile that points at it. ItemCatalogInit finishes the shadow
 * spawn card later, so CreatePrefabs must already have run.
 */
using R2API;
using UnityEngine;
using UnityEngine.AddressableAssets;
using System;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using RoR2;
using RoR2.Projectile;
using RoR2.UI;
using RoR2.Networking;
using RoR2.ContentManagement;
using RoR2.ConVar;
using RoR2.Orbs;
using Rewired.ComponentControls.Effects;
using TMPro;
using HudOverlayManager = On.RoR2.UI.HudOverlayManager;
using UnityEngine.Networking;
using static UnityEngine.ParticleSystem;

namespace Sora
{
    /// <summary>
    /// Static holder: every field below stays null until CreatePrefabs assigns it, so readers must
    /// run after that call.
    /// </summary>
    internal class Prefabs
    {
        /// <summary>
        /// Nine keyblade meshes loaded by asset name in CreatePrefabs, in the same order as the
        /// nine UI sprites further down.
        /// </summary>
        internal static Mesh key1Mesh;
        internal static Mesh key2Mesh;
        internal static Mesh key3Mesh;
        internal static Mesh key4Mesh;
        internal static Mesh key5Mesh;
        internal static Mesh key6Mesh;
        internal static Mesh key7Mesh;
        internal static Mesh key8Mesh;
        internal static Mesh key9Mesh;

        /// <summary>
        /// Thrown keyblade projectile and its visual ghost; the projectile's ProjectileController
        /// points at the ghost.
        /// </summary>
        internal static GameObject keyProjectile;
        internal static GameObject keyProjectileGhost; 
        /// <summary>
        /// Loaded mod prefab whose three located children are given spinning components; it is not
        /// cloned, so the loaded asset itself is edited.
        /// </summary>
        internal static GameObject aimIndicator;

        /// <summary>
        /// Wind damage-over-time zone projectile and the impact effect it plays on each hit.
        /// </summary>
        internal static GameObject aeroDotZone;
        internal static GameObject aeroDotZoneHitEffect;

        internal static GameObject thunderHitEffect;

        /// <summary>
        /// Built from a mod asset with networking, team and radial force components added by hand
        /// rather than cloned from a game projectile.
        /// </summary>
        internal static GameObject magnetProjectile;

        internal static GameObject cureEffect;

        internal static GameObject waterCastEffect;
        internal static GameObject waterImpactEffect;
        internal static GameObject waterProjectile;
        internal static GameObject waterProjectileGhost;

        internal static GameObject blizzardProjectile;
        internal static GameObject blizzardProjectileGhost;
        internal static GameObject blizzardImpactEffect;

        /// <summary>
        /// Uses a copied defense-matrix material, so the game's own material is left unchanged.
        /// </summary>
        internal static GameObject reflectShieldEffect;

        internal static GameObject fireSpinEffect;

        internal static GameObject hitEffect;
        internal static GameObject recoveryHitEffect;

        /// <summary>
        /// Floating-text proc effect whose text is fixed to a literal string.
        /// </summary>
        internal static GameObject reflectProc;

        internal static Shader wavyCloth;
        internal static Shader hgStandard;

        /// <summary>
        /// Buff definition created in CreatePrefabs from a mod icon and MainPlugin.characterColor.
        /// </summary>
        internal static BuffDef reflect;

        internal static Sprite attackIcon;
        internal static Sprite recoveryAttackIcon;
        internal static Sprite fireIcon;
        internal static Sprite blizzardIcon;
        internal static Sprite thunderIcon;
        internal static Sprite waterIcon;
        internal static Sprite windIcon;
        internal static Sprite reflectIcon;
        internal static Sprite magnetIcon;
        internal static Sprite cureIcon;

        internal static Sprite ValorUI;
        internal static Sprite WisdomUI;
        internal static Sprite LimitUI;
        internal static Sprite MasterUI;
        internal static Sprite FinalUI;
        internal static Sprite AntiUI;
        internal static Sprite ChristmasUI;
        internal static Sprite HalloweenUI;
        internal static Sprite RikuUI;


        /// <summary>
        /// Created empty in CreatePrefabs; its prefab and granted items are only filled in by
        /// ItemCatalogInit.
        /// </summary>
        internal static CharacterSpawnCard shadowSpawnCard;
        internal static GameObject shadowEncounter;

        /// <summary>
        /// Cloned heal-pack pickup whose healing component is swapped for MPPickup, and a
        /// registered effect loaded from the mod assets.
        /// </summary>
        internal static GameObject mpOrb;
        internal static GameObject mpEffect;

        /// <summary>
        /// Mod crosshair prefab, scaled from config and given a CrosshairBehaviour with three
        /// spread nibs.
        /// </summary>
        internal static GameObject crosshairPrefab;

        /// <summary>
        /// Synchronous Addressables load: WaitForCompletion blocks until the asset at the given
        /// game path is ready and returns it, so every caller gets a usable object straight away.
        /// </summary>
        internal static T Load<T>(string path)
        {
            return Addressables.LoadAssetAsync<T>(path).WaitForCompletion();
        }

        /// <summary>
        /// Must run once, before any field is read and before ItemCatalogInit. Later steps depend
        /// on earlier ones: each impact effect and ghost is assigned before the projectile that
        /// references it.
        /// </summary>
        internal static void CreatePrefabs()
        {
            // The card is made in code with zero director cost, human hull and the ground node
            // graph. Its prefab is left unset here because MainPlugin.shadowMaster is assigned in
            // ItemCatalogInit.
            shadowSpawnCard = ScriptableObject.CreateInstance<CharacterSpawnCard>();
            shadowSpawnCard.sendOverNetwork = true;
            shadowSpawnCard.hullSize = HullClassification.Human;
            shadowSpawnCard.nodeGraphType = RoR2.Navigation.MapNodeGroup.GraphType.Ground;
            shadowSpawnCard.directorCreditCost = 0;

            crosshairPrefab = Assets.Load<GameObject>("CrosshairCrosshair");        
            // Uniform scale from the config value; for example, a value of 1.5 makes the crosshair
            // 1.5 times its authored size.
            crosshairPrefab.transform.localScale = Vector3.one * MainPlugin.crosshairSize.Value;
            CrosshairBehaviour crosshairController = crosshairPrefab.AddComponent<CrosshairBehaviour>();
            // Child order is required: child 0 holds the nib images and child 1 the other images.
            // Only the second search passes true, so inactive images are included there.
            crosshairController.Nibs = crosshairPrefab.transform.GetChild(0).GetComponentsInChildren<Image>();
            crosshairController.Magic = crosshairPrefab.transform.GetChild(1).GetComponentsInChildren<Image>(true);
            // Needs at least three nibs. At full spread, Nibs[0] sits 40 units up, Nibs[1] 40 left
            // and Nibs[2] 40 down; zeroPosition is left at its default.
            crosshairController.spriteSpreadPositions = new CrosshairController.SpritePosition[]
            {
                    new CrosshairController.SpritePosition
                    {
                        target = crosshairController.Nibs[0].GetComponent<RectTransform>(),
                        onePosition = Vector3.up * 40
                    },
                    new CrosshairController.SpritePosition
                    {
                        target = crosshairController.Nibs[1].GetComponent<RectTransform>(),
                        onePosition = Vector3.right * -40,
                    },
                    new CrosshairController.SpritePosition
                    {
                        target = crosshairController.Nibs[2].GetComponent<RectTransform>(),
                        onePosition = Vector3.up * -40
                    },
            };
            crosshairController.maxSpreadAngle = 18;

            // The third argument true registers the clone as a network prefab, so the pickup can
            // be spawned over the network. The clone keeps the source heal pack untouched.
            mpOrb = PrefabAPI.InstantiateClone(Load<GameObject>("RoR2/Base/Tooth/HealPack.prefab"), "SoraMPOrb", true);
            var healthPickup = mpOrb.GetComponentInChildren<HealthPickup>();
            // MPPickup goes on the same child that held HealthPickup and gets the clone root as
            // baseObject. HealthPickup is then destroyed so the orb no longer heals, and the
            // root's AkEvent sound component is removed.
            healthPickup.gameObject.AddComponent<MPPickup>().baseObject = mpOrb;
            UnityEngine.Object.Destroy(healthPickup);
            UnityEngine.Object.Destroy(mpOrb.GetComponent<AkEvent>());

            mpOrb.GetComponentInChildren<TrailRenderer>().material = Load<Material>("RoR2/DLC1/Railgunner/matRailgunBeamFlashCryo.mat");

            // Passing true includes inactive renderers, so every particle layer is restyled.
            foreach (var particles in mpOrb.GetComponentsInChildren<ParticleSystemRenderer>(true))
            {
                // Each renderer gets its own material copy, so the texture and colour edits below
                // do not leak into the game's shared heal-pack materials.
                var material = UnityEngine.Object.Instantiate(particles.material);
                particles.material = material;
                material.shaderKeywords = new string[]{ "_EMISSION", "USE_CLOUDS", ""};

                // The first sibling keeps its texture and only gets a new colour ramp. Every other
                // layer becomes a half-size, blue-tinted icon texture whose particles simulate 2.5
                // times faster.
                if(particles.transform.GetSiblingIndex() == 0)
                {
                    material.SetTexture("_RemapTex", Load<Texture2D>("RoR2/Base/Common/ColorRamps/texHippoRezRamp.png"));
                }
                else
                {
                    material.mainTexture = Load<Texture2D>("RoR2/Base/Nullifier/texBuffNullifyStackIcon.tif");
                    material.SetColor("_TintColor", new Color(0,0.20f,1));
                    particles.transform.localScale = Vector3.one * 0.5f;
                    var main = particles.GetComponent<ParticleSystem>().main;
                    main.simulationSpeed = 2.5f;
                }
            }
            

            // Network-registered clone of the game's shadow-clone encounter prefab under a new
            // name; nothing else on it is changed here.
            shadowEncounter = PrefabAPI.InstantiateClone(Load<GameObject>("RoR2/Base/ShadowClone/ShadowCloneEncounter.prefab"), "HeartlessEncounter", true);

            attackIcon = Assets.Load<Sprite>("attackIcon");
            recoveryAttackIcon = Assets.Load<Sprite>("recoveryAttackIcon");

            ValorUI = Assets.Load<Sprite>("ValorUI");
            WisdomUI = Assets.Load<Sprite>("WisdomUI");
            LimitUI = Assets.Load<Sprite>("LimitUI");
            MasterUI = Assets.Load<Sprite>("MasterUI");
            FinalUI = Assets.Load<Sprite>("FinalUI");
            AntiUI = Assets.Load<Sprite>("AntiUI");
            ChristmasUI = Assets.Load<Sprite>("ChristmasUI");
            HalloweenUI = Assets.Load<Sprite>("HalloweenUI");
            RikuUI = Assets.Load<Sprite>("RikuUI");

            // These eight icons come straight from Assets.MainAssetBundle instead of through
            // Assets.Load.
            fireIcon = Assets.MainAssetBundle.LoadAsset<Sprite>("fireIcon");
            blizzardIcon = Assets.MainAssetBundle.LoadAsset<Sprite>("blizzardIcon");
            thunderIcon = Assets.MainAssetBundle.LoadAsset<Sprite>("thunderIcon");
            waterIcon = Assets.MainAssetBundle.LoadAsset<Sprite>("waterIcon");
            windIcon =  Assets.MainAssetBundle.LoadAsset<Sprite>("windIcon");
            reflectIcon = Assets.MainAssetBundle.LoadAsset<Sprite>("reflectIcon");
            magnetIcon = Assets.MainAssetBundle.LoadAsset<Sprite>("magnetIcon");
            cureIcon = Assets.MainAssetBundle.LoadAsset<Sprite>("cureIcon");

            reflect = Utils.NewBuffDef("Reflect", false, false, Assets.Load<Sprite>("reflectBuffIcon"), MainPlugin.characterColor);
            hgStandard = Load<Shader>("RoR2/Base/Shaders/HGStandard.shader");
            wavyCloth = Load<Shader>("RoR2/Base/Shaders/HGWavyCloth.shader");

            key1Mesh = Assets.Load<Mesh>("ValorKeybladeMesh");
            key2Mesh = Assets.Load<Mesh>("WisdomKeybladeMesh");
            key3Mesh = Assets.Load<Mesh>("LimitKeybladeMesh");
            key4Mesh = Assets.Load<Mesh>("MasterKeybladeMesh");
            key5Mesh = Assets.Load<Mesh>("FinalKeybladeMesh");
            key6Mesh = Assets.Load<Mesh>("AntiKeybladeMesh");
            key7Mesh = Assets.Load<Mesh>("ChristmasKeybladeMesh");
            key8Mesh = Assets.Load<Mesh>("HalloweenKeybladeMesh");
            key9Mesh = Assets.Load<Mesh>("RikuKeybladeMesh");

            // The cloned tornado ghost is registered below as an effect, not used as a projectile
            // ghost. Its ghost controller is removed, and DestroyOnParticleEnd is added so each
            // spawned instance cleans itself up.
            fireSpinEffect = PrefabAPI.InstantiateClone(Load<GameObject>("RoR2/Base/ElementalRings/FireTornadoGhost.prefab"), "SoraFireSPinEffect", false);
            fireSpinEffect.AddComponent<DestroyOnParticleEnd>();
            UnityEngine.Object.Destroy(fireSpinEffect.GetComponent<RoR2.Projectile.ProjectileGhostController>());
            // Renderers are matched by exact child name, so renamed children in the source prefab
            // would silently skip their edits.
            foreach (var particles in fireSpinEffect.GetComponentsInChildren<ParticleSystemRenderer>(true))
            {
                string name = particles.name;
                if(name == "TornadoMeshCore")
                {
                    // Widened to 8 on X and Y and flattened to 0.05 on Z, which turns the core
                    // mesh into a flat disc.
                    particles.transform.localScale = new Vector3(8,8,0.05f);
                }
                if(name == "TornadoMeshCore, Wide")
                {
                    particles.material = Load<Material>("RoR2/Base/Common/VFX/mageMageFireStarburst.mat");
                }
                if ((name == "TornadoBurst") || (name == "RuneRings"))
                {
                    particles.gameObject.SetActive(false);
                }

                // Runs for every renderer, including the deactivated ones: at double speed, a
                // 0.6-second duration plays out in about 0.3 seconds of game time.
                var main = particles.GetComponent<ParticleSystem>().main;
                main.simulationSpeed = 2f;
                main.duration = 0.6f;
            }
            Utils.RegisterEffect(fireSpinEffect, -1, "", true);
            
            
            // The mod prefab itself is edited, not a clone. Its first particle renderer gets a
            // copied defense-matrix material with the mod's ramp and cloud textures, clouds tiled
            // ten times, soft power 0, boost 0.6 and rim power 2.4.
            reflectShieldEffect = Assets.Load<GameObject>("ReflectShield");
            Material shieldMaterial = UnityEngine.Object.Instantiate(Load<Material>("RoR2/Base/Engi/matDefenseMatrix.mat"));
            shieldMaterial.SetTexture("_RemapTex", Assets.Load<Texture2D>("shieldRamp"));
            shieldMaterial.SetTexture("_Cloud1Tex", Assets.Load<Texture2D>("shieldTex"));
            shieldMaterial.SetTextureScale("_Cloud1Tex", Vector2.one * 10);
            shieldMaterial.SetFloat("_SoftPower", 0);
            shieldMaterial.SetFloat("_Boost", 0.6f);
            shieldMaterial.SetFloat("_RimPower", 2.4f);
            reflectShieldEffect.GetComponentInChildren<ParticleSystemRenderer>().material = shieldMaterial;
            Utils.RegisterEffect(reflectShieldEffect, 1, "", true);

            mpEffect = Assets.Load<GameObject>("ManaEffect");
            Utils.RegisterEffect(mpEffect, 1, "", true);

            
            hitEffect = Assets.Load<GameObject>("HitEffect");
            Utils.RegisterEffect(hitEffect, 1, "Play_Sora_Key_Hit", true);

            recoveryHitEffect = Assets.Load<GameObject>("RecoveryHitEffect");
            Utils.RegisterEffect(recoveryHitEffect, 1, "Play_Sora_Guard", true);

            waterCastEffect = Assets.Load<GameObject>("WatergaCastEffect");
            Utils.RegisterEffect(waterCastEffect, 2, "", true);

            cureEffect = Assets.Load<GameObject>("HealEffect");
            Utils.RegisterEffect(cureEffect, 2, "Play_Sora_Heal", true);

            waterImpactEffect = Assets.Load<GameObject>("WaterExplosion");
            Utils.RegisterEffect(waterImpactEffect, 1.2f, "Play_Sora_Water_Explosion", true);

            // Cloned without network registration; it only serves as the blizzard projectile's
            // overlap impact effect.
            blizzardImpactEffect = PrefabAPI.InstantiateClone(Load<GameObject>("RoR2/Base/Common/VFX/OmniImpactVFXFrozen.prefab"), "SoraBlizzardImpactEffect", false);
            Utils.RegisterEffect(blizzardImpactEffect, 1f, "Play_Sora_Blizzard_Hit", true);

            aeroDotZoneHitEffect = PrefabAPI.InstantiateClone(Load<GameObject>("RoR2/Base/LunarSkillReplacements/LunarNeedleExplosionEffect.prefab"), "SoraAeroDotZoneHitEffect", false);
            // Ring and Explosion share one game material by name; Explosion also squeezes its main
            // texture to 0.9 horizontal tiling. Flash gets a copied tracer material with vertex
            // colour turned off and a blue-tint ramp.
            foreach (var particles in aeroDotZoneHitEffect.GetComponentsInChildren<ParticleSystemRenderer>(true))
            {
                string name = particles.name;
                if (name == "Ring")
                {
                    particles.material = Load<Material>("RoR2/Base/Huntress/matOmniRing2Huntress.mat");
                }
                if(name == "Explosion")
                {
                    particles.material = Load<Material>("RoR2/Base/Huntress/matOmniRing2Huntress.mat");
                    particles.material.SetTextureScale("_MainTex", new Vector2(0.9f, 1f));
                }
                if (name == "Flash")
                {
                    Material mat = UnityEngine.Object.Instantiate(Load<Material>("RoR2/Base/Common/VFX/matTracerBright.mat"));
                    mat.DisableKeyword("VERTEXCOLOR");
                    mat.SetTexture("_RemapTex", Load<Texture2D>("RoR2/Base/Common/ColorRamps/texRampGenericBluetint.png"));
                    particles.material = mat;
                }
            }
            Utils.RegisterEffect(aeroDotZoneHitEffect, 0.35f, "Play_Sora_Wind_Hit", true);



            // Ghost built from the mod's blizzard asset. Precondition: a child ParticleSystem
            // named "GameObject" must exist, or Array.Find returns null and the rotation call
            // throws.
            blizzardProjectileGhost = PrefabAPI.InstantiateClone(Assets.Load<GameObject>("BlizzardProjectile"), "SoraBlizzardProjectileGhost", false);
            blizzardProjectileGhost.AddComponent<RoR2.Projectile.ProjectileGhostController>();
            var rotation = Array.Find<ParticleSystem>(blizzardProjectileGhost.GetComponentsInChildren<ParticleSystem>(), x => x.name == "GameObject");
            Utils.AddRotationComponent(rotation.gameObject, 720, RotateAroundAxis.RotationAxis.ZAxis);

            // The gameplay side reuses the game's piercing FMJ projectile. Its hitbox is enlarged
            // to 3.5 by 3.5 by 4 and pulled back 1 unit, so hits start slightly behind the
            // projectile origin.
            blizzardProjectile = PrefabAPI.InstantiateClone(Load<GameObject>("RoR2/Base/Commando/FMJRamping.prefab"), "SoraBlizzardProjectile", true);
            var hitbox = blizzardProjectile.GetComponentInChildren<HitBox>();
            hitbox.transform.localScale = new Vector3(3.5f, 3.5f, 4);
            hitbox.transform.localPosition = new Vector3(0, 0, -1f);

            blizzardProjectile.AddComponent<ProjectileLoopSound>().loopSound = "Play_Sora_Blizzard_Loop";
            blizzardProjectile.GetComponent<RoR2.Projectile.ProjectileController>().ghostPrefab = blizzardProjectileGhost;
            // Hits apply the slow-on-hit damage type. The projectile travels at 110 units per
            // second and deals its full damage coefficient of 1 per overlap hit.
            blizzardProjectile.GetComponent<RoR2.Projectile.ProjectileDamage>().damageType = DamageType.SlowOnHit;
            blizzardProjectile.GetComponent<RoR2.Projectile.ProjectileSimple>().desiredForwardSpeed = 110;
            var overlapAttack = blizzardProjectile.GetComponent<RoR2.Projectile.ProjectileOverlapAttack>();
            overlapAttack.damageCoefficient = 1;
            // Clearing the persistent calls drops any inspector-wired hit handlers the clone
            // inherited from the FMJ prefab.
            overlapAttack.onServerHit.m_PersistentCalls = null;
            overlapAttack.impactEffect = blizzardImpactEffect;
            // ContentAddition registers the projectile so it can be fired by index and spawned on
            // clients.
            ContentAddition.AddProjectile(blizzardProjectile);



            // Same ghost setup as the blizzard ghost, but it searches Transforms, so the
            // "GameObject" child needs no ParticleSystem; it must still exist or the lookup
            // returns null.
            waterProjectileGhost = PrefabAPI.InstantiateClone(Assets.Load<GameObject>("WaterProjectile"), "SoraWaterProjectileGhost", false);
            waterProjectileGhost.AddComponent<RoR2.Projectile.ProjectileGhostController>();
            var rotationGhost = Array.Find<Transform>(waterProjectileGhost.GetComponentsInChildren<Transform>(), x => x.name == "GameObject");
            Utils.AddRotationComponent(rotationGhost.gameObject, 720, RotateAroundAxis.RotationAxis.ZAxis);


            // Based on the mage firebolt. On impact it explodes in a 15-unit radius with the water
            // impact effect and generic damage type.
            waterProjectile = PrefabAPI.InstantiateClone(Load<GameObject>("RoR2/Base/Mage/MageFireboltBasic.prefab"), "SoraWaterProjectile", true);
            waterProjectile.AddComponent<ProjectileLoopSound>().loopSound = "Play_Sora_Water_Projectile";
            waterProjectile.GetComponent<RoR2.Projectile.ProjectileController>().ghostPrefab = waterProjectileGhost;
            var impactExplosion = waterProjectile.GetComponent<RoR2.Projectile.ProjectileImpactExplosion>();
            impactExplosion.impactEffect = waterImpactEffect;
            impactExplosion.blastRadius = 15;
            waterProjectile.GetComponent<RoR2.Projectile.ProjectileDamage>().damageType = DamageType.Generic;
            var projectileSimple = waterProjectile.GetComponent<RoR2.Projectile.ProjectileSimple>();
            // At 55 units per second with a 4-second lifetime, a straight shot reaches about 220
            // units before it expires.
            projectileSimple.desiredForwardSpeed = 55;
            projectileSimple.lifetime = 4;
            ContentAddition.AddProjectile(waterProjectile);

            // Cloned without registration because the mod asset lacks networking. NetworkIdentity
            // must be added before RegisterNetworkPrefab, so this order is needed for the
            // projectile to spawn on clients.
            magnetProjectile = PrefabAPI.InstantiateClone(Assets.Load<GameObject>("MagnetProjectile"), "SoraMagnetProjectile", false);
            magnetProjectile.AddComponent<ProjectileLoopSound>().loopSound = "Play_Sora_Magnet_Projectile_Extended";
            magnetProjectile.AddComponent<UnityEngine.Networking.NetworkIdentity>();
            magnetProjectile.AddComponent<RoR2.Projectile.ProjectileController>();
            magnetProjectile.AddComponent<RoR2.TeamFilter>();
            // A negative force magnitude turns the radial push into a pull toward the centre
            // within 20 units, falling to 0.8 of full strength at the edge.
            var force = magnetProjectile.AddComponent<RoR2.RadialForce>();
            force.radius = 20;
            force.forceCoefficientAtEdge = 0.8f;
            force.forceMagnitude = -5500;
            PrefabAPI.RegisterNetworkPrefab(magnetProjectile);
            // Each spawned magnet removes itself 6.3 seconds after creation.
            magnetProjectile.AddComponent<DestroyOnTimer>().duration = 6.3f;

            // Only the last renderer in the returned order gets the copied indicator material with
            // a shield ramp, lightning cloud mask, scroll vector and purple tint.
            var magnetParticles = magnetProjectile.GetComponentsInChildren<ParticleSystemRenderer>();
            Material newMat = UnityEngine.Object.Instantiate(Load<Material>("RoR2/Base/artifactworld/matArtifactShellExplosionIndicator.mat"));
            newMat.SetTexture("_RemapTex", Load<Texture2D>("RoR2/Base/Common/ColorRamps/texRampShield.png"));
            newMat.SetTexture("_Cloud1Tex", Load<Texture2D>("RoR2/Base/Common/VFX/texLightning2Mask.png"));
            newMat.SetTextureScale("_Cloud1Tex", new Vector2(0.25f, 0.15f));
            newMat.SetVector("_CutoffScroll", new Vector4(-20, 120, 3, 3));
            newMat.SetColor("_TintColor", new Color(0.48235f, 0.28235f, 1));
            magnetParticles[magnetParticles.Length - 1].material = newMat;
            ContentAddition.AddProjectile(magnetProjectile);



            // Cloned lightning impact. Its post-process volume gets a different game profile,
            // assigned to both profile and sharedProfile, and its light is turned yellow.
            thunderHitEffect = PrefabAPI.InstantiateClone(Load<GameObject>("RoR2/Base/Lightning/LightningStrikeImpact.prefab"), "SoraThunderHitEffect", false);
            var post = thunderHitEffect.GetComponentInChildren<PostProcessVolume>();
            post.profile = Load<PostProcessProfile>("RoR2/Base/title/ppLocalGrandparent.asset");
            post.sharedProfile = post.profile;
            thunderHitEffect.GetComponentInChildren<Light>().color = Color.yellow;

            Material flashMaterial = null;
            // Every particle renderer is doubled in size before the name-specific material swaps
            // below.
            foreach (var particles in thunderHitEffect.GetComponentsInChildren<ParticleSystemRenderer>(true))
            {
                particles.transform.localScale = Vector3.one * 2;
                string name = particles.name;
                if(name == "Ring")
                {
                    particles.material = Load<Material>("RoR2/Base/Loader/matLightningLongYellow.mat");
                }
                if (name == "LightningRibbon")
                {
                    particles.trailMaterial = Load<Material>("RoR2/Base/Loader/matLightningLongYellow.mat");
                    particles.trailMaterial.SetTexture("_RemapTex", Load<Texture2D>("RoR2/Base/Common/ColorRamps/texRampLightningYellow.png"));
                    // The first LightningRibbon trail material is cached for Flash Lines. Renderer
                    // order matters: any Flash Lines visited before a LightningRibbon gets a null
                    // material.
                    if (!flashMaterial) flashMaterial = particles.trailMaterial;
                }
                if(name == "Flash Lines")
                {
                    particles.material = flashMaterial;
                }
                if(name == "Sphere")
                {
                    particles.material = Load<Material>("RoR2/Base/Common/VFX/matJellyfishLightningSphere.mat");
                    particles.material.SetTexture("_RemapTex", Load<Texture2D>("RoR2/DLC1/Common/ColorRamps/texRampMinorConstructElectric.png"));
                }
                if (name == "Flash")
                {
                    particles.material = Load<Material>("RoR2/Base/Common/VFX/matTracerBright.mat");
                    particles.material.SetColor("_TintColor", Color.yellow);
                }
            }
            Utils.RegisterEffect(thunderHitEffect, -1, "Play_Sora_Thunder_Hit", true);



            // Network-registered clone of a game beam damage zone. It lasts 5 seconds, hits with
            // coefficient 1, plays the wind start, loop and end sounds, and shows the aero hit
            // effect on impact.
            aeroDotZone = PrefabAPI.InstantiateClone(Load<GameObject>("RoR2/DLC1/VoidRaidCrab/VoidRaidCrabMultiBeamDotZone.prefab"), "SoraAeroDotZone", true);
            aeroDotZone.GetComponent<RoR2.Projectile.ProjectileController>().startSound = "Play_Sora_Wind_Start";
            var dotZone = aeroDotZone.GetComponent<RoR2.Projectile.ProjectileDotZone>();
            dotZone.lifetime = 5;
            dotZone.impactEffect = aeroDotZoneHitEffect;
            dotZone.soundLoopString = "Play_Sora_Wind_Loop";
            dotZone.soundLoopStopString = "Play_Sora_Wind_End";
            // Replacing onEnd's persistent calls with an empty group drops any end callbacks
            // inherited from the source prefab.
            dotZone.onEnd.m_PersistentCalls = new UnityEngine.Events.PersistentCallGroup();
            dotZone.damageCoefficient = 1;
            UnityEngine.Object.Destroy(aeroDotZone.GetComponentInChildren<RoR2.TeamAreaIndicator>());
            // Precondition: at least three mesh renderers, with inactive ones included. Index 1 is
            // kept, restyled and stretched six times along Z; indices 0 and 2 are destroyed.
            var indicators = aeroDotZone.GetComponentsInChildren<MeshRenderer>(true);
            indicators[1].material = Load<Material>("RoR2/Base/Captain/matCaptainSupplyDropAreaIndicator2.mat");
            indicators[1].transform.localScale = new Vector3(1, 1, 6);
            UnityEngine.Object.Destroy(indicators[0].gameObject);
            UnityEngine.Object.Destroy(indicators[2].gameObject);

            // Every particle object of the source zone is removed, so the visible effect comes
            // only from the AeroEffect child added below.
            foreach (var particles in aeroDotZone.GetComponentsInChildren<ParticleSystem>(true))
            {
                UnityEngine.Object.Destroy(particles.gameObject);
            }

            var aeroHitbox = aeroDotZone.GetComponentInChildren<HitBox>(true);
            // Two copies of the first hitbox are placed under the same parent at 25 and 70 degrees
            // yaw, spreading the hit area around the zone.
            UnityEngine.Object.Instantiate(aeroHitbox, aeroHitbox.transform.position, Quaternion.Euler(0,25,0), aeroHitbox.transform.parent);
            UnityEngine.Object.Instantiate(aeroHitbox, aeroHitbox.transform.position, Quaternion.Euler(0,70,0), aeroHitbox.transform.parent);
            // The hitboxes are gathered again after copying, so the group's list includes the
            // copies. Each one is resized to 1.75 by 3 by 1.75.
            var hitboxes = aeroDotZone.GetComponentsInChildren<HitBox>(true);
            foreach(var h in hitboxes)
            {
                h.transform.localScale = new Vector3(1.75f, 3 , 1.75f);
            }
            aeroDotZone.GetComponent<RoR2.HitBoxGroup>().hitBoxes = hitboxes;

            // The mod's aero visual is parented to the zone at three times its size and 5 units
            // below the zone origin. The whole zone then gets a scale-in component over 0.3
            // seconds, easing from 0.35 to full size.
            GameObject aeroEffect = UnityEngine.Object.Instantiate(Assets.Load<GameObject>("AeroEffect"), aeroDotZone.transform.position, Quaternion.identity, aeroDotZone.transform);
            aeroEffect.transform.localScale = Vector3.one * 3; 
            aeroEffect.transform.localPosition = new Vector3(0, -5,0);
            Utils.AddScaleComponent(aeroDotZone, 0.30f, AnimationCurve.EaseInOut(0, 0.35f, 1f, 1f));
            aeroDotZone.GetComponentInChildren<UnityEngine.Light>().color = new Color(0.5f,1,1);

            // Disabling every AnimateShaderAlpha, including inactive ones, stops the inherited
            // fade animations on the zone's remaining visuals.
            foreach(var shader in aeroDotZone.GetComponentsInChildren<AnimateShaderAlpha>(true))
            {
                shader.enabled = false;
            }
            ContentAddition.AddProjectile(aeroDotZone);



            // Cloned game proc text. The localisation controller is destroyed because it would
            // otherwise replace the literal text with its language token.
            reflectProc = PrefabAPI.InstantiateClone(Load<GameObject>("RoR2/Base/Bear/BearProc.prefab"), "SoraReflectProcEffect", false);
            reflectProc.GetComponentInChildren<TextMeshPro>().text = "REFLECTED!";
            UnityEngine.Object.Destroy(reflectProc.GetComponentInChildren<LanguageTextMeshController>());
            Utils.RegisterEffect(reflectProc, -1, "Play_Sora_Reflect", true);

            aimIndicator = Assets.Load<GameObject>("Crosshair");
            // The aim indicator's ChildLocator must define "Close", "Ranged" and "Melee". The
            // three rings spin about Z at -105, -95 and 115, so the last one turns the opposite
            // way.
            var child = aimIndicator.GetComponent<ChildLocator>();
            Utils.AddRotationComponent(child.FindChild("Close").gameObject, -105, RotateAroundAxis.RotationAxis.ZAxis);
            Utils.AddRotationComponent(child.FindChild("Ranged").gameObject, -95, RotateAroundAxis.RotationAxis.ZAxis);
            Utils.AddRotationComponent(child.FindChild("Melee").gameObject, 115, RotateAroundAxis.RotationAxis.ZAxis);

            // The key ghost gets a ghost controller and ProjectileGhostSkinBehaviour. Its first
            // child gets a scale component of 0.2 and spins about X at 1440.
            keyProjectileGhost = PrefabAPI.InstantiateClone(Assets.Load<GameObject>("KeyProjectile"), "SoraKeybladeProjectileGhost", false);
            keyProjectileGhost.AddComponent<RoR2.Projectile.ProjectileGhostController>();
            keyProjectileGhost.AddComponent<ProjectileGhostSkinBehaviour>();
            var spin = keyProjectileGhost.transform.GetChild(0).gameObject;
            Utils.AddScaleComponent(spin, 0.2f);
            Utils.AddRotationComponent(spin, 1440, RotateAroundAxis.RotationAxis.XAxis);

            // Reuses the FMJ projectile again. Its first child is rescaled to 2 by 5 by 3, it
            // flies at 80 units per second, and it plays the recovery hit effect on each overlap
            // hit.
            keyProjectile = PrefabAPI.InstantiateClone(Load<GameObject>("RoR2/Base/Commando/FMJRamping.prefab"), "SoraKeybladeProjectile", true);
            keyProjectile.transform.GetChild(0).transform.localScale = new Vector3(2, 5, 3);
            keyProjectile.AddComponent<ProjectileLoopSound>().loopSound = "Play_Sora_Throw_Loop";
            keyProjectile.GetComponent<RoR2.Projectile.ProjectileSimple>().desiredForwardSpeed = 80;
            keyProjectile.GetComponent<RoR2.Projectile.ProjectileController>().ghostPrefab = keyProjectileGhost;
            keyProjectile.GetComponent<RoR2.Projectile.ProjectileOverlapAttack>().impactEffect = recoveryHitEffect;
            ContentAddition.AddProjectile(keyProjectile);
        }

        /// <summary>
        /// SystemInitializer delays this until ItemCatalog has initialised, so the RoR2Content item
        /// defs below are populated. It needs CreatePrefabs to have created shadowSpawnCard first,
        /// and MainPlugin.shadowMaster to be assigned by then.
        /// </summary>
        [SystemInitializer(typeof(ItemCatalog))]
        static void ItemCatalogInit()
        {
            shadowSpawnCard.prefab = MainPlugin.shadowMaster;
            // Every character spawned from the card is granted 10 BoostHp and 2 BoostDamage.
            shadowSpawnCard.itemsToGrant = new ItemCountPair[]
            {
                new ItemCountPair()
                {
                    itemDef = RoR2Content.Items.BoostHp,
                    count = 10
                },
                new ItemCountPair()
                {
                    itemDef = RoR2Content.Items.BoostDamage,
                    count = 2
                }
            };
        }
    }
}
