/*
 * Registers the two unlockables for the Sora survivor and defines the achievements that grant
 * them. RegisterUnlockables builds each UnlockableDef through NewUnlockable, which adds the name
 * and description strings and hands the def to R2API content addition. The unlockable id each def
 * gets must match the second argument of a RegisterAchievement attribute below. The first
 * achievement is tracked on the server: giving a player-controlled body the
 * LunarSpecialReplacement item spawns an encounter, and the death of a non-player
 * HeartlessSoraBody grants it. The mastery achievement uses the game's per-survivor Monsoon clear
 * check with SoraBody.
 */
using R2API;
using RoR2;
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace Sora
{
    public static class Achievements
    {
        /// <summary>
        /// Both fields stay null until RegisterUnlockables runs.
        /// </summary>
        internal static UnlockableDef soraUnlock;
        internal static UnlockableDef masteryUnlock;

        /// <summary>
        /// Assets.Load reads Assets.MainAssetBundle, so Assets.PopulateAssets must have loaded the
        /// bundle before this is called.
        /// </summary>
        public static void RegisterUnlockables()
        {
            soraUnlock = NewUnlockable(
                            "UNLOCK",
                            Assets.Load<Sprite>("portrait"),
                            "Heartless",
                            "Purify a heart succumbed to darkness.");
            masteryUnlock = NewUnlockable(
                            "MASTERY",
                            Assets.Load<Sprite>("RikuIcon"),
                            "SORA: Mastery",
                            "As Sora, beat the game or obliterate on Monsoon.");
        }

        private static UnlockableDef NewUnlockable(string AchievementIdentifier, Sprite Icon, string Title, string Description)
        {
            // For "UNLOCK" the keys are ACHIEVEMENT_SORA_UNLOCK_NAME,
            // ACHIEVEMENT_SORA_UNLOCK_DESCRIPTION and ACHIEVEMENT_SORA_UNLOCK_UNLOCKABLE_ID, and
            // the last one is the id the SoraUnlockable attribute refers to.
            string prefix = "ACHIEVEMENT_SORA_";

            string stringsName = prefix + AchievementIdentifier + "_NAME";
            string stringsDescription = prefix + AchievementIdentifier + "_DESCRIPTION";

            UnlockableDef unlockableDef = ScriptableObject.CreateInstance<UnlockableDef>();

            LanguageAPI.Add(stringsName, Title);
            LanguageAPI.Add(stringsDescription, Description);

            // The local function looks the strings up each time it is called, so the text follows
            // the current language rather than the language at registration; the same text serves
            // as both the how-to-unlock and the unlocked string.
            string howToUnlockString() => Language.GetStringFormatted("UNLOCKED_FORMAT", Language.GetString(stringsName), Language.GetString(stringsDescription));
            unlockableDef.cachedName = prefix + AchievementIdentifier + "_UNLOCKABLE_ID";
            unlockableDef.getHowToUnlockString = howToUnlockString;
            unlockableDef.getUnlockedString = howToUnlockString;
            unlockableDef.achievementIcon = Icon;
            unlockableDef.sortScore = 200;
            unlockableDef.hidden = false;

            ContentAddition.AddUnlockableDef(unlockableDef);
            return unlockableDef;
        }

        /// <summary>
        /// The fourth argument names the server-side type that does the actual tracking for this
        /// achievement.
        /// </summary>
        [RegisterAchievement("SORA_UNLOCK", "ACHIEVEMENT_SORA_UNLOCK_UNLOCKABLE_ID", null, typeof(DefeatHeartlessSoraServerAchievement))]
        public class SoraUnlockable : RoR2.Achievements.BaseAchievement
        {
            public override void OnInstall()
            {
                base.OnInstall();
                // Server tracking is what makes the nested DefeatHeartlessSoraServerAchievement
                // run, so its event handlers live on the server.
                base.SetServerTracked(true);
            }

            public override void OnUninstall()
            {
                base.OnUninstall();
            }
            private class DefeatHeartlessSoraServerAchievement : RoR2.Achievements.BaseServerAchievement
            {
                private BodyIndex bodyIndex;
                public override void OnInstall()
                {
                    base.OnInstall();
                    bodyIndex = BodyCatalog.FindBodyIndex("HeartlessSoraBody");

                    GlobalEventManager.onCharacterDeathGlobal += OnCharacterDeathGlobal;
                    Inventory.onServerItemGiven += Inventory_onServerItemGiven;
                }

                /// <summary>
                /// Runs for every item the server gives; only LunarSpecialReplacement given to a
                /// player-controlled body with a health component starts the encounter.
                /// </summary>
                private void Inventory_onServerItemGiven(Inventory inventory, ItemIndex itemIndex, int count)
                {
                    CharacterMaster characterMaster = inventory.GetComponent<CharacterMaster>();
                    if (itemIndex == RoR2Content.Items.LunarSpecialReplacement.itemIndex && characterMaster)
                    {
                        CharacterBody characterBody = characterMaster.GetBody();
                        if (characterBody && characterBody.isPlayerControlled && characterBody.healthComponent)
                        {
                            Transform centerTransform;
                            DirectorCore.MonsterSpawnDistance spawnDistance;
                            // With a teleporter in the stage the spawn is placed close to it;
                            // otherwise it is placed in the far band around the player's core
                            // transform.
                            if (TeleporterInteraction.instance)
                            {
                                centerTransform = TeleporterInteraction.instance.transform;
                                spawnDistance = DirectorCore.MonsterSpawnDistance.Close;
                            }
                            else
                            {
                                centerTransform = characterBody.coreTransform;
                                spawnDistance = DirectorCore.MonsterSpawnDistance.Far;
                            }
                            DirectorPlacementRule rule = new DirectorPlacementRule()
                            {
                                spawnOnTarget = centerTransform,
                                placementMode = DirectorPlacementRule.PlacementMode.NearestNode
                            };
                            // Fills the rule's minimum and maximum distance from the band chosen
                            // above.
                            DirectorCore.GetMonsterSpawnDistance(spawnDistance, out rule.minDistance, out rule.maxDistance);
                            // The RNG seed is the player's current health cast to ulong, so 110.5
                            // health gives seed 110.
                            DirectorSpawnRequest directorSpawnRequest = new DirectorSpawnRequest(Prefabs.shadowSpawnCard, rule, new Xoroshiro128Plus((ulong)characterBody.healthComponent.health));
                            directorSpawnRequest.teamIndexOverride = TeamIndex.Monster;
                            directorSpawnRequest.ignoreTeamMemberLimit = true;
                            // The squad is created by the first spawn callback, so it exists only
                            // if something spawned, and each spawned master is added to it.
                            CombatSquad combatSquad = null;
                            directorSpawnRequest.onSpawnedServer += delegate (SpawnCard.SpawnResult result)
                            {
                                if (!combatSquad)
                                {
                                    combatSquad = GameObject.Instantiate(Prefabs.shadowEncounter).GetComponent<CombatSquad>();
                                }
                                combatSquad.AddMember(result.spawnedInstance.GetComponent<CharacterMaster>());
                            };
                            DirectorCore.instance.TrySpawnObject(directorSpawnRequest);
                            // This check finds a squad only if the callback ran during
                            // TrySpawnObject; the squad object is then spawned on the network.
                            if (combatSquad)
                            {
                                NetworkServer.Spawn(combatSquad.gameObject);
                            }
                        }
                    }
                }

                /// <summary>
                /// The victim must not be on the player team; the spawned shadow is forced onto the
                /// Monster team by teamIndexOverride.
                /// </summary>
                private void OnCharacterDeathGlobal(DamageReport damageReport)
                {
                    if (damageReport.victimBodyIndex == bodyIndex && damageReport.victimTeamIndex != TeamIndex.Player)
                    {
                        Grant();
                    }
                }

                /// <summary>
                /// Removes both static event handlers that OnInstall added before the base
                /// uninstall runs, so the events stop calling into this instance.
                /// </summary>
                public override void OnUninstall()
                {
                    GlobalEventManager.onCharacterDeathGlobal -= OnCharacterDeathGlobal;
                    Inventory.onServerItemGiven -= Inventory_onServerItemGiven;
                    base.OnUninstall();
                }
            }
        }
        /// <summary>
        /// No server type is given here; the base class checks for a Monsoon clear with the body
        /// index returned below.
        /// </summary>
        [RegisterAchievement("SORA_MASTERY", "ACHIEVEMENT_SORA_MASTERY_UNLOCKABLE_ID", null)]
        public class MasteryUnlockable : RoR2.Achievements.BasePerSurvivorClearGameMonsoonAchievement
        {
            public override BodyIndex LookUpRequiredBodyIndex()
            {
                return BodyCatalog.FindBodyIndex("SoraBody");
            }
        }
    }
}
