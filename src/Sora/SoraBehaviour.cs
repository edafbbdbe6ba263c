/*
 * Drives a survivor's MP resource, its spell selection menu, lock-on targeting and extra HUD
 * pieces, and relays target locking and animator values over UNet. The per-frame work runs inside
 * a hook on the HUD's Update, which OnEnable registers and OnDisable removes. Each update first
 * checks the current lock or finds a nearby target. When the HUD shows this body, it builds the MP
 * bar and magic menu once and then refreshes them every update. ConsumeMP and AddMP spend and gain
 * MP, and an overdraw starts a timed recovery that Recover ends. Commands travel from client to
 * server through the Call/Invoke pairs and the server fans them out as RPCs; serialization syncs
 * no state, so each peer keeps its own MP, selection and targets.
 */
namespace Sora
{
    using On.RoR2.UI;
    using RoR2;
    using RoR2.Skills;
    using System;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.Networking;
    using UnityEngine.UI;
    
    /// <summary>
    /// Needs a CharacterBody on the same GameObject; OnEnable fetches it, and the HUD hook uses it
    /// for position, team, input bank and skills.
    /// </summary>
    internal class SoraBehaviour : NetworkBehaviour {
        
        /// <summary>
        /// Clone of the game's health bar, made by AddBar; while it is null, HUD_Update keeps
        /// trying to build the MP bar and the menu.
        /// </summary>
        public GameObject mpBar;
        
        /// <summary>
        /// When set and body is present, ConsumeMP skips the cost check and goes straight into
        /// recovery with full MP, without changing colors or icons.
        /// </summary>
        public bool isShadow = false;
        
        /// <summary>
        /// Fill image of the MP bar; its fillAmount mirrors mpValue and its color marks normal
        /// versus recovery state.
        /// </summary>
        public Image barImage;
        
        /// <summary>
        /// Text element that shows mpValue as a whole percentage.
        /// </summary>
        public TMPro.TextMeshProUGUI currentMP;
        
        public Image portrait;
        
        public Image mpIcon;
        
        public Image hpIcon;
        
        /// <summary>
        /// Fill image of the game's health bar; hpIcon copies its color every update.
        /// </summary>
        public Image healthBar;
        
        public bool canExecute = true;
        
        public bool canInterrupt = false;
        
        /// <summary>
        /// True from an MP overdraw until Recover runs; while it is set, no spell counts as
        /// affordable and mpValue shows remaining recovery time instead of MP.
        /// </summary>
        public bool inRecovery = false;
        
        /// <summary>
        /// Current MP as a fraction of full, where 1 is full; HUD_Update rounds it to two decimals
        /// and clamps it to 0..1, but AddMP can push it above 1 until that clamp runs.
        /// </summary>
        public float mpValue = 1f;
        
        /// <summary>
        /// Seconds elapsed in the current recovery; reaching recoveryDuration ends it.
        /// </summary>
        public float recoveryStopwatch = 0f;
        
        /// <summary>
        /// Ease-in-out curve from 0 to 1 that animates the magic menu entries over 0.35 seconds of
        /// stopwatch time.
        /// </summary>
        private AnimationCurve curve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        
        /// <summary>
        /// Length of a full recovery in seconds; it also scales how far AddMP advances the
        /// stopwatch during recovery.
        /// </summary>
        public float recoveryDuration = 20f;
        
        public CharacterBody body;
        
        private Animator animator;
        
        private Transform health;
        
        private Transform lv;
        
        private Transform bars;
        
        private GameObject uiSelection;
        
        /// <summary>
        /// Color of the MP bar and icon outside recovery; recoveryColor below replaces it during
        /// recovery.
        /// </summary>
        private Color mpColor = new Color(0.003921569f, 0.4470588f, 0.9215686f);
        
        private Color recoveryColor = new Color(0.8823529f, 0.1529412f, 0.6235294f);
        
        /// <summary>
        /// Upper bound of the close indicator band, and the radius used to find a replacement when
        /// a locked target dies.
        /// </summary>
        public float minCloseDistance = 11.5f;
        
        /// <summary>
        /// Targets at or within this distance show the melee indicator and the brackets.
        /// </summary>
        public float minMeleeDistance = 9f;
        
        public float selfForceMult = 2f;
        
        public float immunityMPGain = 0.12f;
        
        public float glideSpeed = 1.75f;
        
        public float yVelocityDeacceleration = 4f;
        
        public float glideyVelocityDeacceleration = 2.5f;
        
        public float eeee = 7f;
        
        /// <summary>
        /// Rewired player of the first local user; HUD_Update reads its action buttons for locking
        /// and menu scrolling.
        /// </summary>
        public Rewired.Player player;
        
        /// <summary>
        /// Indicator child sprites, found by name once the indicator's visual instance exists; only
        /// one group is shown at a time: lock-on, melee with brackets, close, or ranged.
        /// </summary>
        public SpriteRenderer brackets;
        
        public SpriteRenderer melee;
        
        public SpriteRenderer ranged;
        
        public SpriteRenderer close;
        
        public SpriteRenderer lockOn;
        
        /// <summary>
        /// Nearest candidate from the latest search, refreshed trackerUpdateFrequency times per
        /// second while nothing is locked; may be null.
        /// </summary>
        public RoR2.HurtBox target;

        /// <summary>
        /// Reused for every refresh; SearchForTarget rewrites all its settings except the minimum
        /// distance set in Awake.
        /// </summary>
        private readonly RoR2.BullseyeSearch search = new();

