/*
 * Checks Sora's movement and melee through the Body and Weapon state machines: the primary combo
 * and its MP on a kill, recovery swings, the utility's dodge and slide, gliding on a held jump,
 * and the slowed fall. Tests hold or press inputs, tick, and read state names, buffs, health and
 * positions. NextHit ticks until a body's health changes, so each swing's damage can be read
 * without knowing swing timings.
 */
using System.Linq;
using EntityStates.Mage;
using Host;
using RoR2;
using Sora;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class MovementTests
    {
        /// <summary>Ticks until the body's health drops (at most 200 steps); returns the damage taken.</summary>
        private static float NextHit(Game game, CharacterBody body)
        {
            float before = body.healthComponent.health;
            // Stops on the first tick where health differs or after 200 ticks. Nothing landing in
            // that window returns 0.
            for (int i = 0; i < 200 && body.healthComponent.health == before; i++) game.Tick();
            return before - body.healthComponent.health;
        }

        // ---- attack (primary) ----

        [Fact]
        public void TheComboLandsThreeSwingsAndAKillGivesMP()
        {
            var game = Play.Start();
            var enemy = game.SpawnAt("LemurianBody", 0, 3);
            game.Tick(10);
            game.Sora().mpValue = 0.5f;
            game.Hold("skill1");
            // Against the level-1 damage of 9, the first two swings hit for 2.75× and the third
            // for 3.25×.
            Assert.Equal(new[] { 24.75f, 24.75f, 29.25f }, new[] { NextHit(game, enemy), NextHit(game, enemy), NextHit(game, enemy) });
            Assert.Equal(DamageType.CrippleOnHit, enemy.healthComponent.LastHitDamageType);
            // Six more ticks let the last swing's sound post, giving one swing sound per swing.
            game.Tick(6);
            Assert.Equal(3, Sound.posted.Count(p => p.eventId == Sounds.Play_Sora_Swing));
            Assert.Contains(EffectManager.spawned, e => e.name == Prefabs.hitEffect.name);

            // One health left makes the next swing a kill. MP goes from 0.5 to 0.57, a gain of
            // 0.07.
            enemy.healthComponent.health = 1f;
            NextHit(game, enemy);
            game.Tick();
            Assert.False(enemy.healthComponent.alive);
            Assert.Equal(0.57f, game.Sora().mpValue, 3);
        }

        [Fact]
        public void RecoverySwingsStunTheFlyingEnemyWithoutKnockbackAndHopTheGroundOne()
        {
            var game = Play.Start();
            var wisp = game.SpawnAt("WispBody", -1, 3, 1);
            var lemurian = game.SpawnAt("LemurianBody", 1, 3);
            game.Tick(10);
            // Setting inRecovery directly skips casting a spell to get into recovery.
            game.Sora().inRecovery = true;
            game.Hold("skill1");
            Assert.Equal(29.25f, NextHit(game, wisp));
            Assert.Equal(DamageType.BypassOneShotProtection, wisp.healthComponent.LastHitDamageType);
            // The flying wisp takes no knockback (zero velocity) and is stunned. The grounded
            // Lemurian is lifted off the ground within five ticks.
            Assert.Equal(Vector3.zero, wisp.GetComponent<Rigidbody>().velocity);
            Assert.True(SetStateOnHurt.IsStunned(wisp.gameObject));
            // During the swing the player sits on the fakeActor layer.
            Assert.Equal(LayerIndex.fakeActor.intVal, game.player.gameObject.layer);
            game.Tick(5);
            Assert.False(lemurian.characterMotor.isGrounded);
            Assert.True(lemurian.transform.position.y > 0f);
            // The wisp's stun has worn off 26 ticks after the hit.
            game.Tick(21);
            Assert.False(SetStateOnHurt.IsStunned(wisp.gameObject));
        }

        [Fact]
        public void ThePrimaryNeedsACloseTargetOutsideRecoveryOnly()
        {
            var game = Play.Start();
            // Holding the primary with no enemy stays in CharacterMain. A Lemurian at 13 is
            // targeted yet still too far outside recovery. In recovery the same hold enters
            // Primary.
            game.Hold("skill1");
            game.Tick(10);
            Assert.Equal("CharacterMain", game.player.State("Body"));
            game.SpawnAt("LemurianBody", 0, 13);
            game.Tick(10);
            Assert.NotNull(game.Sora().target);
            Assert.Equal("CharacterMain", game.player.State("Body"));
            game.Sora().inRecovery = true;
            game.Tick(2);
            Assert.Equal("Primary", game.player.State("Body"));
        }

        // ---- dodge and slide (utility) ----

        [Fact]
        public void ADodgeMovesIsInvincibleForItsStartAndCutsTheCooldown()
        {
            var game = Play.Start();
            game.Tick(5);
            var player = game.player;
            // A pressed utility dodges: Weapon runs Dodge while Body is held in
            // BodyInterruptState.
            game.Press("skill3");
            game.Tick(4);
            Assert.Equal("Dodge", player.State("Weapon"));
            Assert.Equal("BodyInterruptState", player.State("Body"));
            // Damage 4 ticks in is ignored. After 20 ticks the invincibility buff is gone and the
            // 50 lands.
            game.Damage(0, 50, null);
            Assert.Equal(player.healthComponent.fullHealth, player.healthComponent.health);
            game.Tick(16);
            Assert.False(player.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
            game.Damage(0, 50, null);
            Assert.Equal(player.healthComponent.fullHealth - 50, player.healthComponent.health);
            game.Tick(10);
            Assert.Equal("CharacterMain", player.State("Body"));
            Assert.Equal("Idle", player.State("Weapon"));
            // Along the facing (no move vector): 0.32 x 7 a step, easing to 0 over 0.45 s.
            Assert.Equal(24.1f, player.transform.position.z, 1);
            // 30 ticks (0.6 s) after the press, 1.5 s remain of a 3 s cooldown, less than elapsed
            // time alone would leave, which shows the cut.
            Assert.Equal(3f - 1f - 0.5f, player.skillLocator.utility.cooldownRemaining, 1);
        }

        [Fact]
        public void ASlideLastsWhileHeldWithAShorterInvincibility()
        {
            var game = Play.Start();
            var player = game.player;
            // Holding the utility slides instead. Invincibility holds at 14 ticks and is gone by
            // 24, while Dash lasts as long as the input is held.
            game.Hold("skill3");
            game.Tick(14);
            Assert.Equal("Dash", player.State("Weapon"));
            Assert.True(player.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
            game.Tick(10);
            Assert.False(player.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
            game.Tick(20);
            Assert.Equal("Dash", player.State("Weapon"));
            game.Release("skill3");
            // Within three ticks of release both machines are idle and canExecute is set again.
            game.Tick(3);
            Assert.Equal("Idle", player.State("Weapon"));
            Assert.Equal("CharacterMain", player.State("Body"));
            Assert.True(game.Sora().canExecute);
            Assert.True(player.transform.position.z > 30f);
        }

        // ---- glide and hover ----

        [Fact]
        public void HoldingJumpInTheAirGlidesUntilReleasedOrASkillIsPressed()
        {
            var game = Play.Start();
            var player = game.player;
            // 25 ticks settle the player first. Holding jump jumps, and the glide starts only
            // between 20 and 22 ticks into the hold.
            game.Tick(25);
            game.Hold("jump");
            game.move = Vector3.forward;
            game.Tick(20);
            Assert.Equal("CharacterMain", player.State("Body"));
            game.Tick(2);
            Assert.Equal("GlideState", player.State("Body"));
            float z = player.transform.position.z;
            game.Tick();
            // One glide tick moves forward moveSpeed × (0.02 + glideSpeed × 0.02).
            Assert.Equal(player.moveSpeed * (0.02f + game.Sora().glideSpeed * 0.02f), player.transform.position.z - z, 3);
            // Gliding empties the landing sound, and leaving the glide restores Play_char_land.
            Assert.Equal("", player.GetComponent<SfxLocator>().landingSound);
            Assert.Equal(1f, player.modelLocator.modelTransform.GetComponent<Animator>().GetFloat("upSpeed"));
            game.Release("jump");
            game.Tick(2);
            Assert.Equal("CharacterMain", player.State("Body"));
            Assert.Equal("Play_char_land", player.GetComponent<SfxLocator>().landingSound);

            // The second glide ends on a primary press rather than on releasing jump.
            game.Tick(25);
            game.Hold("jump");
            game.Tick(22);
            Assert.Equal("GlideState", player.State("Body"));
            game.Press("skill1");
            game.Tick(2);
            Assert.Equal("CharacterMain", player.State("Body"));
        }

        [Fact]
        public void CharacterMainSlowsAFall()
        {
            var game = Play.Start();
            var motor = game.player.characterMotor;
            game.Press("jump");
            game.Tick(40);
            float v = motor.velocity.y;
            game.Tick(10);
            Assert.True(v < 0);
            // After 40 ticks the body is falling. Over the next 10 ticks (0.2 s), vertical speed
            // changes by (Gravity + hoverAcceleration / yVelocityDeacceleration) × 0.2 rather than
            // by Gravity × 0.2.
            Assert.Equal((CharacterMotor.Gravity + JetpackOn.hoverAcceleration / game.Sora().yVelocityDeacceleration) * 0.2f, motor.velocity.y - v, 3);
        }
    }
}
