// Stand-in for the game's content store: what the plug-in adds through R2API, and the catalogs
// that the game builds from it when it starts.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    public static class Catalogs
    {
        public static readonly List<GameObject> bodies = new List<GameObject>();
        public static readonly List<GameObject> masters = new List<GameObject>();
        public static readonly List<RoR2.SurvivorDef> survivors = new List<RoR2.SurvivorDef>();
        public static readonly List<RoR2.Skills.SkillDef> skills = new List<RoR2.Skills.SkillDef>();
        public static readonly List<RoR2.Skills.SkillFamily> skillFamilies = new List<RoR2.Skills.SkillFamily>();
        public static readonly List<GameObject> projectiles = new List<GameObject>();
        /// <summary>Registered effects: EffectManager spawns only these.</summary>
        public static readonly List<RoR2.EffectDef> effects = new List<RoR2.EffectDef>();
        public static readonly List<RoR2.BuffDef> buffs = new List<RoR2.BuffDef>();
        public static readonly List<RoR2.UnlockableDef> unlockables = new List<RoR2.UnlockableDef>();
        public static readonly List<Type> entityStates = new List<Type>();
        public static readonly List<RoR2.ItemDef> items = new List<RoR2.ItemDef>();
        public static readonly Dictionary<string, string> language = new Dictionary<string, string>();
        public static readonly List<byte[]> soundBanks = new List<byte[]>();
        public static readonly List<GameObject> networkPrefabs = new List<GameObject>();
    }
}