        /// <summary>
        /// Radius and layer mask are set in OnEnable; only the origin changes per use.
        /// </summary>
        private readonly RoR2.SphereSearch sphereSearch = new();
        
        /// <summary>
        /// Greatest angle in degrees allowed between the aim direction and a candidate.
        /// </summary>
        public float maxTrackingAngle = 60f;
        
        /// <summary>
        /// Target searches per second; 10 means one search every 0.1 seconds.
        /// </summary>
        public float trackerUpdateFrequency = 10f;
        
        /// <summary>
        /// Search range, and the distance past which a lock is dropped; OnEnable raises it from 20
        /// to 35.
        /// </summary>
        public float maxTrackingDistance = 20f;
        
        public float dodgeSpeed = 0.32f;
        
        public float dashSpeed = 0.25f;
        
        public float spreadBloom = 5f;
        
        public float maxSpeedScaling = 20f;
        
        public float maxSpeedMult = 3f;
        
        /// <summary>
        /// Its targetTransform follows the lock when there is one, and otherwise the current
        /// target.
        /// </summary>
        private Indicator indicator;
        
        /// <summary>
        /// Time accumulated toward the next search; the remainder carries over, so searches keep a
        /// steady cadence.
        /// </summary>
        private float trackerUpdateStopwatch;
        
        /// <summary>
        /// When set, it overrides the aim direction and the indicator. It is cleared when it goes
        /// out of range, when it is toggled off, or when its death leaves no nearby enemy to move
        /// to.
        /// </summary>
        public HurtBox lockedTarget;
        
        /// <summary>
        /// First camera rig found that targets this body without an override; looked up each update
        /// until one is stored.
        /// </summary>
        public CameraRigController cameraRigController = null;
        
        /// <summary>
        /// Index of the selected spell, kept within 0..7 by the menu code; it indexes magicCosts,
        /// magicIcons and magicSelections, which each hold eight entries.
        /// </summary>
        public int currentMagic = 0;

        /// <summary>
        /// Default skill defs captured from the skill locator; their icons are swapped to show
        /// recovery state and the selected spell, and the change applies wherever that same
        /// SkillDef object is referenced.
        /// </summary>
        public SkillDef primary;

        public SkillDef special;
        
        /// <summary>
        /// Cost of each spell as a fraction of full MP, by index. Entry 7 costs more than a full
        /// bar, so spending it with mpValue at most 1 always starts recovery, and the affordability
        /// checks exempt it.
        /// </summary>
        public float[] magicCosts = new float[] {
                0.1f,
                0.12f,
                0.15f,
                0.12f,
                0.15f,
                0.1f,
                0.3f,
                1.1f};
        
        /// <summary>
        /// Icon for each spell index, copied onto the special skill's icon when the selection input
        /// fires; the order must match magicCosts.
        /// </summary>
        public Sprite[] magicIcons = new Sprite[] {
                Prefabs.fireIcon,
                Prefabs.blizzardIcon,
                Prefabs.thunderIcon,
                Prefabs.waterIcon,
                Prefabs.windIcon,
                Prefabs.reflectIcon,
                Prefabs.magnetIcon,
                Prefabs.cureIcon};

        /// <summary>
        /// Menu entries built from the MagicUI prefab, indexed like magicCosts; null until the HUD
        /// is first built.
        /// </summary>
        private MagicSelection[] magicSelections;

        /// <summary>
        /// Message identifiers that pair each Call method's writer with its Invoke handler through
        /// the static constructor; sender and receiver must agree on every value.
        /// </summary>
        private static int kCmdCmdUpdateAnimatorParameters = -2063375988;

        private static int kRpcRpcUpdateAnimatorParameters = 1954079586;

        private static int kCmdCmdLockTarget = 828092110;

        private static int kRpcRpcLockTarget = -1308131548;

        private static int kRpcRpcAddMP = -548175748;

        // Awake is called when the script instance is being loaded.
        private void Awake() {

            // Set up the bullseye search with default parameters
            this.search.minDistanceFilter = 0.01f;
            this.maxTrackingAngle = 60f;
            // Built here rather than in OnEnable because OnEnable and OnDisable both use it, and
            // Awake runs first.
            this.indicator = new Indicator(base.gameObject, Prefabs.aimIndicator);
        }
        
        /// <summary>
        /// Picks the nearest hurt box that lies within maxTrackingDistance and maxTrackingAngle of
        /// the ray, is in line of sight, is on a team this body can damage, is not part of this
        /// body and is not dead. The result goes into target, or null when none qualifies.
        /// </summary>
        private void SearchForTarget(Ray aimRay) {
            // Set up the search using this survivor body as the source and the
            // given Ray as the aim direction
            search.teamMaskFilter = TeamMask.GetUnprotectedTeams(body.teamComponent.teamIndex);
            search.filterByLoS = true;
            search.searchOrigin = aimRay.origin;
            search.searchDirection = aimRay.direction;
            search.sortMode = BullseyeSearch.SortMode.Distance;
            search.maxDistanceFilter = maxTrackingDistance;
            search.maxAngleFilter = maxTrackingAngle;
            // Candidates must be refreshed after the parameters are set and before the filters,
            // because the filters act on the refreshed list.
            search.RefreshCandidates();
            search.FilterOutGameObject(base.gameObject);
            search.FilterOutDeadEnemies();
            // Results are sorted by distance, so the first is the closest; FirstOrDefault yields
            // null on an empty list.
            target = search.GetResults().FirstOrDefault<HurtBox>();
        }
        
