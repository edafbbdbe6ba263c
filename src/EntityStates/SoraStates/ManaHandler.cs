/*
 * Runs one character's mana pool, drive gauge and transformation forms, and keeps their HUD bars
 * in step. Start spawns the UI and caches its fill images and counter. FixedUpdate recomputes
 * maximum mana, drains the pool while recharging, and burns down an active form's timer. Skills
 * spend mana through SpendMana and feed the gauge through GainDrive. ToValour, ToWisdom and
 * ToMaster spend drive points to enter a form, and ToBase returns to the base look and stats. The
 * first form call captures the model and animator for later reuse, so ToBase relies on one having
 * run.
 */
using System;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.UI;

namespace EntityStates.SoraStates
{
    public class ManaHandler:MonoBehaviour 
    {
        /// <summary>
        /// Seconds a full recharge drain takes before the utility skill's cooldownScale is applied;
        /// each form sets its own value.
        /// </summary>
        public float manaRechargeTime = 50f;
        public float manaMax;
        public float mana;
        /// <summary>
        /// True while mana can be spent; false while the pool drains back down in recharge mode.
        /// </summary>
        public bool manaState;

        /// <summary>
        /// Progress toward the next drive point, from 0 to 100; driveAmount counts whole points up
        /// to 6.
        /// </summary>
        public float driveBar;
        public float driveBarMax;
        public int driveAmount;
        public Formchange currentForm;
        /// <summary>
        /// Active form timer: formBar drains from 100, and formAmount counts how many more refills
        /// remain before the form ends.
        /// </summary>
        public float formBar;
        public int formAmount;

        public CharacterModel characterModel;
        public Animator characterAnimator;
        private CharacterBody characterBody;

        public static float BaseMaxMana = 100f;
        private ChildLocator childLocator;
        public GameObject UI;
        private Image Mana;
        private Image Recharge;
        private Image DriveFill;
        private Text DriveNumber;
        private SkillLocator skillLocator;
        public enum Formchange
        {
            BaseForm,
            ValourForm,
            WisdomForm,
            MasterForm,
            FinalForm
        }

        private void Start()
        {
            //forms
            this.characterModel = null;
            this.characterAnimator = null;
            //mana
            this.manaMax = BaseMaxMana;
            this.mana = BaseMaxMana;
            this.manaState = true;//true-magic mode, false-mprecharge mode
            //drives
            this.driveBar = 0f;
            this.driveAmount = 0;
            //player-related stuff
            this.characterBody = base.GetComponent<CharacterBody>();
            // The skill locator comes from the body found under the root, and FixedUpdate reads
            // its secondary and utility slots every step.
            this.skillLocator = base.transform.root.GetComponentInChildren<CharacterBody>().skillLocator;
            //UI
            this.UI = GameObject.Instantiate(Sora.Assets.SoraUI);
            this.childLocator = UI.GetComponent<ChildLocator>();
            this.Mana = this.childLocator.FindChild("MPfill").GetComponent<Image>();
            this.Recharge = this.childLocator.FindChild("MPrecharge").GetComponent<Image>();
            this.DriveFill = this.childLocator.FindChild("DriveFill").GetComponent<Image>();
            this.DriveNumber = this.childLocator.FindChild("DriveNumber").GetComponent<Text>();
            this.DriveFill.fillAmount = driveBar/100;
            this.DriveNumber.text = driveAmount.ToString();

            this.currentForm = Formchange.BaseForm;

        }


        private void FixedUpdate()
        {
            // Each extra secondary charge adds 10 and each extra utility charge adds 30; with 2
            // secondary and 3 utility charges, max mana is 100 + 10 + 60 = 170.
            this.manaMax = BaseMaxMana + ((this.skillLocator.secondary.maxStock - 1) * 10) + ((this.skillLocator.utility.maxStock - 1) * 30);
            if (!this.manaState)
            {
                // In recharge mode the pool falls by manaMax every manaRechargeTime ×
                // cooldownScale seconds, so a full bar empties in 50 s in base form with scale 1,
                // or in 20 s in Wisdom, whatever manaMax is.
                this.mana = Mathf.Clamp(this.mana - this.manaMax / (this.manaRechargeTime * skillLocator.utility.cooldownScale) * Time.deltaTime, 0f, this.manaMax);
                this.Mana.fillAmount = 0;
                this.Recharge.fillAmount = this.mana/this.manaMax;
                // The clamp lets mana land exactly on 0, which is what ends recharge mode and
                // refills the pool.
                if(this.mana==0f)
                {
                    this.ExitMPrecharge();
                }
            }
            else
            {
                this.Recharge.fillAmount = 0;
                this.Mana.fillAmount=this.mana / this.manaMax;
                // SpendMana doesn't clamp, so an overspend leaves mana negative; this check
                // catches it and starts recharge mode with a full bar to drain.
                if(this.mana <= 0)
                {
                    this.EnterMPrecharge();
                }
            }

            if(this.currentForm != Formchange.BaseForm)
            {
                // The form bar loses 10 per second, so each bar lasts 10 s; entering a form with
                // formAmount 6 gives the first bar plus six refills, about 70 s before ToBase.
                this.formBar -= 10 * Time.fixedDeltaTime;

                // While a form is active, the drive HUD shows the form timer instead of the drive
                // gauge.
                this.DriveFill.fillAmount = formBar/100f;
                this.DriveNumber.text = formAmount.ToString();
                if(this.formBar<=0)
                {
                    if(this.formAmount>0)
                    {
                        this.formAmount = Mathf.Clamp(this.formAmount - 1, 0, 6);
                        this.formBar = 100f;
                    }
                    else
                    {
                        this.ToBase();
                    }
                }
            }

        }

