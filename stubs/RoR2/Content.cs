// Stand-in for the game's content types and services (namespace RoR2): survivors, unlockables,
// language, achievements, runs, the director and combat squads.
using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RoR2
{
    public class SurvivorDef : ScriptableObject
    {
        public string cachedName, descriptionToken, outroFlavorToken, mainEndingEscapeFailureFlavorToken;
        public UnlockableDef unlockableDef;
        public Color primaryColor;
        public GameObject bodyPrefab, displayPrefab;
        public float desiredSortPosition;
    }

    public class UnlockableDef : ScriptableObject
    {
        public string cachedName, nameToken;
        public Func<string> getHowToUnlockString, getUnlockedString;
        public Sprite achievementIcon;
        public int sortScore;
        public bool hidden;
    }

    public static class Language
    {
        public static string GetString(string token) => token != null && Catalogs.language.TryGetValue(token, out var s) ? s : token;
        public static string GetStringFormatted(string token, params object[] args) => string.Format(GetString(token), args);
    }

    public enum DifficultyIndex { Invalid = -1, Easy, Normal, Hard }

    /// <summary>The running game: its difficulty and how it ended.</summary>
    public class Run
    {
        public static Run instance;
        public DifficultyIndex selectedDifficulty = DifficultyIndex.Normal;
        /// <summary>Raised when the run ends; the bool says whether it was won.</summary>
        public static event Action<Run, bool> onRunEnded;
        public void End(bool won) => onRunEnded?.Invoke(this, won);
    }

    public class TeleporterInteraction : MonoBehaviour { public static TeleporterInteraction instance; }

    public class CombatSquad : MonoBehaviour
    {
        private readonly List<CharacterMaster> members = new List<CharacterMaster>();
        public IReadOnlyList<CharacterMaster> readOnlyMembersList => members;
        public void AddMember(CharacterMaster master) { if (master && !members.Contains(master)) members.Add(master); }
    }

    public class BossGroup : MonoBehaviour { public bool shouldDisplayHealthBarOnHud = true; }

    public class SpawnCard : ScriptableObject
    {
        public struct SpawnResult
        {
            public GameObject spawnedInstance;
            public DirectorSpawnRequest spawnRequest;
            public bool success;
        }
        public GameObject prefab;
        public bool sendOverNetwork;
        public HullClassification hullSize;
        public Navigation.MapNodeGroup.GraphType nodeGraphType;
        public int directorCreditCost;
    }

    public class CharacterSpawnCard : SpawnCard
    {
        public ItemCountPair[] itemsToGrant = new ItemCountPair[0];
    }

    public class DirectorPlacementRule
    {
        public enum PlacementMode { Direct, Approximate, NearestNode, Random }
        public Transform spawnOnTarget;
        public PlacementMode placementMode;
        public float minDistance, maxDistance;
    }

    public class DirectorSpawnRequest
    {
        public SpawnCard spawnCard;
        public DirectorPlacementRule placementRule;
        public Xoroshiro128Plus rng;
        public TeamIndex? teamIndexOverride;
        public bool ignoreTeamMemberLimit;
        public Action<SpawnCard.SpawnResult> onSpawnedServer;
        public DirectorSpawnRequest(SpawnCard spawnCard, DirectorPlacementRule placementRule, Xoroshiro128Plus rng)
        {
            this.spawnCard = spawnCard; this.placementRule = placementRule; this.rng = rng;
        }
    }

    public class DirectorCore
    {
        public enum MonsterSpawnDistance { Standard, Close, Far }
        /// <summary>The game's director, made when a run starts.</summary>
        public static DirectorCore instance;

        /// <summary>Host figures: the distance bands a spawn is placed in.</summary>
        public static void GetMonsterSpawnDistance(MonsterSpawnDistance input, out float minimumDistance, out float maximumDistance)
        {
            switch (input)
            {
                case MonsterSpawnDistance.Close: minimumDistance = 10f; maximumDistance = 30f; break;
                case MonsterSpawnDistance.Far: minimumDistance = 70f; maximumDistance = 90f; break;
                default: minimumDistance = 25f; maximumDistance = 40f; break;
            }
        }

        /// <summary>Places the card's master between the rule's distances, gives it its items and team, and spawns its body.</summary>
        public GameObject TrySpawnObject(DirectorSpawnRequest request)
        {
            var card = request.spawnCard;
            if (!card || !card.prefab) return null;
            var rule = request.placementRule;
            var center = rule.spawnOnTarget ? rule.spawnOnTarget.position : Vector3.zero;
            float angle = request.rng.RangeFloat(0, 360), distance = request.rng.RangeFloat(rule.minDistance, rule.maxDistance);
            // This stub ignores placementMode and the card's nodeGraphType and hullSize. It always
            // puts the spawn at height 0, on a random bearing, between minDistance and maxDistance
            // from the target, or from the origin when there is none. With the Close band, for
            // example, that is 10 to 30 units out. The game instead picks a spot from its node
            // graph by the placement mode.
            var position = new Vector3(center.x, 0, center.z) + Quaternion.Euler(0, angle, 0) * Vector3.forward * distance;
            var obj = Object.Instantiate(card.prefab, position, Quaternion.identity);
            var master = obj.GetComponent<CharacterMaster>();
            if (master)
            {
                if (request.teamIndexOverride.HasValue) master.teamIndex = request.teamIndexOverride.Value;
                if (card is CharacterSpawnCard csc && master.inventory)
                    foreach (var pair in csc.itemsToGrant) master.inventory.GiveItem(pair.itemDef, pair.count);
                master.SpawnBody(position, Quaternion.identity);
            }
            request.onSpawnedServer?.Invoke(new SpawnCard.SpawnResult { spawnedInstance = obj, spawnRequest = request, success = true });
            return obj;
        }
    }
}

