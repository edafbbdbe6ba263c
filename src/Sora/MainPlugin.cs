/*
 * Builds and registers a playable survivor and a hostile variant when the plugin loads. Awake
 * binds three config values, loads assets, unlockables and shared prefabs, then runs CreatePrefab,
 * RegisterStates and RegisterCharacter in that fixed order. CreatePrefab clones an existing game
 * body and rewires its model, stats, hurtboxes, hitboxes, skins and state machines, storing the
 * result in the static characterPrefab. RegisterCharacter reads that prefab to build the survivor
 * definition and its skills, then clones the finished prefab into a second body that keeps a
 * single skin and is paired with its own master in shadowMaster. Every content piece is handed to
 * R2API's ContentAddition so the game registers it.
 */
using BepInEx;
using BepInEx.Configuration;
using EntityStates;
using EntityStates.Merc;
using R2API;
using R2API.Networking;
using R2API.Networking.Interfaces;
using R2API.Utils;
using R2API.ContentManagement;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using System.Security;
using System.Security.Permissions;
using System;
using System.Collections.Generic;
using KinematicCharacterController;
using UnityEngine.AddressableAssets;

namespace Sora
{
    /// <summary>
    /// Each listed R2API module is a hard dependency, so BepInEx refuses to load this plugin
    /// without it and loads it first; the calls below use content management, prefab cloning,
    /// loadout skins and language tokens from these modules.
    /// </summary>
    [BepInDependency("com.bepis.r2api.content_management", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.networking", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.prefab", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.loadout", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.sound", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.language", BepInDependency.DependencyFlags.HardDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]
    [BepInPlugin(MODUID, MODNAME, VERSION)]
    public class MainPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Passed to BepInPlugin as the plugin's unique id; NetworkCompatibility above requires
        /// every player to run this mod at this exact VERSION.
        /// </summary>
        public const string MODUID = "com.Garterio.Sora";
        public const string MODNAME = "Sora";
        public const string VERSION = "1.0.1";

        /// <summary>
        /// Registered as the display text behind the SORA_NAME token in RegisterCharacter.
        /// </summary>
        public const string SURVIVORNAME = "Sora";

        public const string SURVIVORNAMEKEY = "SORA";

        /// <summary>
        /// Equivalent to roughly 185, 49, 49 on a 0–255 scale; used both as the body's color and as
        /// the survivor's primary color so the two match.
        /// </summary>
        public static readonly Color characterColor = new Color(0.72549f, 0.19216f, 0.19216f);

        /// <summary>
        /// Set at the end of RegisterCharacter to the master whose body is the single-skin clone;
        /// stays null until Awake has run that far.
        /// </summary>
        public static GameObject shadowMaster;
        /// <summary>
        /// Filled by CreatePrefab and read by every later setup step, so nothing that touches it
        /// may run before CreatePrefab.
        /// </summary>
        public static GameObject characterPrefab;

        /// <summary>
        /// Each entry below is bound in Awake under its own section with the key "Value"; until
        /// Awake runs these stay null.
        /// </summary>
        internal static ConfigEntry<KeyCode> lockTargetKeybind;
        internal static ConfigEntry<bool> enableJPVoice;
        internal static ConfigEntry<float> crosshairSize;

        private void Awake()
        {
            // Defaults are F for the lock key, Japanese voice off and a crosshair scale of 0.75;
            // users change them through the BepInEx config file.
            lockTargetKeybind = Config.Bind<KeyCode>(new ConfigDefinition("Target Lock Keybind", "Value"), KeyCode.F, new ConfigDescription(""));
            enableJPVoice = Config.Bind<bool>(new ConfigDefinition("Enable Japanese Voice Over", "Value"), false, new ConfigDescription(""));
            crosshairSize = Config.Bind<float>(new ConfigDefinition("Crosshair Size", "Value"), 0.75f, new ConfigDescription(""));
            // Assets must be populated first because CreatePrefab and the skill setups load the
            // model, portrait and icons from Assets.MainAssetBundle.
            Assets.PopulateAssets();
            Achievements.RegisterUnlockables();
            // Prefabs.CreatePrefabs has to precede CreatePrefab and SpecialSetup, which read
            // Prefabs.crosshairPrefab and Prefabs.fireIcon.
            Prefabs.CreatePrefabs();
            CreatePrefab();
            // States are registered before RegisterCharacter, whose skill definitions point at
            // these state types.
            RegisterStates();
            RegisterCharacter();
            // Hooks are installed last, after the body, survivor and skills they may look up
            // already exist.
            Hook.Hooks();
        }

        /// <summary>
        /// Takes an existing networked body as a template so all its standard components already
        /// exist, then overrides their fields; the third argument of InstantiateClone registers the
        /// clone for networking.
        /// </summary>
        internal static void CreatePrefab()
        {
            GameObject commandoBody = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Commando/CommandoBody.prefab").WaitForCompletion();
            characterPrefab = PrefabAPI.InstantiateClone(commandoBody, "SoraBody", true);
            // Lets the owning client drive this body's networked state.
            characterPrefab.GetComponent<NetworkIdentity>().localPlayerAuthority = true;
            characterPrefab.AddComponent<SoraBehaviour>();
            // The template's model, camera pivot and aim origin are removed and rebuilt below;
            // Unity's Destroy takes effect at the end of the frame, not immediately.
            UnityEngine.Object.Destroy(characterPrefab.transform.Find("ModelBase").gameObject);
            UnityEngine.Object.Destroy(characterPrefab.transform.Find("CameraPivot").gameObject);
            UnityEngine.Object.Destroy(characterPrefab.transform.Find("AimOrigin").gameObject);
            // The model comes from the mod's asset bundle; it is parented under a fresh ModelBase
            // rather than at the body root so the ModelLocator and CharacterDirection can rotate
            // and offset it separately.
            GameObject model = Assets.MainAssetBundle.LoadAsset<GameObject>("SoraMDL");
            GameObject modelBase = new GameObject("ModelBase");
            modelBase.transform.parent = characterPrefab.transform;
            // ModelBase sits 0.94 units below the body origin; with AimOrigin 2 units above
            // ModelBase, aiming starts 2 − 0.94 = 1.06 units above the body origin.
            modelBase.transform.localPosition = new Vector3(0f, -0.94f, 0f);
            modelBase.transform.localRotation = Quaternion.identity;
            modelBase.transform.localScale = new Vector3(1f, 1f, 1f);
            GameObject aimOrigin = new GameObject("AimOrigin");
            aimOrigin.transform.parent = modelBase.transform;
            aimOrigin.transform.localPosition = new Vector3(0, 2f, 0);
            aimOrigin.transform.localRotation = Quaternion.identity;
            aimOrigin.transform.localScale = Vector3.one;
            Transform modelTransform = model.transform;
            modelTransform.parent = modelBase.transform;
            modelTransform.localPosition = Vector3.zero;
            modelTransform.localScale = new Vector3(1f, 1f, 1f);
            modelTransform.localRotation = Quaternion.identity;
            // CharacterDirection turns ModelBase toward the move or aim direction; root rotation
            // is not used and the model's own Animator is handed to it.
            CharacterDirection characterDirection = characterPrefab.GetComponent<CharacterDirection>();
            characterDirection.moveVector = Vector3.zero;
            characterDirection.targetTransform = modelBase.transform;
            characterDirection.overrideAnimatorForwardTransform = null;
            characterDirection.rootMotionAccumulator = null;
            characterDirection.modelAnimator = model.GetComponentInChildren<Animator>();
            characterDirection.driveFromRootRotation = false;
            characterDirection.turnSpeed = 720f;
            CharacterBody bodyComponent = characterPrefab.GetComponent<CharacterBody>();
            bodyComponent.name = "SoraBody";
            bodyComponent.baseNameToken = "SORA_NAME";
            bodyComponent.subtitleNameToken = "SORA_SUBTITLE";
            // BodyFlags.None is zero, so the OR leaves only ImmuneToExecutes set.
            bodyComponent.bodyFlags = CharacterBody.BodyFlags.None | CharacterBody.BodyFlags.ImmuneToExecutes;
            bodyComponent.rootMotionInMainState = false;
            bodyComponent.mainRootSpeed = 0;
            // Each level stat adds to its base per level gained past the first: at level 3, max
            // health is 110 + 2 × 38 = 186 and damage is 9 + 2 × 2.8 = 14.6.
            bodyComponent.baseMaxHealth = 110f;
            bodyComponent.levelMaxHealth = 38f;
            bodyComponent.baseRegen = 1.45f;
            bodyComponent.levelRegen = 0.28f;
            bodyComponent.baseMaxShield = 0f;
            bodyComponent.levelMaxShield = 0f;
            bodyComponent.baseMoveSpeed = 7f;
            bodyComponent.levelMoveSpeed = 0f;
            bodyComponent.baseAcceleration = 110f;
            bodyComponent.baseJumpPower = 15f;
            bodyComponent.levelJumpPower = 0f;
            bodyComponent.baseDamage = 9f;
            bodyComponent.levelDamage = 2.8f;
            bodyComponent.baseAttackSpeed = 1f;
            bodyComponent.levelAttackSpeed = 0f;
            bodyComponent.baseCrit = 1f;
            bodyComponent.levelCrit = 0f;
            // Armor starts at zero and comes only from levels, 20 per level gained.
            bodyComponent.baseArmor = 0f;
            bodyComponent.levelArmor = 20f;
            // Two jumps in total; sprinting multiplies the 7 base move speed by 1.45, giving
            // 10.15.
            bodyComponent.baseJumpCount = 2;
            bodyComponent.sprintingSpeedMultiplier = 1.45f;
            bodyComponent.wasLucky = false;
            bodyComponent.hideCrosshair = false;
            bodyComponent.aimOriginTransform = aimOrigin.transform;
            bodyComponent.hullClassification = HullClassification.Human;
            // The portrait uses the texture behind the bundle's "portrait" sprite, not the sprite
            // itself.
            bodyComponent.portraitIcon = Assets.MainAssetBundle.LoadAsset<Sprite>("portrait").texture;
            // Uses the crosshair built by Prefabs.CreatePrefabs, which is why that call precedes
            // this method in Awake.
            bodyComponent._defaultCrosshairPrefab = Prefabs.crosshairPrefab;
            bodyComponent.isChampion = false;
            bodyComponent.currentVehicle = null;
            bodyComponent.skinIndex = 0;
            bodyComponent.bodyColor = characterColor;
            // The motor is linked to the CharacterDirection configured above; air control 0.25
            // allows only partial steering in the air.
            CharacterMotor characterMotor = characterPrefab.GetComponent<CharacterMotor>();
            characterMotor.walkSpeedPenaltyCoefficient = 1f;
            characterMotor.characterDirection = characterDirection;
            characterMotor.muteWalkMotion = false;
            characterMotor.mass = 160f;
            characterMotor.airControl = 0.25f;
            characterMotor.disableAirControlUntilCollision = false;
            characterMotor.generateParametersOnAwake = true;
            InputBankTest inputBankTest = characterPrefab.GetComponent<InputBankTest>();
            inputBankTest.moveVector = Vector3.zero;
            CameraTargetParams cameraTargetParams = characterPrefab.GetComponent<CameraTargetParams>();
            // Camera settings come from the game's standard melee camera preset.
            cameraTargetParams.cameraParams = Prefabs.Load<CharacterCameraParams>("RoR2/Base/Common/ccpStandardMelee.asset");
            cameraTargetParams.cameraPivotTransform = null;
            cameraTargetParams.recoil = Vector2.zero;
            cameraTargetParams.dontRaycastToPivot = false;
            // Points the ModelLocator at the new model and ModelBase, replacing references to the
            // destroyed template objects.
            ModelLocator modelLocator = characterPrefab.GetComponent<ModelLocator>();
            modelLocator.modelTransform = modelTransform;
            modelLocator.modelBaseTransform = modelBase.transform;
            modelLocator.dontReleaseModelOnDeath = false;
            modelLocator.autoUpdateModelTransform = true;
            modelLocator.dontDetatchFromParent = false;
            modelLocator.noCorpse = false;
            modelLocator.normalizeToFloor = false;
            modelLocator.preserveModel = false;
            ChildLocator childLocator = model.GetComponent<ChildLocator>();
            CharacterModel characterModel = model.AddComponent<CharacterModel>();
            // Every skinned mesh in the model becomes one renderer entry with a new material built
            // by Utils.InstantiateMaterial from that mesh's current main texture.
            SkinnedMeshRenderer[] componentsInChildren = model.GetComponentsInChildren<SkinnedMeshRenderer>();
            List<CharacterModel.RendererInfo> list = new List<CharacterModel.RendererInfo>();
            for (int j = 0; j < componentsInChildren.Length; j++)
            {
                list.Add(new CharacterModel.RendererInfo
                {
                    renderer = componentsInChildren[j],
                    defaultMaterial = Utils.InstantiateMaterial(componentsInChildren[j].material.mainTexture),
                    defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                    ignoreOverlays = false
                });
            }
            CharacterModel.RendererInfo[] rendererInfos = list.ToArray();
            characterModel.body = bodyComponent;
            characterModel.baseRendererInfos = rendererInfos;
            characterModel.autoPopulateLightInfos = true;
            characterModel.invisibilityCount = 0;
            characterModel.temporaryOverlays = new List<TemporaryOverlay>();
            // The first skinned mesh found becomes the main renderer, so the model must contain at
            // least one SkinnedMeshRenderer or this indexing throws.
            characterModel.mainSkinnedMeshRenderer = componentsInChildren[0];
            GameObject gameObject = modelTransform.gameObject;
            ModelSkinController modelSkinController = gameObject.AddComponent<ModelSkinController>();
            // All ten skins are built from the same renderer list; the last argument selects which
            // skin Utils.CreateNewSkinDefInfo builds.
            SkinDef defaultSkin = LoadoutAPI.CreateNewSkinDef(Utils.CreateNewSkinDefInfo(rendererInfos, gameObject, "Default"));
            SkinDef valorSkin = LoadoutAPI.CreateNewSkinDef(Utils.CreateNewSkinDefInfo(rendererInfos, gameObject, "Valor"));
            SkinDef wisdomSkin = LoadoutAPI.CreateNewSkinDef(Utils.CreateNewSkinDefInfo(rendererInfos, gameObject, "Wisdom"));
            SkinDef limitSkin = LoadoutAPI.CreateNewSkinDef(Utils.CreateNewSkinDefInfo(rendererInfos, gameObject, "Limit"));
            SkinDef masterSkin = LoadoutAPI.CreateNewSkinDef(Utils.CreateNewSkinDefInfo(rendererInfos, gameObject, "Master"));
            SkinDef finalSkin = LoadoutAPI.CreateNewSkinDef(Utils.CreateNewSkinDefInfo(rendererInfos, gameObject, "Final"));
            SkinDef antiSkin = LoadoutAPI.CreateNewSkinDef(Utils.CreateNewSkinDefInfo(rendererInfos, gameObject, "Anti"));
            SkinDef christmasSkin = LoadoutAPI.CreateNewSkinDef(Utils.CreateNewSkinDefInfo(rendererInfos, gameObject, "Christmas"));
            SkinDef halloweenSkin = LoadoutAPI.CreateNewSkinDef(Utils.CreateNewSkinDefInfo(rendererInfos, gameObject, "Halloween"));
            SkinDef rikuSkin = LoadoutAPI.CreateNewSkinDef(Utils.CreateNewSkinDefInfo(rendererInfos, gameObject, "Riku"));
            // Array order defines skin indices; RegisterCharacter takes index 6 (antiSkin) for the
            // hostile clone, so reordering these changes that clone's look.
            modelSkinController.skins = new SkinDef[]
                {
                    defaultSkin,
                    valorSkin,
                    wisdomSkin,
                    limitSkin,
                    masterSkin,
                    finalSkin,
                    antiSkin,
                    christmasSkin,
                    halloweenSkin,
                    rikuSkin
                };
            HealthComponent healthComponent = characterPrefab.GetComponent<HealthComponent>();
            // Starts current health at the 110 base maximum and clears every other pool.
            healthComponent.health = bodyComponent.baseMaxHealth;
            healthComponent.shield = 0f;
            healthComponent.barrier = 0f;
            healthComponent.magnetiCharge = 0f;
            healthComponent.body = null;
            healthComponent.dontShowHealthbar = false;
            healthComponent.globalDeathEventChanceCoefficient = 1f;
            Interactor interactor = characterPrefab.GetComponent<Interactor>();
            interactor.maxInteractionDistance = 3f;
            InteractionDriver interactionDriver = characterPrefab.GetComponent<InteractionDriver>();
            interactionDriver.highlightInteractor = true;
            SfxLocator sfxLocator = characterPrefab.GetComponent<SfxLocator>();
            sfxLocator.deathSound = "Play_ui_player_death";
            sfxLocator.barkSound = "";
            sfxLocator.openSound = "";
            sfxLocator.landingSound = "Play_char_land";
            sfxLocator.fallDamageSound = "Play_char_land_fall_damage";
            sfxLocator.aliveLoopStart = "";
            sfxLocator.aliveLoopStop = "";
            characterPrefab.GetComponent<Rigidbody>().mass = 100f;
            // Each collider anywhere under the model is turned into a hurtbox on the precise-hit
            // layer, all feeding the same HealthComponent.
            Collider[] colliders = model.GetComponentsInChildren<Collider>();
            HurtBoxGroup hurtBoxGroup = model.AddComponent<HurtBoxGroup>();
            List<HurtBox> hurtBoxes = new List<HurtBox>();
            for (int i = 0; i < colliders.Length; i++)
            {
                HurtBox hurtBox = colliders[i].gameObject.AddComponent<HurtBox>();
                hurtBox.gameObject.layer = LayerIndex.entityPrecise.intVal;
                hurtBox.healthComponent = healthComponent;
                hurtBox.isBullseye = true;
                hurtBox.damageModifier = HurtBox.DamageModifier.Normal;
                hurtBox.hurtBoxGroup = hurtBoxGroup;
                // Every hurtbox gets index 0 and overwrites mainHurtBox, so after the loop the
                // main hurtbox is the one on the last collider found; with no colliders the group
                // ends up empty with no main hurtbox.
                hurtBox.indexInGroup = 0;
                hurtBoxGroup.mainHurtBox = hurtBox;
                hurtBoxGroup.bullseyeCount = 1;
                hurtBoxes.Add(hurtBox);
            }
            hurtBoxGroup.hurtBoxes = hurtBoxes.ToArray();
            // Three named hitboxes are placed on the model: the two slashes 1 unit up and 1.5
            // forward, the finisher one slightly larger, and the wide "Fire" box centered 1 unit
            // up.
            Utils.CreateHitbox("Slash", model.transform, new Vector3(4.2f, 4.2f, 5.7f)).transform.localPosition = new Vector3(0f, 1f, 1.5f);
            Utils.CreateHitbox("FinisherSlash", model.transform, new Vector3(4.5f, 4.5f, 6.2f)).transform.localPosition = new Vector3(0f, 1f, 1.5f);
            Utils.CreateHitbox("Fire", model.transform, new Vector3(12f, 7f, 12f)).transform.localPosition = new Vector3(0f, 1f, 0f);
            KinematicCharacterMotor kinematicCharacterMotor = characterPrefab.GetComponent<KinematicCharacterMotor>();
            // Links the kinematic motor to the CharacterMotor so movement callbacks reach it.
            kinematicCharacterMotor.CharacterController = characterMotor;
            FootstepHandler footstepHandler = model.AddComponent<FootstepHandler>();
            footstepHandler.baseFootstepString = "Play_player_footstep";
            footstepHandler.sprintFootstepOverrideString = "";
            footstepHandler.enableFootstepDust = true;
            // Footstep dust uses the game's generic dust prefab, loaded synchronously like the
            // template body.
            footstepHandler.footstepDustPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Common/VFX/GenericFootstepDust.prefab").WaitForCompletion();
            // GetComponent returns the body's first EntityStateMachine; its idle state becomes
            // CharacterMain, and the same machine receives the death state below.
            EntityStateMachine entityStateMachine = bodyComponent.GetComponent<EntityStateMachine>();
            entityStateMachine.mainStateType = new SerializableEntityStateType(typeof(CharacterMain));
            CharacterDeathBehavior characterDeathBehavior = characterPrefab.GetComponent<CharacterDeathBehavior>();
            characterDeathBehavior.deathStateMachine = characterPrefab.GetComponent<EntityStateMachine>();
            characterDeathBehavior.deathState = new SerializableEntityStateType(typeof(GenericCharacterDeath));
            NetworkStateMachine networkStateMachine = bodyComponent.GetComponent<NetworkStateMachine>();
            // Every EntityStateMachine on the body is listed so the NetworkStateMachine
            // synchronizes all of them, including ones used by skills.
            networkStateMachine.stateMachines = bodyComponent.GetComponents<EntityStateMachine>();
            // The body is registered only after all component setup so the registered prefab is
            // complete.
            ContentAddition.AddBody(characterPrefab);
        }

        /// <summary>
        /// Must run after CreatePrefab and RegisterStates; it also runs SkillSetup before cloning,
        /// so the hostile body copies the finished skills and skins.
        /// </summary>
        private void RegisterCharacter()
        {
            string contextdescription = "<style=cSub>\r\n\r\n< ! > " + Environment.NewLine +
                                        "<style=cSub>\r\n\r\n< ! > " + Environment.NewLine +
                                        "<style=cSub>\r\n\r\n< ! > " + Environment.NewLine +
                                        "<style=cSub>\r\n\r\n< ! > ";
            string outro = "..and so he left, his hearts at peace.";
            string death = "..and so he vanished, fallen into the cold hands of darkness.";
            // These tokens match the ones assigned to the body and survivor definition; a changed
            // key on one side leaves raw token text in the UI.
            LanguageAPI.Add("SORA_NAME", SURVIVORNAME);
            LanguageAPI.Add("SORA_DESCRIPTION", contextdescription);
            LanguageAPI.Add("SORA_SUBTITLE", "Kind Heart");
            LanguageAPI.Add("SORA_OUTRO", outro);
            LanguageAPI.Add("SORA_FAIL", death);
            SurvivorDef survivorDef = ScriptableObject.CreateInstance<SurvivorDef>();
            // No unlockable is required, so the survivor is available from the start.
            survivorDef.cachedName = "SORA_NAME";
            survivorDef.unlockableDef = null;
            survivorDef.descriptionToken = "SORA_DESCRIPTION";
            survivorDef.primaryColor = characterColor;
            survivorDef.bodyPrefab = characterPrefab;
            // The lobby display model is generated from the body's ModelBase through
            // Utils.NewDisplayModel.
            survivorDef.displayPrefab = Utils.NewDisplayModel(characterPrefab.GetComponent<ModelLocator>().modelBaseTransform.gameObject, "SoraDisplay");
            survivorDef.outroFlavorToken = "SORA_OUTRO";
            // A low sort position of 0.2 places the survivor early in the selection list.
            survivorDef.desiredSortPosition = 0.2f;
            survivorDef.mainEndingEscapeFailureFlavorToken = "SORA_FAIL";
            ContentAddition.AddSurvivorDef(survivorDef);
            // Skills are configured on characterPrefab here, before any clone is made from it
            // below.
            SkillSetup();
            // A master cloned from a stock monster master is pointed at this body; bodyPrefab is
            // assigned after AddMaster, which still works because the registered object is the
            // same instance.
            GameObject clone = PrefabAPI.InstantiateClone(Prefabs.Load<GameObject>("RoR2/Base/Merc/MercMonsterMaster.prefab"), "SoraMaster", true);
            ContentAddition.AddMaster(clone);
            CharacterMaster component = clone.GetComponent<CharacterMaster>();
            component.bodyPrefab = characterPrefab;

            LanguageAPI.Add("SORA_HEARTLESS_NAME", "Heartless Sora");
            LanguageAPI.Add("SORA_HEARTLESS_SUBTITLE", "Darkness Fallen");
            // Clones the finished body, including SoraBehaviour, skills and skins; the clone's
            // first child is destroyed and isShadow is set on its behaviour.
            GameObject HeartlessSora = PrefabAPI.InstantiateClone(characterPrefab, "HeartlessSoraBody", true);
            UnityEngine.Object.Destroy(HeartlessSora.transform.GetChild(0).gameObject);
            HeartlessSora.GetComponent<SoraBehaviour>().isShadow = true;
            CharacterBody bodyComponent = HeartlessSora.GetComponent<CharacterBody>();
            bodyComponent.name = "HeartlessSoraBody";
            bodyComponent.baseNameToken = "SORA_HEARTLESS_NAME";
            bodyComponent.subtitleNameToken = "SORA_HEARTLESS_SUBTITLE";
            // The clone's skin list is cut to the single entry at index 6, so every spawn of the
            // clone uses that skin.
            ModelSkinController modelSkinController = HeartlessSora.GetComponent<ModelLocator>().modelTransform.GetComponent<ModelSkinController>();
            SkinDef skinDef = modelSkinController.skins[6];
            modelSkinController.skins = new SkinDef[]
            {
                skinDef
            };
            // The clone gets its own master from the same stock template; it is kept in the static
            // shadowMaster so other code can spawn it.
            shadowMaster = PrefabAPI.InstantiateClone(Prefabs.Load<GameObject>("RoR2/Base/Merc/MercMonsterMaster.prefab"), "HeartlessMaster", true);
            CharacterMaster heartlessMaster = shadowMaster.GetComponent<CharacterMaster>();
            heartlessMaster.bodyPrefab = HeartlessSora;
            ContentAddition.AddBody(HeartlessSora);
            ContentAddition.AddMaster(shadowMaster);
        }

        /// <summary>
        /// Each state type used by the skills and body is registered with the content system; the
        /// success flag is overwritten each time and never read.
        /// </summary>
        private void RegisterStates()
        {
            bool success;
            ContentAddition.AddEntityState<Primary>(out success);
            ContentAddition.AddEntityState<Secondary>(out success);
            ContentAddition.AddEntityState<Utility>(out success);
            ContentAddition.AddEntityState<Dodge>(out success);
            ContentAddition.AddEntityState<Dash>(out success);
            ContentAddition.AddEntityState<DashEnd>(out success);
            ContentAddition.AddEntityState<Special>(out success);
            ContentAddition.AddEntityState<CharacterMain>(out success);
            ContentAddition.AddEntityState<GlideState>(out success);
            ContentAddition.AddEntityState<BodyInterruptState>(out success);
        }

        private void SkillSetup()
        {
            // DestroyImmediate removes the skill components inherited from the template at once;
            // Destroy would defer until the end of the frame, leaving the old components beside
            // the new ones being added.
            foreach (GenericSkill obj in characterPrefab.GetComponentsInChildren<GenericSkill>())
            {
                DestroyImmediate(obj);
            }
            // Each setup call fills one SkillLocator slot with a newly created GenericSkill.
            PassiveSetup();
            PrimarySetup();
            SecondarySetup();
            UtilitySetup();
            SpecialSetup();
        }

        private void PassiveSetup()
        {
            SkillLocator component = characterPrefab.GetComponent<SkillLocator>();
            LanguageAPI.Add("SORA_PASSIVE_NAME", "<color=#0172eb>Kingdom Key</color>");
            LanguageAPI.Add("SORA_PASSIVE_DESCRIPTION", "The Kingdom Key gives Sora special magic abilities." + Environment.NewLine +
                                                        "Passively hover in the air. Additionally, holding the Jump key causes Sora to <style=cIsUtility>slide forward</style>." + Environment.NewLine +
                                                        "Sora has a <color=#0172eb>MP Gauge</color> that lets him cast Magic for a <color=#0172eb>MP</color> cost. When <color=#0172eb>MP</color> reaches 0, Sora enters a <color=#e1279f>Recovery State</color> for <style=cIsUtility>20s</style>, during that period Magic can't be cast and <style=cIsDamage>Attack</style> is greatly empowered.");
            // Only the passive's display fields are set: name, description and icon; no skill
            // definition is attached to it.
            component.passiveSkill.enabled = true;
            component.passiveSkill.skillNameToken = "SORA_PASSIVE_NAME";
            component.passiveSkill.skillDescriptionToken = "SORA_PASSIVE_DESCRIPTION";
            component.passiveSkill.icon = Assets.MainAssetBundle.LoadAsset<Sprite>("passiveIcon");
        }

        private void PrimarySetup()
        {
            SkillLocator component = characterPrefab.GetComponent<SkillLocator>();
            LanguageAPI.Add("SORA_M1", "Attack");
            LanguageAPI.Add("SORA_M1_DESCRIPTION", "Attack forward with your Keyblade for <style=cIsDamage>275%</style>/<color=#e1279f>325%</color> <style=cIsDamage>damage</style>. Every third attack is a combo finisher that deals <style=cIsDamage>325%</style>/<color=#e1279f>385%</color> <style=cIsDamage>damage</style>. Kills restore <color=#0172eb>7 MP</color>. While in <color=#e1279f>Recovery State</color> all attacks can combo into each other, additionally have increased <style=cIsDamage>knockback</style> to ground enemies, flying enemies have a <style=cIsDamage>50% chance on hit</style> to be <style=cIsDamage>stunned</style> for <style=cIsUtility>0.5s</style>, and quickly <style=cIsDamage>dash</style> through them while they're <style=cIsDamage>Lock-On</style>.");
            SoraSkillDef attackSkillDef = ScriptableObject.CreateInstance<SoraSkillDef>();
            // The primary runs on the "Body" state machine while the other three use "Weapon", so
            // an attack replaces the body's main state rather than layering over it.
            attackSkillDef.activationState = new SerializableEntityStateType(typeof(Primary));
            attackSkillDef.activationStateMachineName = "Body";
            // Zero max stock and zero required and consumed stock mean the attack never waits on
            // charges.
            attackSkillDef.baseMaxStock = 0;
            attackSkillDef.baseRechargeInterval = 0f;
            attackSkillDef.beginSkillCooldownOnSkillEnd = true;
            attackSkillDef.canceledFromSprinting = false;
            attackSkillDef.fullRestockOnAssign = true;
            attackSkillDef.interruptPriority = InterruptPriority.Any;
            attackSkillDef.isCombatSkill = true;
            // With mustKeyPress false, holding the button keeps reactivating the attack;
            // activation also ends sprinting.
            attackSkillDef.mustKeyPress = false;
            attackSkillDef.cancelSprintingOnActivation = true;
            attackSkillDef.rechargeStock = 0;
            attackSkillDef.requiredStock = 0;
            attackSkillDef.stockToConsume = 0;
            attackSkillDef.icon = Assets.MainAssetBundle.LoadAsset<Sprite>("attackIcon");
            attackSkillDef.skillDescriptionToken = "SORA_M1_DESCRIPTION";
            attackSkillDef.skillName = "SORA_M1";
            attackSkillDef.skillNameToken = "SORA_M1";
            ContentAddition.AddSkillDef(attackSkillDef);
            component.primary = Utils.NewGenericSkill(characterPrefab, attackSkillDef);
        }

        private void SecondarySetup()
        {
            SkillLocator component = characterPrefab.GetComponent<SkillLocator>();
            LanguageAPI.Add("SORA_M2", "Strike Raid");
            LanguageAPI.Add("SORA_M2_DESCRIPTION", "<style=cIsDamage>Slayer</style>. Throw your Keyblade, <style=cIsDamage>piercing</style> enemies in it's path for <style=cIsDamage>460% damage</style>. Deals an increased <style=cIsDamage>40% damage</style> for every enemy it passes through. Enemies killed by it drop a <color=#0172eb>MP</color> orb, that restores <color=#0172eb>12 MP</color>.");
            SoraSkillDef swordSkillDef = ScriptableObject.CreateInstance<SoraSkillDef>();
            swordSkillDef.activationState = new SerializableEntityStateType(typeof(Secondary));
            swordSkillDef.activationStateMachineName = "Weapon";
            // One charge that refills every 5 seconds, with the timer starting only when the throw
            // state ends.
            swordSkillDef.baseMaxStock = 1;
            swordSkillDef.baseRechargeInterval = 5f;
            swordSkillDef.beginSkillCooldownOnSkillEnd = true;
            swordSkillDef.canceledFromSprinting = false;
            swordSkillDef.fullRestockOnAssign = false;
            swordSkillDef.interruptPriority = InterruptPriority.Skill;
            swordSkillDef.isCombatSkill = true;
            swordSkillDef.mustKeyPress = false;
            swordSkillDef.cancelSprintingOnActivation = false;
            swordSkillDef.rechargeStock = 1;
            swordSkillDef.requiredStock = 1;
            swordSkillDef.stockToConsume = 1;
            swordSkillDef.icon = Assets.MainAssetBundle.LoadAsset<Sprite>("throwIcon");
            swordSkillDef.skillDescriptionToken = "SORA_M2_DESCRIPTION";
            swordSkillDef.skillName = "SORA_M2";
            swordSkillDef.skillNameToken = "SORA_M2";
            // Adds the game's Slayer keyword panel to the skill tooltip.
            swordSkillDef.keywordTokens = new string[]{ "KEYWORD_SLAYER" };
            ContentAddition.AddSkillDef(swordSkillDef);
            component.secondary = Utils.NewGenericSkill(characterPrefab, swordSkillDef);
        }

        private void UtilitySetup()
        {
            SkillLocator component = characterPrefab.GetComponent<SkillLocator>();
            LanguageAPI.Add("SORA_UTIL", "Dodge/Slide");
            LanguageAPI.Add("SORA_UTIL_DESCRIPTION", "Tap to <style=cIsDamage>Dodge</style> a short distance, and become <style=cIsDamage>invulnerable</style> for <style=cIsUtility>0.31s</style>. <style=cIsUtility>Cooldown</style> is <style=cIsDamage>reduced</style> by <style=cIsUtility>1s</style>." + Environment.NewLine + 
                                                        "Hold to <style=cIsDamage>Slide</style> a long distance, and become <style=cIsDamage>invulnerable</style> for <style=cIsUtility>0.18s</style>.");
            SoraSkillDef rollSkillDef = ScriptableObject.CreateInstance<SoraSkillDef>();
            rollSkillDef.activationState = new SerializableEntityStateType(typeof(Utility));
            rollSkillDef.activationStateMachineName = "Weapon";
            rollSkillDef.baseMaxStock = 1;
            // One charge with a 3 second recharge, again counted from when the state ends; not a
            // combat skill.
            rollSkillDef.baseRechargeInterval = 3f;
            rollSkillDef.beginSkillCooldownOnSkillEnd = true;
            rollSkillDef.canceledFromSprinting = false;
            rollSkillDef.fullRestockOnAssign = false;
            rollSkillDef.interruptPriority = InterruptPriority.Skill;
            rollSkillDef.isCombatSkill = false;
            rollSkillDef.mustKeyPress = false;
            rollSkillDef.cancelSprintingOnActivation = false;
            rollSkillDef.rechargeStock = 1;
            rollSkillDef.requiredStock = 1;
            rollSkillDef.stockToConsume = 1;
            rollSkillDef.icon = Assets.MainAssetBundle.LoadAsset<Sprite>("dodgeIcon");
            rollSkillDef.skillDescriptionToken = "SORA_UTIL_DESCRIPTION";
            rollSkillDef.skillName = "SORA_UTIL";
            rollSkillDef.skillNameToken = "SORA_UTIL";
            ContentAddition.AddSkillDef(rollSkillDef);
            component.utility = Utils.NewGenericSkill(characterPrefab, rollSkillDef);
        }

        private void SpecialSetup()
        {
            // Each string holds the tooltip text for one spell and is concatenated below into a
            // single keyword token shown with the special skill.
            string fan = "<style=cIsDamage>Ignite</style>. Dash forward, unleashing a fire tornado that surrounds Sora for <style=cIsDamage>1000% damage</style>.";
            string bliz = "<style=cIsUtility>Slow</style>. Shoot a <style=cIsDamage>piercing</style> burst of ice crystals for <style=cIsDamage>900% damage</style>.";
            string thun = "Drop a lightning bolt on a target enemy, damaging nearby enemies in a large radius for <style=cIsDamage>750% damage</style>.";
            string wate = "Shoot a slow torrent of water that explodes on contact, damaging enemies in a large radius for <style=cIsDamage>1000% damage</style>.";
            string aero = "Call a hurricane upon a target enemy's location, damaging all nearby enemies in massive area for <style=cIsDamage>1375% damage</style>.";
            string refl = "Sora is surrounded by a barrier of light for <style=cIsUtility>0.85s</style>, reflecting from all incoming damage back to the attacker, while <style=cIsDamage>stunning</style> and <style=cIsDamage>knockbacking back</style>. All nearby projectiles in a small radius are fired back to the attackers, <style=cIsDamage>stunning</style> on contact.";
            string magn = "Create a vortex of of magnetic force that draws in all nearby enemies in a medium radius for <style=cIsUtility>6s</style>.";
            string cure = "<style=cIsHealing>Restore HP</style> based on the amount of <color=#0172eb>MP</color> used. Nearby allies are <style=cIsHealing>healed</style> for 50% of the same amount.";
            // Every spell entry is a keyword-name heading followed by its description, separated
            // by newlines.
            LanguageAPI.Add("SORA_MAGIC_KEYWORD", "<style=cKeywordName><color=#0172eb>Firaga</color></style><style=cSub>" + fan + Environment.NewLine
                                                                 + "<style=cKeywordName><color=#0172eb>Blizzaga</color></style><style=cSub>" + bliz + Environment.NewLine
                                                                 + "<style=cKeywordName><color=#0172eb>Thundaga</color></style><style=cSub>" + thun + Environment.NewLine
                                                                 + "<style=cKeywordName><color=#0172eb>Aeroga</color></style><style=cSub>" + aero + Environment.NewLine
                                                                 + "<style=cKeywordName><color=#0172eb>Reflega</color></style><style=cSub>" + refl + Environment.NewLine
                                                                 + "<style=cKeywordName><color=#0172eb>Magnega</color></style><style=cSub>" + magn + Environment.NewLine
                                                                 + "<style=cKeywordName><color=#0172eb>Curaga</color></style><style=cSub>" + cure);
            SkillLocator component = characterPrefab.GetComponent<SkillLocator>();
            LanguageAPI.Add("SORA_SPEC", "<color=#0172eb>Magic</color>");
            LanguageAPI.Add("SORA_SPEC_DESCRIPTION", "Cast Magic with the power of the elements at the cost of <color=#0172eb>MP</color>.");
            SoraSkillDef magicSkillDef = ScriptableObject.CreateInstance<SoraSkillDef>();
            magicSkillDef.activationState = new SerializableEntityStateType(typeof(Special));
            magicSkillDef.activationStateMachineName = "Weapon";
            // Like the primary, it uses no stock, so the skill does not limit how often it is
            // cast.
            magicSkillDef.baseMaxStock = 0;
            magicSkillDef.baseRechargeInterval = 0f;
            magicSkillDef.beginSkillCooldownOnSkillEnd = true;
            magicSkillDef.canceledFromSprinting = false;
            magicSkillDef.fullRestockOnAssign = false;
            magicSkillDef.interruptPriority = InterruptPriority.Any;
            magicSkillDef.isCombatSkill = true;
            // mustKeyPress true requires a fresh press for each cast, so holding the key does not
            // repeat it.
            magicSkillDef.mustKeyPress = true;
            magicSkillDef.cancelSprintingOnActivation = false;
            magicSkillDef.rechargeStock = 0;
            magicSkillDef.requiredStock = 0;
            magicSkillDef.stockToConsume = 0;
            // The icon comes from Prefabs, not the asset bundle, so Prefabs.CreatePrefabs must
            // have run first.
            magicSkillDef.icon = Prefabs.fireIcon;
            magicSkillDef.skillDescriptionToken = "SORA_SPEC_DESCRIPTION";
            magicSkillDef.skillName = "SORA_SPEC";
            magicSkillDef.skillNameToken = "SORA_SPEC";
            // Links the combined spell text registered above as a keyword panel on this skill's
            // tooltip.
            magicSkillDef.keywordTokens = new string[]{ "SORA_MAGIC_KEYWORD" };
            ContentAddition.AddSkillDef(magicSkillDef);
            component.special = Utils.NewGenericSkill(characterPrefab, magicSkillDef);
        }
    }
}