        public void EnterMPrecharge()
        {
            this.manaState = false;
            this.mana = this.manaMax;
        }

        public void ExitMPrecharge()
        {
            this.manaState = true;
            // Leaving recharge mode restores a full pool; form entry calls this as well.
            this.mana = this.manaMax;
        }

        public bool GetMPstate()
        {
            return manaState;
        }
        public void SpendMana(float cost)
        {
            // There is no floor here; FixedUpdate handles a negative result on the next step.
            this.mana -= cost;
        }

        public void GainDrive(float Drive)
        {
            // Drive only accumulates in base form, and a full stock of 6 ignores further gains.
            if (currentForm == Formchange.BaseForm)
            {
                if (this.driveAmount < 6)
                {
                    if (this.manaState)
                    {
                        this.driveBar += Drive;
                    }
                    else
                    {
                        // Gains count double during recharge mode, so 30 drive while recharging
                        // adds 60 to the bar.
                        this.driveBar += Drive * 2;
                    }

                    if (this.driveBar >= 100f)
                    {
                        this.driveAmount = Mathf.Clamp(this.driveAmount + 1, 0, 6);
                        // Reaching 100 grants a point and empties the bar, dropping any overflow
                        // (a bar at 90 plus 30 gives one point and 0, not 20); at the sixth point
                        // the bar stays full instead.
                        if (this.driveAmount < 6)
                        {
                            this.driveBar = 0f;
                        }
                    } 
                }

                this.DriveFill.fillAmount = this.driveBar / 100f;
                this.DriveNumber.text = this.driveAmount.ToString();
            }
        }

        /// <summary>
        /// Requires characterModel and characterAnimator from an earlier form call. Restores base
        /// move speed, jump and armor, redraws the drive HUD, and swaps the base materials and
        /// controller back.
        /// </summary>
        public void ToBase()
        {
            this.currentForm = Formchange.BaseForm;
            this.manaRechargeTime=50f;

            this.characterBody.baseMoveSpeed = 7f;
            this.characterBody.baseJumpPower = 15f;
            this.characterBody.baseArmor = 20f;

            this.DriveFill.fillAmount = this.driveBar / 100f;
            this.DriveNumber.text = this.driveAmount.ToString();

            // The model needs at least seven renderer slots; slots 5 and 6 reuse the first two
            // materials of the set.
            this.characterModel.baseRendererInfos[0].defaultMaterial = Sora.Assets.BaseMaterial000;
            this.characterModel.baseRendererInfos[1].defaultMaterial = Sora.Assets.BaseMaterial001;
            this.characterModel.baseRendererInfos[2].defaultMaterial = Sora.Assets.BaseMaterial002;
            this.characterModel.baseRendererInfos[3].defaultMaterial = Sora.Assets.BaseMaterial003;
            this.characterModel.baseRendererInfos[4].defaultMaterial = Sora.Assets.BaseMaterial004;
            this.characterModel.baseRendererInfos[5].defaultMaterial = Sora.Assets.BaseMaterial000;
            this.characterModel.baseRendererInfos[6].defaultMaterial = Sora.Assets.BaseMaterial001;
            this.characterAnimator.runtimeAnimatorController = Sora.Assets.BaseController;
            // The burst effect spawns at the body, faces the model's forward direction, and is
            // destroyed after 1 s.
            GameObject obj = UnityEngine.Object.Instantiate<GameObject>(Sora.Assets.DriveExplosion2, base.transform.position, Quaternion.LookRotation(this.characterModel.transform.forward));
            UnityEngine.Object.Destroy(obj, 1f);
            this.characterAnimator.Play("Idle", 0);
        }

