using R2API;
using RoR2;
using RoR2.Skills;
using Rewired.ComponentControls.Effects;
using UnityEngine;

namespace Sora
{
    /// <summary>
    /// Small builders shared by the setup in MainPlugin and Prefabs.
    /// </summary>
    internal static class Utils
    {
        internal static Material InstantiateMaterial(Texture texture)
        {
            Material material = new Material(Prefabs.hgStandard);
            material.mainTexture = texture;
            return material;
        }

        internal static LoadoutAPI.SkinDefInfo CreateNewSkinDefInfo(CharacterModel.RendererInfo[] rendererInfos, GameObject root, string skinName)
        {
            return new LoadoutAPI.SkinDefInfo
            {
                Name = skinName,
                NameToken = "SORA_SKIN_" + skinName.ToUpperInvariant(),
                RootObject = root,
                RendererInfos = rendererInfos,
                BaseSkins = new SkinDef[0]
            };
        }

        /// <summary>
        /// The character-select display is a prefab copy of the given object; its model carries the
        /// display animation and music.
        /// </summary>
        internal static GameObject NewDisplayModel(GameObject model, string name)
        {
            GameObject display = PrefabAPI.InstantiateClone(model, name, false);
            display.GetComponentInChildren<Animator>().gameObject.AddComponent<DisplayAnimatorBehaviour>();
            return display;
        }

        /// <summary>
        /// Adds a skill slot to the body whose skill family holds only the given skill.
        /// </summary>
        internal static GenericSkill NewGenericSkill(GameObject body, SkillDef skillDef)
        {
            GenericSkill skill = body.AddComponent<GenericSkill>();
            SkillFamily family = ScriptableObject.CreateInstance<SkillFamily>();
            family.variants = new SkillFamily.Variant[] { new SkillFamily.Variant { skillDef = skillDef } };
            skill._skillFamily = family;
            ContentAddition.AddSkillFamily(family);
            return skill;
        }

        /// <summary>
        /// Adds a child box of the given size under parent, and a HitBoxGroup named groupName on
        /// parent holding it.
        /// </summary>
        internal static GameObject CreateHitbox(string groupName, Transform parent, Vector3 size)
        {
            GameObject hitbox = new GameObject(groupName);
            hitbox.transform.SetParent(parent, false);
            hitbox.transform.localPosition = Vector3.zero;
            hitbox.transform.localRotation = Quaternion.identity;
            hitbox.transform.localScale = size;
            HitBoxGroup group = parent.gameObject.AddComponent<HitBoxGroup>();
            group.groupName = groupName;
            group.hitBoxes = new HitBox[] { hitbox.AddComponent<HitBox>() };
            return hitbox;
        }

        internal static BuffDef NewBuffDef(string name, bool canStack, bool isDebuff, Sprite icon, Color color)
        {
            BuffDef buff = ScriptableObject.CreateInstance<BuffDef>();
            buff.name = name;
            buff.canStack = canStack;
            buff.isDebuff = isDebuff;
            buff.iconSprite = icon;
            buff.buffColor = color;
            ContentAddition.AddBuffDef(buff);
            return buff;
        }

        /// <summary>
        /// A duration of -1 leaves the effect's lifetime to its own components.
        /// </summary>
        internal static void RegisterEffect(GameObject effect, float duration, string soundName, bool parentToTransform)
        {
            EffectComponent component = effect.GetComponent<EffectComponent>();
            if (!component)
            {
                component = effect.AddComponent<EffectComponent>();
            }
            component.soundName = soundName;
            component.parentToReferencedTransform = parentToTransform;
            component.positionAtReferencedTransform = true;
            if (duration > 0)
            {
                DestroyOnTimer timer = effect.GetComponent<DestroyOnTimer>();
                if (!timer)
                {
                    timer = effect.AddComponent<DestroyOnTimer>();
                }
                timer.duration = duration;
            }
            ContentAddition.AddEffect(effect);
        }

        internal static void AddRotationComponent(GameObject obj, float speed, RotateAroundAxis.RotationAxis axis)
        {
            RotateAroundAxis rotation = obj.AddComponent<RotateAroundAxis>();
            rotation.speed = RotateAroundAxis.Speed.Fast;
            rotation.fastRotationSpeed = speed;
            rotation.rotateAroundAxis = axis;
        }

        /// <summary>
        /// Without a curve the object grows from nothing to its full size over time.
        /// </summary>
        internal static void AddScaleComponent(GameObject obj, float time, AnimationCurve curve = null)
        {
            ObjectScaleCurve scale = obj.AddComponent<ObjectScaleCurve>();
            scale.timeMax = time;
            scale.useOverallCurveOnly = true;
            scale.overallCurve = curve ?? AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        }
    }
}
