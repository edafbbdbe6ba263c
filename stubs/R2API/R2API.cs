// Stand-in for the R2API helper library: it keeps what the plug-in adds (bodies, masters,
// survivors, skills, projectiles, effects, buffs, unlockables, states, prefab clones, skins and
// language strings) for the game to build its catalogs from.
using System;
using Host;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace R2API
{
    public static class ContentAddition
    {
        /// <summary>
        /// Each Add here appends and returns true, even for content that is already listed. R2API's
        /// own methods check what they get and return false when they reject it.
        /// </summary>
        public static bool AddBody(GameObject body) { Catalogs.bodies.Add(body); return true; }
        public static bool AddMaster(GameObject master) { Catalogs.masters.Add(master); return true; }
        public static bool AddSurvivorDef(SurvivorDef def) { Catalogs.survivors.Add(def); return true; }
        public static bool AddSkillDef(SkillDef def) { Catalogs.skills.Add(def); return true; }
        public static bool AddSkillFamily(SkillFamily family) { Catalogs.skillFamilies.Add(family); return true; }
        public static bool AddProjectile(GameObject projectile) { Catalogs.projectiles.Add(projectile); return true; }
        public static bool AddEffect(GameObject effect) { Catalogs.effects.Add(new EffectDef(effect)); return true; }
        public static bool AddBuffDef(BuffDef def) { Catalogs.buffs.Add(def); return true; }
        public static bool AddUnlockableDef(UnlockableDef def) { Catalogs.unlockables.Add(def); return true; }
        public static EntityStates.SerializableEntityStateType AddEntityState<T>(out bool wasAdded) where T : EntityStates.EntityState
        {
            wasAdded = !Catalogs.entityStates.Contains(typeof(T));
            if (wasAdded) Catalogs.entityStates.Add(typeof(T));
            return new EntityStates.SerializableEntityStateType(typeof(T));
        }
    }

    public static class PrefabAPI
    {
        /// <summary>A copy that stays a prefab (nothing on it runs), registered for the network when asked.</summary>
        public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork = true)
        {
            var clone = Cloner.ClonePrefab(g, nameToSet);
            if (registerNetwork) RegisterNetworkPrefab(clone);
            return clone;
        }
        public static void RegisterNetworkPrefab(GameObject g)
        {
            if (!g.GetComponent<UnityEngine.Networking.NetworkIdentity>()) throw new ArgumentException(g.name + " has no NetworkIdentity");
            if (!Catalogs.networkPrefabs.Contains(g)) Catalogs.networkPrefabs.Add(g);
        }
    }

    public static class LanguageAPI
    {
        public static void Add(string token, string text) => Catalogs.language[token] = text;
    }

    public static class LoadoutAPI
    {
        public class SkinDefInfo
        {
            public string Name, NameToken;
            public Sprite Icon;
            public GameObject RootObject;
            public CharacterModel.RendererInfo[] RendererInfos = new CharacterModel.RendererInfo[0];
            public SkinDef[] BaseSkins = new SkinDef[0];
        }

        public static SkinDef CreateNewSkinDef(SkinDefInfo info)
        {
            var skin = ScriptableObject.CreateInstance<SkinDef>();
            skin.name = info.Name;
            skin.nameToken = info.NameToken;
            skin.icon = info.Icon;
            skin.rootObject = info.RootObject;
            // BaseSkins is not carried over to the new skin here, unlike R2API, which sets the
            // skin's base skins from it.
            skin.rendererInfos = (CharacterModel.RendererInfo[])info.RendererInfos.Clone();
            return skin;
        }
    }
}