        public void ToValour(CharacterModel model, Animator animator)
        {
            // Only the first form call captures the model and animator; later arguments are
            // ignored.
            if (this.characterModel == null)
            {
                this.characterModel = model;
                this.characterAnimator = animator;
            }
            // With fewer than 3 drive points, nothing changes besides the capture above.
            if (this.driveAmount >= 3)
            {
                this.driveAmount-=3;

                // Each form starts with a full bar and six refills, and leaves recharge mode with
                // a full pool.
                this.formAmount = 6;
                this.formBar = 100f;
                this.ExitMPrecharge();
                this.currentForm = Formchange.ValourForm;
                this.manaRechargeTime = 50f;

                // Valour is the only form here that changes body stats: it is faster and jumps
                // higher than base, but has lower armor.
                this.characterBody.baseMoveSpeed = 11f;
                this.characterBody.baseJumpPower = 30f;
                this.characterBody.baseArmor = 15f;

                this.characterModel.baseRendererInfos[0].defaultMaterial = Sora.Assets.ValourMaterial000;
                this.characterModel.baseRendererInfos[1].defaultMaterial = Sora.Assets.ValourMaterial001;
                this.characterModel.baseRendererInfos[2].defaultMaterial = Sora.Assets.ValourMaterial002;
                this.characterModel.baseRendererInfos[3].defaultMaterial = Sora.Assets.ValourMaterial003;
                this.characterModel.baseRendererInfos[4].defaultMaterial = Sora.Assets.ValourMaterial004;
                this.characterModel.baseRendererInfos[5].defaultMaterial = Sora.Assets.ValourMaterial000;
                this.characterModel.baseRendererInfos[6].defaultMaterial = Sora.Assets.ValourMaterial001;
                this.characterAnimator.runtimeAnimatorController = Sora.Assets.ValourController;
                GameObject obj = UnityEngine.Object.Instantiate<GameObject>(Sora.Assets.DriveExplosion2, base.transform.position, Quaternion.LookRotation(this.characterModel.transform.forward));
                UnityEngine.Object.Destroy(obj, 1f);
            }
        }

        public void ToWisdom(CharacterModel model, Animator animator)
        {
            if (this.characterModel == null)
            {
                this.characterModel = model;
                this.characterAnimator = animator;
            }
            if (this.driveAmount >= 3)
            {
                this.driveAmount -= 3;

                this.formAmount = 6;
                this.formBar = 100f;
                this.ExitMPrecharge();
                this.currentForm = Formchange.WisdomForm;
                // Wisdom leaves body stats as they are and speeds up recharge, with a 20 s drain
                // instead of 50.
                this.manaRechargeTime = 20f;

                this.characterModel.baseRendererInfos[0].defaultMaterial = Sora.Assets.WisdomMaterial000;
                this.characterModel.baseRendererInfos[1].defaultMaterial = Sora.Assets.WisdomMaterial001;
                this.characterModel.baseRendererInfos[2].defaultMaterial = Sora.Assets.WisdomMaterial002;
                this.characterModel.baseRendererInfos[3].defaultMaterial = Sora.Assets.WisdomMaterial003;
                this.characterModel.baseRendererInfos[4].defaultMaterial = Sora.Assets.WisdomMaterial004;
                this.characterModel.baseRendererInfos[5].defaultMaterial = Sora.Assets.WisdomMaterial000;
                this.characterModel.baseRendererInfos[6].defaultMaterial = Sora.Assets.WisdomMaterial001;
                this.characterAnimator.runtimeAnimatorController = Sora.Assets.WisdomController;
                GameObject obj = UnityEngine.Object.Instantiate<GameObject>(Sora.Assets.DriveExplosion2, base.transform.position, Quaternion.LookRotation(this.characterModel.transform.forward));
                UnityEngine.Object.Destroy(obj, 1f);
            }
        }

        public void ToMaster(CharacterModel model, Animator animator)
        {
            if (this.characterModel == null)
            {
                this.characterModel = model;
                this.characterAnimator = animator;
            }
            // Master costs 4 drive points and sets a 35 s recharge drain.
            if (this.driveAmount >= 4)
            {
                this.driveAmount -= 4;

                this.formAmount = 6;
                this.formBar = 100f;
                this.ExitMPrecharge();
                this.currentForm = Formchange.MasterForm;
                this.manaRechargeTime = 35f;

                this.characterModel.baseRendererInfos[0].defaultMaterial = Sora.Assets.MasterMaterial000;
                this.characterModel.baseRendererInfos[1].defaultMaterial = Sora.Assets.MasterMaterial001;
                this.characterModel.baseRendererInfos[2].defaultMaterial = Sora.Assets.MasterMaterial002;
                this.characterModel.baseRendererInfos[3].defaultMaterial = Sora.Assets.MasterMaterial003;
                this.characterModel.baseRendererInfos[4].defaultMaterial = Sora.Assets.MasterMaterial004;
                this.characterModel.baseRendererInfos[5].defaultMaterial = Sora.Assets.MasterMaterial000;
                this.characterModel.baseRendererInfos[6].defaultMaterial = Sora.Assets.MasterMaterial001;
                this.characterAnimator.runtimeAnimatorController = Sora.Assets.MasterController;
                GameObject obj = UnityEngine.Object.Instantiate<GameObject>(Sora.Assets.DriveExplosion2, base.transform.position, Quaternion.LookRotation(this.characterModel.transform.forward));
                UnityEngine.Object.Destroy(obj, 1f);
            }
        }
    }
}
