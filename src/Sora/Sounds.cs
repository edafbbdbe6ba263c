/*
 * Holds fixed unsigned integer identifiers for sound events, grouped as a music cue, UI feedback,
 * English and Japanese voice lines for Sora, voice lines for Riku, and skill and projectile
 * effects. Nothing here computes or checks the values; each is an opaque identifier that is only
 * read. Because they are static readonly rather than const, they are read at run time and cannot
 * appear in switch case labels or attribute arguments.
 */
namespace Sora
{
    /// <summary>
    /// Has only static fields, so instances would carry no state.
    /// </summary>
    class Sounds
    {
        /// <summary>
        /// Music cue, kept apart from the UI, voice and skill groups below.
        /// </summary>
        public static readonly uint Play_Sora_DearlyBeloved = 189467220u;
        public static readonly uint Play_Sora_UI_Select = 201901375u;
        public static readonly uint Play_Sora_UI_Cancel = 296264793u;
        public static readonly uint Play_Sora_UI_Confirm = 772497877u;
        public static readonly uint Play_Sora_UI_Fail = 779011839u;
        public static readonly uint Play_Sora_UI_Recover = 2303138969u;
        public static readonly uint Play_Sora_UI_Unlock = 884506743u;
        public static readonly uint Play_Sora_UI_Lock = 3452447734u;
        /// <summary>
        /// English voice lines, named by the action they accompany; the JP group below reuses most
        /// of these action suffixes.
        /// </summary>
        public static readonly uint Play_Sora_VO_EN_Magnet = 612963272u;
        public static readonly uint Play_Sora_VO_EN_Dodge = 913907387u;
        public static readonly uint Play_Sora_VO_EN_Magic = 2077025319u;
        public static readonly uint Play_Sora_VO_EN_Reflect = 2245901385u;
        public static readonly uint Play_Sora_VO_EN_Light = 2327301278u;
        public static readonly uint Play_Sora_VO_EN_Death = 2678856762u;
        public static readonly uint Play_Sora_VO_EN_Thunder = 3486985108u;
        public static readonly uint Play_Sora_VO_EN_Freeze = 3678672783u;
        public static readonly uint Play_Sora_VO_EN_Attack = 3692497046u;
        public static readonly uint Play_Sora_VO_EN_Heal = 3880057832u;
        public static readonly uint Play_Sora_VO_EN_Fire = 4256234542u;
        public static readonly uint Play_Sora_VO_JP_Magic = 865537024u;
        public static readonly uint Play_Sora_VO_JP_Dodge = 1007722708u;
        public static readonly uint Play_Sora_VO_JP_Magnet = 1020573969u;
        public static readonly uint Play_Sora_VO_JP_Heal = 1067535373u;
        public static readonly uint Play_Sora_VO_JP_Fire = 1224913655u;
        public static readonly uint Play_Sora_VO_JP_Light = 1349737113u;
        public static readonly uint Play_Sora_VO_JP_Death = 2380771507u;
        public static readonly uint Play_Sora_VO_JP_Reflect = 2511529666u;
        public static readonly uint Play_Sora_VO_JP_Attack = 3722635635u;
        public static readonly uint Play_Sora_VO_JP_Thunder = 3190616111u;
        /// <summary>
        /// Riku's cues carry no EN or JP language tag, unlike Sora's voice lines.
        /// </summary>
        public static readonly uint Play_Riku_VO_Dodge = 577334817u;
        public static readonly uint Play_Riku_VO_Attack = 1790341568u;
        public static readonly uint Play_Riku_VO_Magic = 2594220325u;
        public static readonly uint Play_Riku_VO_Death = 4046479698u;
        /// <summary>
        /// Skill and projectile effects, named by skill first and then by phase, such as Cast,
        /// Fire, Loop, Hit, End, Projectile or Explosion.
        /// </summary>
        public static readonly uint Play_Sora_Blizzard_Fire = 466657539u;
        public static readonly uint Play_Sora_Thunder_Cast = 527231286u;
        public static readonly uint Play_Sora_Reflect = 822276913u;
        public static readonly uint Play_Sora_Heal_Cast = 963125922u;
        public static readonly uint Play_Sora_Guard = 1235401357u;
        public static readonly uint Play_Sora_Fire_Fire = 1617727809u;
        public static readonly uint Play_Sora_Water_Cast = 1893022555u;
        public static readonly uint Play_Sora_Blizzard_Cast = 1960503514u;
        public static readonly uint Play_Sora_Blizzard_Loop = 2789043561u;
        public static readonly uint Play_Sora_Wind_Hit = 2016898706u;
        public static readonly uint Play_Sora_Wind_End = 2032837858u;
        public static readonly uint Play_Sora_Wind_Loop = 2058993813u;
        public static readonly uint Play_Sora_Fire_Cast = 2582472488u;
        public static readonly uint Play_Sora_Throw_Loop = 2598028315u;
        public static readonly uint Play_Sora_Heal = 2652231152u;
        public static readonly uint Play_Sora_Swing = 2955484712u;
        public static readonly uint Play_Sora_Throw_Hit = 2966181036u;
        public static readonly uint Play_Sora_Throw = 2981446250u;
        public static readonly uint Play_Sora_Magnet_Cast = 3010452770u;
        public static readonly uint Play_Sora_Wind_Start = 3091888385u;
        public static readonly uint Play_Sora_Thunder_Hit = 3274705874u;
        public static readonly uint Play_Sora_Blizzard_Hit = 3329391374u;
        public static readonly uint Play_Sora_Magnet_Projectile = 3482132806u;
        /// <summary>
        /// Extended magnet projectile cue, which has its own identifier separate from the base
        /// projectile cue.
        /// </summary>
        public static readonly uint Play_Sora_Magnet_Projectile_Extended = 1133036674u;
        public static readonly uint Play_Sora_Water_Projectile = 3555057091u;
        public static readonly uint Play_Sora_Key_Hit = 3570069317u;
        public static readonly uint Play_Sora_Reflect_Cast = 3601086569u;
        public static readonly uint Play_Sora_Wind_Cast = 3658309110u;
        public static readonly uint Play_Sora_Water_Explosion = 4180588055u;
    }
}
