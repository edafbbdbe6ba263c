// Stand-in for the game itself: it loads the plug-in as the mod loader does, builds the catalogs,
// runs the system initializers, installs the achievements, starts a run with a local user, a HUD
// and the player's survivor, and then steps frames on the inputs it is given.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx;
using RoR2;
using RoR2.Projectile;
using RoR2.UI;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host
{
    public class Game
    {
        /// <summary>The host's enemy projectile that `shoot` fires.</summary>
        public const string EnemyProjectile = "RoR2/Base/Lemurian/Fireball.prefab";
        public static readonly string[] Buttons = { "skill1", "skill2", "skill3", "skill4", "jump" };

        public readonly LocalUser localUser = new LocalUser();
        public CharacterMaster playerMaster;
        public HUD hud;
        public GameObject display;
        public readonly List<CharacterBody> bodies = new List<CharacterBody>();
        public Vector3 move, aim = Vector3.forward;
        private readonly HashSet<string> held = new HashSet<string>(), pressed = new HashSet<string>();
        private int soundsSeen;

        public CharacterBody player => playerMaster ? playerMaster.GetBody() : null;

        /// <summary>Starts the game with the plug-in in the given assembly, the player as its first survivor in that skin.</summary>
        public Game(Assembly plugin, uint skin = 0, ulong seed = 0, string configDir = null)
        {
            Reset();
            RoR2Application.rng = new Xoroshiro128Plus(seed);
            UnityEngine.Random.InitState((int)seed);
            if (configDir != null) Paths.ConfigPath = configDir;
            BaseContent();

            Loader.LoadPlugins(plugin);
            Engine.EndFrame();
            if (Engine.errors.Count > 0) throw new InvalidOperationException("the plug-in failed to load", Engine.errors[0]);
            BuildCatalogs();
            // Only the plug-in's own initializers run, in the order reflection lists them. The
            // game instead orders its system initializers by the dependencies they declare.
            foreach (var m in plugin.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                         .Where(m => m.GetCustomAttribute<SystemInitializerAttribute>() != null))
                m.Invoke(null, null);
            InstallAchievements(plugin);

            Run.instance = new Run();
            DirectorCore.instance = new DirectorCore();
            new GameObject("MusicController").AddComponent<MusicController>();
            var user = new GameObject("NetworkUser").AddComponent<NetworkUser>();
            user.inputPlayer = HostInput.player;
            localUser.currentNetworkUser = user;
            LocalUserManager.readOnlyLocalUsersList.Add(localUser);

            var survivor = Catalogs.survivors[0];
            playerMaster = Object.Instantiate((GameObject)HostAssets.Get("RoR2/Base/Core/PlayerMaster.prefab", typeof(GameObject))).GetComponent<CharacterMaster>();
            playerMaster.bodyPrefab = survivor.bodyPrefab;
            playerMaster.teamIndex = TeamIndex.Player;
            user.master = playerMaster;
            bodies.Add(playerMaster.SpawnBody(Vector3.zero, Quaternion.identity, skin));
            new GameObject("CameraRig").AddComponent<CameraRigController>().target = player.gameObject;
            hud = Object.Instantiate((GameObject)HostAssets.Get("RoR2/Base/UI/HUDSimple.prefab", typeof(GameObject))).GetComponent<HUD>();
            hud.localUser = localUser;

            Engine.afterFixedUpdate = WriteInput;
            Engine.afterUpdate = () => { if (hud) hud.RunUpdate(); Indicator.UpdateAll(); };
        }

        private static void Reset()
        {
            Engine.Reset();
            AssetBundle.UnloadAllAssetBundles(true);
            HostAssets.Reset();
            Sound.Reset();
            HostInput.Reset();
            foreach (var t in new[] { typeof(Catalogs), typeof(GlobalEventManager), typeof(Inventory), typeof(Run), typeof(On.RoR2.HealthComponent),
                         typeof(On.RoR2.UI.HUD), typeof(EffectManager), typeof(LocalUserManager), typeof(Indicator) })
                foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(null, null);
                    else if (f.GetValue(null) is IList l) l.Clear();
                    else if (f.GetValue(null) is IDictionary d) d.Clear();
                }
            PauseManager.isPaused = false;
            TeleporterInteraction.instance = null;
        }

        /// <summary>The base game's own items, buffs and strings.</summary>
        private static void BaseContent()
        {
            ItemDef Item(string name) { var i = ScriptableObject.CreateInstance<ItemDef>(); i.name = name; Catalogs.items.Add(i); return i; }
            BuffDef Buff(string name) { var b = ScriptableObject.CreateInstance<BuffDef>(); b.name = name; Catalogs.buffs.Add(b); return b; }
            RoR2Content.Items.BoostHp = Item("BoostHp");
            RoR2Content.Items.BoostDamage = Item("BoostDamage");
            RoR2Content.Items.LunarSpecialReplacement = Item("LunarSpecialReplacement");
            RoR2Content.Items.Syringe = Item("Syringe");
            RoR2Content.Buffs.HiddenInvincibility = Buff("HiddenInvincibility");
            RoR2Content.Buffs.Slow50 = Buff("Slow50");
            Catalogs.language["UNLOCKED_FORMAT"] = "{0}: {1}";
            Catalogs.language["KEYWORD_SLAYER"] = "Slayer";
        }

        private static void BuildCatalogs()
        {
            foreach (var g in HostBodies()) if (!Catalogs.bodies.Contains(g)) Catalogs.bodies.Add(g);
            foreach (var e in HostAssets.Prefabs().Where(g => g.GetComponent<EffectComponent>())) Catalogs.effects.Add(new EffectDef(e));
            for (int i = 0; i < Catalogs.bodies.Count; i++) Catalogs.bodies[i].GetComponent<CharacterBody>().bodyIndex = (BodyIndex)i;
            for (int i = 0; i < Catalogs.items.Count; i++) Catalogs.items[i].itemIndex = (ItemIndex)i;
            for (int i = 0; i < Catalogs.buffs.Count; i++) Catalogs.buffs[i].buffIndex = (BuffIndex)i;
        }

        /// <summary>The host's own bodies that play opponent and ally.</summary>
        private static IEnumerable<GameObject> HostBodies() =>
            new[] { "LemurianBody", "WispBody", "BeetleGuardAllyBody" }.Select(n => (GameObject)HostAssets.Get("RoR2/Base/Bodies/" + n + ".prefab", typeof(GameObject)));

        private void InstallAchievements(Assembly plugin)
        {
            foreach (var t in plugin.GetTypes())
            {
                var def = t.GetCustomAttribute<RegisterAchievementAttribute>();
                if (def == null || t.IsAbstract) continue;
                var a = (RoR2.Achievements.BaseAchievement)Activator.CreateInstance(t, true);
                a.localUser = localUser;
                a.definition = def;
                a.OnInstall();
            }
        }

        // ---- inputs -------------------------------------------------------------------------

        public void Hold(string input) { if (!Input(input, true)) held.Add(input); }
        public void Release(string input)
        {
            held.Remove(input);
            if (Enum.TryParse<KeyCode>(input, out var k)) HostInput.Release(k);
        }
        public void Press(string input) { if (!Input(input, false)) pressed.Add(input); }

        /// <summary>Keys, Rewired buttons and the wheel; false for the body's buttons.</summary>
        private static bool Input(string input, bool hold)
        {
            if (Buttons.Contains(input)) return false;
            if (input == "wheelup") HostInput.SetWheel(1f);
            else if (input == "wheeldown") HostInput.SetWheel(-1f);
            else if (input.StartsWith("button") && int.TryParse(input.Substring(6), out int b)) HostInput.player.PressButton(b);
            else if (Enum.TryParse<KeyCode>(input, out var key)) { if (hold) HostInput.Hold(key); else HostInput.Press(key); }
            else throw new ArgumentException("unknown input " + input);
            return true;
        }

        /// <summary>The player's keys into its body's input bank (after the FixedUpdate pass).</summary>
        private void WriteInput()
        {
            var body = player;
            HostInput.player.SetAxis(0, move.x);
            HostInput.player.SetAxis(1, move.z);
            if (!body) return;
            var bank = body.inputBank;
            bool Down(string b) => held.Contains(b) || pressed.Contains(b);
            bank.skill1.PushState(Down("skill1"));
            bank.skill2.PushState(Down("skill2"));
            bank.skill3.PushState(Down("skill3"));
            bank.skill4.PushState(Down("skill4"));
            bank.jump.PushState(Down("jump"));
            bank.moveVector = move;
            bank.aimDirection = aim.normalized;
        }

        public void Tick(int steps = 1)
        {
            for (int i = 0; i < steps; i++)
            {
                Engine.Step();
                pressed.Clear();
                HostInput.EndStep();
            }
        }

        // ---- the world ----------------------------------------------------------------------

        /// <summary>A live body of the catalog, on its usual team; returns its number.</summary>
        public int Spawn(string bodyName, Vector3 position)
        {
            var prefab = BodyCatalog.FindBodyPrefab(bodyName) ?? throw new ArgumentException("no body " + bodyName);
            var obj = Object.Instantiate(prefab, position, Quaternion.identity);
            var team = obj.GetComponent<TeamComponent>();
            if (team && team.teamIndex == TeamIndex.None) team.teamIndex = TeamIndex.Monster;
            return Number(obj.GetComponent<CharacterBody>());
        }

        public int Number(CharacterBody body)
        {
            int i = bodies.IndexOf(body);
            if (i < 0) { bodies.Add(body); i = bodies.Count - 1; }
            return i;
        }

        /// <summary>Every live body, numbered in the order they were first seen.</summary>
        public IEnumerable<(int number, CharacterBody body)> LiveBodies()
        {
            foreach (var b in Engine.roots.ToArray().SelectMany(r => r.GetComponentsInChildren<CharacterBody>(true))) Number(b);
            return bodies.Select((b, i) => (i, b)).Where(p => p.b);
        }

        public CharacterBody Body(int number) =>
            number >= 0 && number < bodies.Count && bodies[number] ? bodies[number] : throw new ArgumentException("no body #" + number);

        public void Give(string item, int count) =>
            playerMaster.inventory.GiveItem(ItemCatalog.FindItemIndex(item) is var i && i != ItemIndex.None ? i : throw new ArgumentException("no item " + item), count);

        public void Damage(int victim, float amount, int? attacker)
        {
            var body = Body(victim);
            body.healthComponent.TakeDamage(new DamageInfo
            {
                damage = amount,
                attacker = attacker.HasValue ? Body(attacker.Value).gameObject : null,
                position = body.corePosition,
                procCoefficient = 1f
            });
        }

        public void Shoot(int shooter)
        {
            var body = Body(shooter);
            var target = player ? player.corePosition : Vector3.zero;
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = (GameObject)HostAssets.Get(EnemyProjectile, typeof(GameObject)),
                position = body.corePosition,
                rotation = Quaternion.LookRotation(target - body.corePosition),
                owner = body.gameObject,
                damage = body.damage
            });
        }

        /// <summary>Character select shows the survivor's display prefab.</summary>
        public void Select()
        {
            if (!display) display = Object.Instantiate(Catalogs.survivors[0].displayPrefab, new Vector3(0, 0, -100), Quaternion.identity);
        }

        public void Deselect()
        {
            if (display) Object.Destroy(display);
            display = null;
            Engine.EndFrame();
        }

        public void Win(DifficultyIndex difficulty)
        {
            Run.instance.selectedDifficulty = difficulty;
            Run.instance.End(true);
        }

        // ---- what the game holds -------------------------------------------------------------

        public static string F(float f) => f.ToString("0.###", CultureInfo.InvariantCulture);
        public static string V(Vector3 v) => $"({F(v.x)}, {F(v.y)}, {F(v.z)})";
        public static string C(Color c) => c == Color.clear ? "clear" : c == Color.white ? "white" : $"({F(c.r)}, {F(c.g)}, {F(c.b)}, {F(c.a)})";
        private static string Buffs(CharacterBody b) => string.Join(",", b.activeBuffs.Select(d => d.name + (d.canStack ? "x" + b.GetBuffCount(d) : "")));
        private static string State(CharacterBody b, string machine) => EntityStateMachine.FindByCustomName(b.gameObject, machine)?.state?.GetType().Name ?? "-";

        public string Status()
        {
            var s = new StringBuilder();
            void L(string name, object value) => s.Append(name).Append(": ").Append(value).Append('\n');
            var p = player;
            if (p)
            {
                var sora = p.GetComponents<MonoBehaviour>().FirstOrDefault(c => c.GetType().Name == "SoraBehaviour");
                L("body state", State(p, "Body"));
                L("weapon state", State(p, "Weapon"));
                L("position", V(p.transform.position));
                L("velocity", V(p.characterMotor ? p.characterMotor.velocity : Vector3.zero));
                L("aim", V(p.inputBank.aimDirection));
                L("grounded", p.characterMotor && p.characterMotor.isGrounded);
                L("health", F(p.healthComponent.health));
                L("full health", F(p.healthComponent.fullHealth));
                foreach (var name in new[] { "mpValue", "inRecovery", "recoveryStopwatch", "currentMagic", "canExecute", "canInterrupt", "target", "lockedTarget" })
                {
                    var f = sora?.GetType().GetField(name);
                    object v = f?.GetValue(sora);
                    if (v is float fl) v = F(fl);
                    if (v is HurtBox hb) v = hb ? "#" + Number(hb.healthComponent.body) : "none";
                    if (v == null && f != null) v = "none";
                    L(name, v);
                }
                var sl = p.skillLocator;
                foreach (var (slot, name) in new[] { (sl.primary, "primary"), (sl.secondary, "secondary"), (sl.utility, "utility"), (sl.special, "special") })
                    L(name, slot ? $"{slot.skillDef?.GetType().Name} icon {slot.icon?.name ?? "none"} stock {slot.stock} cooldown {F(slot.cooldownRemaining)}" : "none");
                L("buffs", Buffs(p));
                var bar = hud ? hud.mainUIPanel.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == "MPBar") : null;
                L("mp text", bar ? bar.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true).FirstOrDefault(t => t.name == "CurrentHealthText")?.text : "none");
                var fill = sora?.GetType().GetField("barImage")?.GetValue(sora) as UnityEngine.UI.Image;
                L("mp fill", fill ? F(fill.fillAmount) + " " + C(fill.color) : "none");
                var portrait = sora?.GetType().GetField("portrait")?.GetValue(sora) as UnityEngine.UI.Image;
                L("portrait", portrait ? portrait.sprite?.name : "none");
                var menu = hud ? hud.mainUIPanel.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name.StartsWith("MagicUI")) : null;
                L("magic menu", menu ? string.Join(" ", Enumerable.Range(1, 8).Select(i => menu.GetComponentsInChildren<Transform>(true).First(t => t.name == "Magic" + i))
                    .Select(t => C(t.GetComponentsInChildren<UnityEngine.UI.Image>()[1].color))) : "none");
                var cross = hud ? hud.crosshairInstance : null;
                if (cross)
                {
                    var magic = cross.transform.GetChild(1).GetComponentsInChildren<UnityEngine.UI.Image>(true);
                    L("crosshair magic shown", string.Join(",", magic.Select((m, i) => (m, i)).Where(x => x.m.enabled).Select(x => x.i)));
                    L("crosshair scale", F(cross.transform.localScale.x));
                }
                foreach (var name in new[] { "brackets", "melee", "close", "ranged", "lockOn" })
                {
                    var r = sora?.GetType().GetField(name)?.GetValue(sora) as SpriteRenderer;
                    L("indicator " + name, r ? C(r.color) : "none");
                }
            }
            foreach (var (n, b) in LiveBodies())
            {
                if (n == 0) continue;
                var h = b.healthComponent;
                var inv = b.master ? b.master.inventory : null;
                string items = inv ? string.Join(",", inv.itemStacks.Select(i => ItemCatalog.GetItemDef(i.Key).name + " " + i.Value)) : "";
                var skins = b.modelLocator && b.modelLocator.modelTransform ? b.modelLocator.modelTransform.GetComponent<ModelSkinController>() : null;
                L("body #" + n, $"{b.name.Replace("(Clone)", "")} team {b.teamComponent?.teamIndex} at {V(b.transform.position)} health {F(h.health)}/{F(h.fullHealth)}" +
                    $"{(h.alive ? "" : " dead")} buffs [{Buffs(b)}] items [{items}] stunned {SetStateOnHurt.IsStunned(b.gameObject)}" +
                    $" last hit {F(h.LastHitDamage)} {h.LastHitDamageType}" + (skins && skins.skins.Length > 0 ? $" skins [{string.Join(",", skins.skins.Select(k => k.name))}]" : ""));
            }
            foreach (var proj in InstanceTracker.GetInstancesList<ProjectileController>().Where(x => x))
                L("projectile", $"{proj.name.Replace("(Clone)", "")} owner #{(proj.owner && proj.owner.GetComponent<CharacterBody>() ? Number(proj.owner.GetComponent<CharacterBody>()).ToString() : "-")} team {proj.teamFilter?.teamIndex} at {V(proj.transform.position)}");
            L("sounds posted", string.Join(", ", Sound.posted.Skip(soundsSeen).Select(x => x.eventName ?? x.eventId.ToString())));
            soundsSeen = Sound.posted.Count;
            L("sounds playing", string.Join(", ", Sound.playing.Select(x => x.eventName ?? x.eventId.ToString()).Distinct()));
            L("music playing", MusicController.instance && MusicController.instance.isPlaying);
            L("achievements", string.Join(", ", localUser.earnedAchievements));
            foreach (var e in Engine.errors) L("error", e.GetType().Name + ": " + e.Message);
            Engine.errors.Clear();
            return s.ToString();
        }
    }
}