namespace RoR2.Navigation
{
    public class MapNodeGroup
    {
        public enum GraphType { Ground, Air, Rail }
    }
}

namespace RoR2
{
    [AttributeUsage(AttributeTargets.Class)]
    public class RegisterAchievementAttribute : Attribute
    {
        public readonly string identifier, unlockableRewardIdentifier, prerequisiteAchievementIdentifier;
        public readonly Type serverTrackerType;
        public RegisterAchievementAttribute(string identifier, string unlockableRewardIdentifier, string prerequisiteAchievementIdentifier, Type serverTrackerType = null)
        {
            this.identifier = identifier; this.unlockableRewardIdentifier = unlockableRewardIdentifier;
            this.prerequisiteAchievementIdentifier = prerequisiteAchievementIdentifier; this.serverTrackerType = serverTrackerType;
        }
    }
}

namespace RoR2.Achievements
{
    public abstract class BaseAchievement
    {
        public LocalUser localUser;
        public RegisterAchievementAttribute definition;
        private BaseServerAchievement serverTracker;

        public virtual void OnInstall() { }
        public virtual void OnUninstall() { SetServerTracked(false); }
        public virtual BodyIndex LookUpRequiredBodyIndex() => BodyIndex.None;

        /// <summary>With true, installs the achievement's server tracker (the game is its own server).</summary>
        protected void SetServerTracked(bool shouldTrack)
        {
            if (shouldTrack && serverTracker == null && definition.serverTrackerType != null)
            {
                serverTracker = (BaseServerAchievement)Activator.CreateInstance(definition.serverTrackerType, true);
                serverTracker.achievement = this;
                serverTracker.OnInstall();
            }
            else if (!shouldTrack && serverTracker != null) { serverTracker.OnUninstall(); serverTracker = null; }
        }

        /// <summary>Records the achievement and its unlockable on the user's profile, once.</summary>
        public void Grant()
        {
            if (localUser == null || localUser.earnedAchievements.Contains(definition.identifier)) return;
            localUser.earnedAchievements.Add(definition.identifier);
            if (!string.IsNullOrEmpty(definition.unlockableRewardIdentifier)) localUser.unlockables.Add(definition.unlockableRewardIdentifier);
        }
    }

    public abstract class BaseServerAchievement
    {
        public BaseAchievement achievement;
        public virtual void OnInstall() { }
        public virtual void OnUninstall() { }
        protected void Grant() => achievement.Grant();
    }

    /// <summary>Granted when a run is won on Monsoon (Hard) with the body named by LookUpRequiredBodyIndex.</summary>
    public abstract class BasePerSurvivorClearGameMonsoonAchievement : BaseAchievement
    {
        public override void OnInstall()
        {
            base.OnInstall();
            Run.onRunEnded += OnRunEnded;
        }
        public override void OnUninstall()
        {
            Run.onRunEnded -= OnRunEnded;
            base.OnUninstall();
        }
        private void OnRunEnded(Run run, bool won)
        {
            var body = localUser?.currentNetworkUser?.master?.GetBody();
            if (won && run.selectedDifficulty == DifficultyIndex.Hard && body && body.bodyIndex == LookUpRequiredBodyIndex()) Grant();
        }
    }
}