        /// <summary>
        /// Runs on the server and forwards the same arrays to every client.
        /// </summary>
        [Command]
        public void CmdUpdateAnimatorParameters(string[] parameters, float[] values) {
            this.CallRpcUpdateAnimatorParameters(parameters, values);
        }
        
        [ClientRpc]
        public void RpcUpdateAnimatorParameters(string[] parameters, float[] values) {
            // The server, a host included, skips applying; only pure clients set the values.
            // parameters and values are paired by index, so values must be at least as long as
            // parameters.
            if (!animator || (base.isServer)) {
                return;
            }
            for (int c = 0; (c < parameters.Length); c++) {
                animator.SetFloat(parameters[c], values[c]);
            }
        }
        
        /// <summary>
        /// Server side of a lock toggle; it carries no target data and only fans the toggle out to
        /// clients.
        /// </summary>
        [Command]
        public void CmdLockTarget() {
            this.CallRpcLockTarget();
        }
        
        [ClientRpc]
        public void RpcLockTarget() {
            // Nothing identifies the target on the wire. Each client toggles using its own local
            // target, and a client without one does nothing, not even unlock. The owner has
            // already toggled locally and skips its own relay.
            if ((!target || this.isServer || Util.HasEffectiveAuthority(this.gameObject))) {
                return;
            }
            if ((!lockedTarget)) {
                lockedTarget = target;
            }
            else {
                lockedTarget = null;
            }
        }
        
        /// <summary>
        /// Sets the tracking and search parameters, resolves input, body and animator, then
        /// subscribes the HUD hook.
        /// </summary>
        private void OnEnable() {
            indicator.active = true;
            maxTrackingDistance = 35f;
            sphereSearch.radius = minCloseDistance;
            sphereSearch.mask = LayerIndex.entityPrecise.mask;
            // Input comes from the first local user, not from whoever owns this body.
            LocalUser localUser = LocalUserManager.GetFirstLocalUser();
            NetworkUser networkUser = ((localUser != null) ? localUser.currentNetworkUser : null);
            if ((networkUser && (networkUser.inputPlayer != null))) {
                player = networkUser.inputPlayer;
            }
            body = this.GetComponent<CharacterBody>();
            // The animator is looked up only when the model exists; RpcUpdateAnimatorParameters
            // does nothing while it is null.
            if (((body.modelLocator && body.modelLocator.modelTransform))) {
                animator = body.modelLocator.modelTransform.GetComponent<Animator>();
            }
            // Each enabled instance adds its own handler, so the hook runs once per instance on
            // every HUD update; OnDisable must remove it so the hook stops calling into a disabled
            // object.
            HUD.Update += HUD_Update;
        }
        
        private void OnDisable() {
            indicator.active = false;
            HUD.Update -= HUD_Update;
        }
        
        /// <summary>
        /// Spends the cost of the given spell index. Example: with mpValue 0.2, index 2 (cost 0.15)
        /// leaves 0.05. A following index 0 (cost 0.1) is at least 0.05, so recovery begins. An
        /// index outside 0..7 throws on the array read.
        /// </summary>
        public void ConsumeMP(int magicIndex) {
            float mp = magicCosts[magicIndex];
            if ((body && isShadow)) {
                mpValue = 1f;
                inRecovery = true;
                return;
            }
            // A cost equal to or above the remaining MP starts recovery instead of taking MP to
            // zero or below. MP refills to 1 because during recovery mpValue tracks the remaining
            // time, starting full.
            if ((mp >= mpValue)) {
                mpValue = 1f;
                inRecovery = true;
                if (mpIcon) {
                    mpIcon.color = recoveryColor;
                }
                if (barImage) {
                    barImage.color = recoveryColor;
                }
                if (primary) {
                    primary.icon = Prefabs.recoveryAttackIcon;
                }
                return;
            }
            mpValue -= mp;
        }
        
        /// <summary>
        /// Outside recovery it adds to MP with no cap here; the HUD clamp caps it later. During
        /// recovery mpValue is the remaining fraction, so value is subtracted and the stopwatch
        /// advances by that fraction of recoveryDuration. Example: duration 20 and stopwatch 4 give
        /// mpValue 0.8; AddMP(0.12) gives 0.68 and stopwatch 6.4, which matches 1 - 6.4/20. If
        /// value covers what remains, recovery ends at once.
        /// </summary>
        public void AddMP(float value) {
            if ((this.inRecovery == true)) {
                if ((mpValue <= value)) {
                    Recover();
                    return;
                }
                mpValue = (mpValue - value);
                recoveryStopwatch += value * recoveryDuration;
                return;
            }
            mpValue = (mpValue + value);
        }
        
        /// <summary>
        /// Applies the gain on every client; nothing here skips a host.
        /// </summary>
        [ClientRpc]
        public void RpcAddMP(float value) {
            AddMP(value);
        }
        
        /// <summary>
        /// Ends recovery: plays the recover sound, resets the stopwatch, refills MP, and restores
        /// the normal colors and the primary icon. Called by the HUD timer and by AddMP.
        /// </summary>
        public void Recover() {
            AkSoundEngine.PostEvent(Sounds.Play_Sora_UI_Recover, this.gameObject);
            inRecovery = false;
            recoveryStopwatch = 0f;
            mpValue = 1f;
            if (mpIcon) {
                mpIcon.color = mpColor;
            }
            if (barImage) {
                barImage.color = mpColor;
            }
            if (primary) {
                primary.icon = Prefabs.attackIcon;
            }
        }
        
        /// <summary>
        /// The hook wraps the game's HUD.Update, so this runs for every HUD on every frame. The
        /// original runs first. The lock range check then runs for all instances, and everything
        /// after it runs only on the peer with authority over this body.
        /// </summary>
        private void HUD_Update(HUD.orig_Update orig, RoR2.UI.HUD self) {
            orig(self);
            // Child sprites are resolved once, after the indicator has spawned its visual
            // instance; brackets doubles as the flag that they are already resolved.
            if ((indicator.visualizerInstance && !brackets)) {
                ChildLocator cl = indicator.visualizerInstance.GetComponent<ChildLocator>();
                brackets = cl.FindChild("Brackets").GetComponent<SpriteRenderer>();
                melee = cl.FindChild("Melee").GetComponent<SpriteRenderer>();
                ranged = cl.FindChild("Ranged").GetComponent<SpriteRenderer>();
                close = cl.FindChild("Close").GetComponent<SpriteRenderer>();
                lockOn = cl.FindChild("LockOn").GetComponent<SpriteRenderer>();
            }
            // A lock farther than maxTrackingDistance from the body's core is dropped; this runs
            // on every peer, before the authority check.
            if (((body && lockedTarget) && Vector3.Distance(lockedTarget.transform.position, body.corePosition) > maxTrackingDistance)) {
                lockedTarget = null;
            }

            if (Util.HasEffectiveAuthority(this.gameObject)) {
                if (body) {
                    // Captured on the first update that has a skill locator, so later icon swaps
                    // change these default skill defs.
                    if (!primary && body.skillLocator) {
                        primary = body.skillLocator.primary.defaultSkillDef;
                    }
                    if (!special && body.skillLocator) {
                        special = body.skillLocator.special.defaultSkillDef;
                    }

                    // Scanned only while no rig is stored; rigs with an override or another target
                    // are skipped.
                    if (!cameraRigController) {
                        foreach (CameraRigController controller in CameraRigController.readOnlyInstancesList) {
                            if (controller.target && controller.target == this.gameObject && !controller.hasOverride) {
                                cameraRigController = controller;
                                break;
                            }
                        }
                    }

                    // Either the configured key or Rewired action 103 toggles the lock. Locking
                    // needs a current target and unlocking does not. The command is sent even when
                    // nothing changed, and remote peers toggle using their own target field.
                    if (Input.GetKeyDown(MainPlugin.lockTargetKeybind.Value) || player.GetButtonDown(103)) {
                        if (!lockedTarget) {
                            if (target) {
                                lockedTarget = target;
                                AkSoundEngine.PostEvent(Sounds.Play_Sora_UI_Lock, this.gameObject);
                            }
                        }
                        else {
                            lockedTarget = null;
                            AkSoundEngine.PostEvent(Sounds.Play_Sora_UI_Unlock, this.gameObject);
                        }
                        CallCmdLockTarget();
                    }
                    if (lockedTarget) {
                        // Aim is forced toward the locked target every update, measured from the
                        // body's core position.
                        body.inputBank.aimDirection = (lockedTarget.transform.position - body.corePosition).normalized;
                        // When the locked target dies, the nearest other living enemy hurt box
                        // within minCloseDistance of it takes over, counting one hurt box per
                        // entity; when there is none, the lock is cleared.
                        if (lockedTarget.healthComponent && !lockedTarget.healthComponent.alive) {
                            sphereSearch.origin = lockedTarget.transform.position;
                            HurtBox newLock = sphereSearch.RefreshCandidates().FilterCandidatesByHurtBoxTeam(TeamMask.GetEnemyTeams(body.teamComponent.teamIndex)).OrderCandidatesByDistance().FilterCandidatesByDistinctHurtBoxEntities().FilterOutHurtBox(lockedTarget).FilterOutDead().GetHurtBoxes().FirstOrDefault<HurtBox>();
                            if (newLock) {
                                lockedTarget = newLock;
                            }
                            else {
                                lockedTarget = null;
                            }
                        }

                        if (indicator != null) {
                            // lockedTarget may have just been cleared, in which case the indicator
                            // gets no target.
                            indicator.targetTransform = lockedTarget ? lockedTarget.transform : null;
                        }
                        
                        // While locked, only the lock-on sprite shows, in its own color, and the
                        // distance bands below are not evaluated.
                        if (lockOn && melee && ranged && brackets && close) {
                            melee.color = Color.clear;
                            ranged.color = Color.clear;
                            brackets.color = Color.clear;
                            close.color = Color.clear;
                            lockOn.color = new UnityEngine.Color(1f, 0.5f, 0f);
                        }
                    }
                    else {
                        // Without a lock, the sprite reflects the distance to the current target.
                        // Up to minMeleeDistance it shows melee and brackets, above that up to
                        // minCloseDistance it shows close, and farther it shows ranged. With 9 and
                        // 11.5, a distance of 10 falls in the close band and exactly 9 falls in
                        // melee.
                        if (target && indicator.visualizerInstance && brackets && melee && ranged && close && lockOn) {
                            lockOn.color = Color.clear;

                            float distance = Vector3.Distance(target.transform.position, body.corePosition);

                            if (distance > minMeleeDistance && distance <= minCloseDistance) {
                                melee.color = Color.clear;
                                ranged.color = Color.clear;
                                brackets.color = Color.clear;
                                close.color = Color.white;
                            }

                            else if (distance <= minMeleeDistance) {
                                close.color = Color.clear;
                                ranged.color = Color.clear;
                                brackets.color = Color.white;
                                melee.color = Color.white;
                            }

                            else {
                                close.color = Color.clear;
                                melee.color = Color.clear;
                                brackets.color = Color.clear;
                                ranged.color = Color.white;
                            }
                        }

                        // The search clock runs only while unlocked, so no searches happen during
                        // a lock.
                        trackerUpdateStopwatch += Time.deltaTime;

                        if (trackerUpdateStopwatch >= 1f / trackerUpdateFrequency) {
                            // Subtracting the period instead of zeroing keeps leftover time: at 10
                            // per second, 0.13 s of accumulated time runs one search and keeps
                            // 0.03 s.
                            trackerUpdateStopwatch -= 1f / trackerUpdateFrequency;
                            
                            //Aiming
                            Ray aimRay = new(body.inputBank.aimOrigin, body.inputBank.aimDirection);
                            SearchForTarget(aimRay);
                            
                            if (indicator != null) {
                                // The indicator follows the newly found target, or gets no target
                                // when the search found none.
                                indicator.targetTransform = target ? target.transform : null;
                            }
                        }
                    } 
                }

                // The rest applies only when this HUD is showing this body.
                if (self.targetBodyObject && self.targetBodyObject == this.gameObject) {
                    // Needs every layout piece from AddBar and the MagicUI instance; until they
                    // all exist, only the fill update and the construction below run.
                    if (health && mpBar && lv && bars && uiSelection) {
                        if (hpIcon && healthBar) {
                            hpIcon.color = healthBar.color;
                        }
                        if (mpIcon && barImage) {
                            mpIcon.color = barImage.color;
                        }
                        // Rounds to two decimals through decimal, then clamps to 0..1; for example
                        // 0.1234 becomes 0.12 and 1.3 becomes 1.
                        mpValue = Mathf.Clamp((float) Math.Round((decimal) mpValue, 2), 0f, 1f);
                        // Plays the failure sound when skill4 is pressed but the selected spell
                        // cannot be paid for. It uses the same rule as the menu's red highlight,
                        // so entry 7 fails only during recovery.
                        if (body.inputBank.skill4.justPressed && !PauseManager.isPaused && (inRecovery || (mpValue < magicCosts[currentMagic] && currentMagic != 7))) {
                            AkSoundEngine.PostEvent(Sounds.Play_Sora_UI_Fail, this.gameObject);
                        }
                        // Recovery refills over recoveryDuration of unpaused time. mpValue is set
                        // from the stopwatch before it advances, so with duration 20 and stopwatch
                        // 5 the bar shows 0.75.
                        if (inRecovery && !PauseManager.isPaused) {
                            mpValue = 1f - recoveryStopwatch / recoveryDuration;
                            recoveryStopwatch += Time.deltaTime;
                            if (recoveryStopwatch >= recoveryDuration) {
                                Recover();
                            }
                        }

                        if (magicSelections != null && magicSelections.Length > 0 && !PauseManager.isPaused) {
                                // Scrolling up or Rewired action 100 moves toward index 0;
                                // scrolling down or action 102 moves toward 7.
                                bool leftInput = Input.GetAxis("Mouse ScrollWheel") > 0f || player.GetButtonDown(100);
                            // For bodies without a player, each direction's input is replaced by a
                            // random coin flip unless the index is already at that end.
                            if (!body.isPlayerControlled && currentMagic != 0) {
                                leftInput = RoR2Application.rng.nextBool;
                            }
                                bool rightInput = Input.GetAxis("Mouse ScrollWheel") < 0f || player.GetButtonDown(102);
                            if (!body.isPlayerControlled && currentMagic != 7) {
                                rightInput = RoR2Application.rng.nextBool;
                            }
                                bool anyInput = leftInput || rightInput;

                                if (anyInput) {
                                    // Left wins when both are set. Both the old and the new
                                    // entry's stopwatches reset, so the two animate from their
                                    // starting poses together.
                                    if (leftInput) {
                                        if (currentMagic != 0) {
                                            magicSelections[currentMagic].stopwatch = 0f;
                                            currentMagic -= 1;
                                            magicSelections[currentMagic].stopwatch = 0f;
                                            AkSoundEngine.PostEvent(Sounds.Play_Sora_UI_Select, this.gameObject);
                                        }
                                    }
                                    else if (rightInput) {                            
                                        if (currentMagic != 7) {
                                            magicSelections[currentMagic].stopwatch = 0f;
                                            currentMagic += 1;
                                            magicSelections[currentMagic].stopwatch = 0f;
                                            AkSoundEngine.PostEvent(Sounds.Play_Sora_UI_Select, this.gameObject);
                                        }
                                    }
                                // The special skill's icon is refreshed on any input, even one
                                // that did not move the selection.
                                if (special) {
                                    special.icon = magicIcons[currentMagic];
                                }
                            }

                            // Every entry animates toward its pose each update. The active one
                            // eases from shaded at x 135 and scale 1 to clear at x 110 and scale
                            // 1.1, and the others do the reverse. t reaches 1 after 0.35 s of
                            // stopwatch time, and the stopwatch advances by the fixed timestep
                            // rather than the frame time.
                            for (int i = 0; i < magicSelections.Length; i++) {
                                magicSelections[i].active = i == currentMagic;
                                bool isActive = magicSelections[i].active;
                                // The current y is kept, so only x is animated.
                                float pos = magicSelections[i].transform.localPosition.y;
                                magicSelections[i].stopwatch += Time.fixedDeltaTime;
                                float t = curve.Evaluate(magicSelections[i].stopwatch / 0.35f);

                                Color clearShade = new(0.1226415f, 0.1226415f, 0.1226415f, 0f);
                                Color darkShade = new(0.1226415f, 0.1226415f, 0.1226415f, 0.6f);
                                Color red = new(0.75f, 0f, 0f, 0.666f);

                                // Entries that cannot be afforded turn red whatever the animation
                                // says; during recovery that is all eight.
                                bool insufficientMP = inRecovery || (mpValue < magicCosts[i] && i != 7);

                                Color fromColor = isActive ? darkShade : clearShade;
                                Color toColor = isActive ? clearShade : darkShade;

                                magicSelections[i].selection.color = insufficientMP ? red : Color.Lerp(fromColor, toColor, t);
                                Vector3 far = new(110f, pos);
                                Vector3 close = new(135f, pos);

                                Vector3 fromPosition = isActive ? close : far;
                                Vector3 toPosition = isActive ? far : close;

                                magicSelections[i].transform.localPosition = Vector3.Lerp(fromPosition, toPosition, t);
                                Vector3 big = Vector3.one * 1.1f;
                                Vector3 small = Vector3.one;

                                Vector3 fromScale = isActive ? small : big;
                                Vector3 toScale = isActive ? big : small;
                                magicSelections[i].transform.localScale = Vector3.Lerp(fromScale, toScale, t);
                            }
                        }
                        
                        // Holds the rearranged HUD pieces at fixed local positions, restoring them
                        // on any update where one has moved.
                        if (health.localPosition != new Vector3(70, 33)) {
                            health.localPosition = new Vector2(70, 33);
                        }
                        if (lv.localPosition != new Vector3(70, 33)) {
                            lv.localPosition = new Vector2(70, 53);
                        }
                        if (mpBar.transform.localPosition != new Vector3(70, 3)) {
                            mpBar.transform.localPosition = new Vector2(70, 3);
                        }
                        if (bars.localPosition != new Vector3(40, 40)) {
                            bars.localPosition = new Vector2(40, 40);
                        }
                        if (uiSelection.transform.localPosition != new Vector3(-272, 470)) {
                            uiSelection.transform.localPosition = new Vector2(-272, 470);
                        }
                    }
                    // Fill and text follow mpValue; for example 0.68 fills 68% of the bar and
                    // shows 68.
                    if (barImage && currentMP) {
                        barImage.fillAmount = mpValue;
                        currentMP.text = Mathf.RoundToInt(mpValue * 100f).ToString();
                    }
                    // Construction runs while no MP bar exists. The menu goes under a fixed child
                    // path of the main UI panel and is made only once, with its entries found by
                    // name in slot order.
                    if (self.mainUIPanel && !mpBar && self.mainUIPanel.transform.GetChild(2)) {
                        Transform transform = self.mainUIPanel.transform.GetChild(2);
                        if (transform) {
                            Transform child = transform.GetChild(2);
                            if (child) {
                                if (!uiSelection) {
                                    uiSelection = UnityEngine.Object.Instantiate<GameObject>(Assets.Load<GameObject>("MagicUI"), child);
                                    uiSelection.transform.localPosition = Vector3.zero;
                                    ChildLocator cl = uiSelection.GetComponent<ChildLocator>();
                                    magicSelections = new MagicSelection[]{
                                        new MagicSelection(cl.FindChild("Magic1")),
                                        new MagicSelection(cl.FindChild("Magic2")),
                                        new MagicSelection(cl.FindChild("Magic3")),
                                        new MagicSelection(cl.FindChild("Magic4")),
                                        new MagicSelection(cl.FindChild("Magic5")),
                                        new MagicSelection(cl.FindChild("Magic6")),
                                        new MagicSelection(cl.FindChild("Magic7")),
                                        new MagicSelection(cl.FindChild("Magic8"))
                                        };
                                }
                            }
                        }

                        // The game's health bar is resized and used as the template for the MP
                        // bar; the parent layout group stops controlling child size so the
                        // explicit size holds.
                        RoR2.UI.HealthBar component = self.mainUIPanel.GetComponentInChildren<RoR2.UI.HealthBar>();
                        if (component && component.gameObject) {
                            health = component.transform;
                            lv = component.transform.parent.GetChild(0);
                            VerticalLayoutGroup componentInParent = component.GetComponentInParent<VerticalLayoutGroup>();
                            componentInParent.childControlWidth = false;
                            componentInParent.childControlHeight = false;
                            component.GetComponent<RectTransform>().sizeDelta = new Vector2(422f, 15.2f);
                            Image[] componentsInChildren = component.gameObject.GetComponentsInChildren<Image>();
                            // Requires at least five images; the fourth is taken as the health
                            // fill, the same index AddBar keeps as the MP fill.
                            if (componentsInChildren.Length >= 5) {
                                healthBar = health.GetComponentsInChildren<Image>()[3];
                                AddBar(component.gameObject);
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Builds the MP bar by cloning the health bar beside it, and adds the Bars prefab with HP
        /// and MP icons and a skin portrait.
        /// </summary>
        private void AddBar(GameObject healthBar) {
            mpBar = UnityEngine.Object.Instantiate<GameObject>(healthBar, healthBar.transform.parent);
            bars = UnityEngine.Object.Instantiate<GameObject>(Assets.Load<GameObject>("Bars"), healthBar.transform.parent).transform;
            // As the first sibling it comes first in the parent's child order, and Unity UI draws
            // earlier siblings beneath later ones.
            bars.SetAsFirstSibling();
            if (body) {
                ChildLocator component = bars.GetComponent<ChildLocator>();
                mpIcon = component.FindChild("mpicon").GetComponent<Image>();
                mpIcon.color = mpColor;
                hpIcon = component.FindChild("hpicon").GetComponent<Image>();
                portrait = component.FindChild("portrait").GetComponent<Image>();
                // Skin indices 1 through 9 choose a portrait; any other index keeps the prefab's
                // sprite.
                switch (body.skinIndex) {
                    case 1:
                        portrait.sprite = Prefabs.ValorUI;
                        break;
                    case 2:
                        portrait.sprite = Prefabs.WisdomUI;
                        break;
                    case 3:
                        portrait.sprite = Prefabs.LimitUI;
                        break;
                    case 4:
                        portrait.sprite = Prefabs.MasterUI;
                        break;
                    case 5:
                        portrait.sprite = Prefabs.FinalUI;
                        break;
                    case 6:
                        portrait.sprite = Prefabs.AntiUI;
                        break;
                    case 7:
                        portrait.sprite = Prefabs.ChristmasUI;
                        break;
                    case 8:
                        portrait.sprite = Prefabs.HalloweenUI;
                        break;
                    case 9:
                        portrait.sprite = Prefabs.RikuUI;
                        break;
                }
            }
            mpBar.name = "MPBar";
            // The clone's HealthBar component is removed so it does not keep driving the copy with
            // health values.
            UnityEngine.Object.Destroy(mpBar.GetComponent<RoR2.UI.HealthBar>());
            // Text is matched by object name; the maximum stays at 100 because MP is shown as a
            // percentage.
            TMPro.TextMeshProUGUI[] componentsInChildren = mpBar.GetComponentsInChildren<TMPro.TextMeshProUGUI>();
            for (int i = 0; i < componentsInChildren.Length; i++) {
                string name = componentsInChildren[i].gameObject.name;
                if (name == "CurrentHealthText") {
                    currentMP = componentsInChildren[i];
                    currentMP.text = "100";
                }
                if (name == "FullHealthText") {
                    componentsInChildren[i].text = "100";
                }
            }
            // Keeps only images 0 and 3 of the clone and destroys the others; the fourth becomes
            // the MP fill as a horizontally filled image. Destroy is deferred to the end of the
            // frame, so the array stays valid through the loop.
            Image[] images = mpBar.GetComponentsInChildren<Image>();
            for (int j = 0; j < images.Length; j++) {
                if (images[j] && images[j].gameObject) {
                    if (images[j] != images[3] && images[j] != images[0]) {
                        UnityEngine.Object.Destroy(images[j].gameObject);
                    }
                    if (images[j] == images[3]) {
                        barImage = images[j];
                        barImage.color = mpColor;
                        barImage.type = Image.Type.Filled;
                        barImage.fillMethod = Image.FillMethod.Horizontal;
                        barImage.fillCenter = false;
                    }
                }
            }
        }
                        
        /// <summary>
        /// A mutable struct stored by value in the array; code must change it through
        /// magicSelections[i] directly, because writes to a copied local would be lost.
        /// </summary>
        private struct MagicSelection {
            public Transform transform;
            public Image selection;
            public bool active;
            public float stopwatch;
            
            public MagicSelection(Transform obj) {
                transform = obj;
                // The second Image found in the entry's hierarchy serves as the highlight.
                selection = obj.GetComponentsInChildren<Image>()[1];
                // Starts active only if the prefab places it exactly at the active pose's
                // position.
                active = (obj.localPosition == new Vector3(110, -25));
                stopwatch = 0f;               
            }
        }

        /// <summary>
        /// Server-side entry for the animator command; it reads the two arrays in the order
        /// CallCmdUpdateAnimatorParameters wrote them.
        /// </summary>
        protected static void InvokeCmdCmdUpdateAnimatorParameters(NetworkBehaviour obj, NetworkReader reader) {
            if (!NetworkServer.active) {
                Debug.LogError("Command CmdUpdateAnimatorParameters called on client.");
                return;
            }
            ((SoraBehaviour)(obj)).CmdUpdateAnimatorParameters(Unity.GeneratedNetworkCode._ReadArrayString_None(reader), Unity.GeneratedNetworkCode._ReadArraySingle_None(reader));
        }

        /// <summary>
        /// Server-side entry for the lock command, which carries no payload.
        /// </summary>
        protected static void InvokeCmdCmdLockTarget(NetworkBehaviour obj, NetworkReader reader) {
            if ((!NetworkServer.active)) {
                Debug.LogError("Command CmdLockTarget called on client.");
                return;
            }
            ((SoraBehaviour)(obj)).CmdLockTarget();
        }

        /// <summary>
        /// Client-side sender. On a host the command runs directly with no message. Otherwise it
        /// writes the header, the command identifier, this object's netId and the arrays, then
        /// sends on channel 0.
        /// </summary>
        public void CallCmdUpdateAnimatorParameters(string[] parameters, float[] values) {
            if ((!NetworkClient.active)) {
                Debug.LogError("Command function CmdUpdateAnimatorParameters called on server.");
                return;
            }
            if (isServer) {
                CmdUpdateAnimatorParameters(parameters, values);
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            // The two shorts open every message built here; commands and RPCs differ only in the
            // second one.
            networkWriter.Write(((short)(0)));
            networkWriter.Write(((short)(5)));
            networkWriter.WritePackedUInt32(((uint)(kCmdCmdUpdateAnimatorParameters)));
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            Unity.GeneratedNetworkCode._WriteArrayString_None(networkWriter, parameters);
            Unity.GeneratedNetworkCode._WriteArraySingle_None(networkWriter, values);
            base.SendCommandInternal(networkWriter, 0, "CmdUpdateAnimatorParameters");
        }
        
        /// <summary>
        /// Same path as the animator command, but with nothing written after the netId.
        /// </summary>
        public void CallCmdLockTarget() {
            if ((!NetworkClient.active)) {
                Debug.LogError("Command function CmdLockTarget called on server.");
                return;
            }
            if (isServer) {
                CmdLockTarget();
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write(((short)(0)));
            networkWriter.Write(((short)(5)));
            networkWriter.WritePackedUInt32(((uint)(kCmdCmdLockTarget)));
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            SendCommandInternal(networkWriter, 0, "CmdLockTarget");
        }

        /// <summary>
        /// Client-side receiver; its read order must match CallRpcUpdateAnimatorParameters.
        /// </summary>
        protected static void InvokeRpcRpcUpdateAnimatorParameters(NetworkBehaviour obj, NetworkReader reader) {
            if ((!NetworkClient.active)) {
                Debug.LogError("RPC RpcUpdateAnimatorParameters called on server.");
                return;
            }
            ((SoraBehaviour)(obj)).RpcUpdateAnimatorParameters(Unity.GeneratedNetworkCode._ReadArrayString_None(reader), Unity.GeneratedNetworkCode._ReadArraySingle_None(reader));
        }
        
        protected static void InvokeRpcRpcLockTarget(NetworkBehaviour obj, NetworkReader reader) {
            if ((!NetworkClient.active)) {
                Debug.LogError("RPC RpcLockTarget called on server.");
                return;
            }
            ((SoraBehaviour)(obj)).RpcLockTarget();
        }
        
        /// <summary>
        /// Reads the single float that CallRpcAddMP wrote.
        /// </summary>
        protected static void InvokeRpcRpcAddMP(NetworkBehaviour obj, NetworkReader reader) {
            if ((!NetworkClient.active)) {
                Debug.LogError("RPC RpcAddMP called on server.");
                return;
            }
            ((SoraBehaviour)(obj)).RpcAddMP(reader.ReadSingle());
        }
        
        /// <summary>
        /// Server-only broadcast of animator values to all clients, reached through
        /// CmdUpdateAnimatorParameters.
        /// </summary>
        public void CallRpcUpdateAnimatorParameters(string[] parameters, float[] values) {
            if ((!NetworkServer.active)) {
                Debug.LogError("RPC Function RpcUpdateAnimatorParameters called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write(((short)(0)));
            networkWriter.Write(((short)(2)));
            networkWriter.WritePackedUInt32(((uint)(kRpcRpcUpdateAnimatorParameters)));
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            Unity.GeneratedNetworkCode._WriteArrayString_None(networkWriter, parameters);
            Unity.GeneratedNetworkCode._WriteArraySingle_None(networkWriter, values);
            SendRPCInternal(networkWriter, 0, "RpcUpdateAnimatorParameters");
        }
        
        /// <summary>
        /// Broadcasts the lock toggle; each receiver decides what to toggle from its own target
        /// field.
        /// </summary>
        public void CallRpcLockTarget() {
            if ((!NetworkServer.active)) {
                Debug.LogError("RPC Function RpcLockTarget called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write(((short)(0)));
            networkWriter.Write(((short)(2)));
            networkWriter.WritePackedUInt32(((uint)(kRpcRpcLockTarget)));
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            SendRPCInternal(networkWriter, 0, "RpcLockTarget");
        }
        
        /// <summary>
        /// Broadcasts an MP gain to clients, which apply it through AddMP.
        /// </summary>
        public void CallRpcAddMP(float value) {
            if ((!NetworkServer.active)) {
                Debug.LogError("RPC Function RpcAddMP called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write(((short)(0)));
            networkWriter.Write(((short)(2)));
            networkWriter.WritePackedUInt32(((uint)(kRpcRpcAddMP)));
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(value);
            SendRPCInternal(networkWriter, 0, "RpcAddMP");
        }
        
        /// <summary>
        /// Binds each identifier to its Invoke handler for this type, so incoming messages reach
        /// the right method; it runs once, before the type is first used.
        /// </summary>
        static SoraBehaviour() {
            NetworkBehaviour.RegisterCommandDelegate(typeof(SoraBehaviour), kCmdCmdUpdateAnimatorParameters, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdUpdateAnimatorParameters));
            NetworkBehaviour.RegisterCommandDelegate(typeof(SoraBehaviour), kCmdCmdLockTarget, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdLockTarget));
            NetworkBehaviour.RegisterRpcDelegate(typeof(SoraBehaviour), kRpcRpcUpdateAnimatorParameters, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcUpdateAnimatorParameters));
            NetworkBehaviour.RegisterRpcDelegate(typeof(SoraBehaviour), kRpcRpcLockTarget, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcLockTarget));
            NetworkBehaviour.RegisterRpcDelegate(typeof(SoraBehaviour), kRpcRpcAddMP, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcAddMP));
            NetworkCRC.RegisterBehaviour("SoraBehaviour", 0);
        }

        /// <summary>
        /// Writes nothing and returns false, so no field is kept in sync by state updates.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll) {
            return false;
        }

        /// <summary>
        /// Reads nothing, matching OnSerialize.
        /// </summary>
        public override void OnDeserialize(NetworkReader reader, bool initialState) {
        }
    }
}
