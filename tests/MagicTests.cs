/*
 * Checks the keyblade throw and the spells by setting a magic index, pressing the special and
 * ticking. It then reads health, last-hit damage and type, MP and the Weapon state machine.
 * Lemurians with 400 health stand in or out of reach as targets. Cast writes currentMagic directly
 * instead of going through the menu. The indexes used are 0 to 4 for attack spells, 5 for
 * reflecting, 6 for the magnet and 7 for healing.
 */
using System.Linq;
using Host;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Strike Raid and the eight spells, at level 1 (damage 9).</summary>
    public class MagicTests
    {
        private static void Cast(Game game, int magic)
        {
            // Two ticks after the press let the cast start, so a refused cast shows as Weapon
            // still Idle.
            game.Sora().currentMagic = magic;
            game.Press("skill4");
            game.Tick(2);
        }

        private static ProjectileController Projectile(string name) =>
            InstanceTracker.GetInstancesList<ProjectileController>().FirstOrDefault(p => p && p.name.StartsWith(name));

        [Fact]
        public void StrikeRaidPiercesTwoEnemiesAndRecharges()
        {
            var game = Play.Start();
            var near = game.SpawnAt("LemurianBody", 0, 5);
            var far = game.SpawnAt("LemurianBody", 0, 8);
            game.Tick(1);
            game.Press("skill2");
            game.Tick(50);
            foreach (var e in new[] { near, far })
            {
                // Both Lemurians lose the same 41.4 (4.6 × the level-1 damage of 9), so the key
                // passes through the near one and hits the far one.
                Assert.Equal(400 - 41.4f, e.healthComponent.health, 3);
                Assert.Equal(DamageType.Stun1s | DamageType.AOE, e.healthComponent.LastHitDamageType);
            }
            Assert.Contains(Sora.Prefabs.keyProjectile, Catalogs.networkPrefabs);
            var slot = game.player.skillLocator.secondary;
            Assert.Equal(0, slot.stock);
            // The single stock is spent by the throw and is back after 245 more ticks.
            game.Tick(245);
            Assert.Equal(1, slot.stock);
        }

        [Fact]
        public void AStrikeRaidKillDropsAnOrbThatGivesMP()
        {
            var game = Play.Start();
            var enemy = game.SpawnAt("LemurianBody", 0, 5);
            var other = game.SpawnAt("LemurianBody", 10, 0);
            game.Tick(1);
            // Killed by attacker 0, the player, without a throw: no orb appears.
            game.Damage(game.Number(other), 500, 0);
            game.Tick(1);
            Assert.Null(GameObject.Find("SoraMPOrb(Clone)"));

            // 370 of 400 leaves 30, below the throw's 41.4. MP is set to 0.5 so the gain is
            // visible.
            game.Damage(game.Number(enemy), 370, null);
            game.Sora().mpValue = 0.5f;
            game.Press("skill2");
            game.Tick(20);
            Assert.False(enemy.healthComponent.alive);
            Assert.NotNull(GameObject.Find("SoraMPOrb(Clone)"));
            game.Tick(40);
            Assert.Null(GameObject.Find("SoraMPOrb(Clone)"));
            // The orb is gone after 40 more ticks, and MP is 0.5 + 0.12 = 0.62.
            Assert.Equal(0.62f, game.Sora().mpValue, 3);
        }

        [Theory]
        [InlineData(0, 90f, DamageType.IgniteOnHit, 0.9f)]
        [InlineData(1, 81f, DamageType.SlowOnHit, 0.88f)]
        [InlineData(2, 67.5f, DamageType.Stun1s, 0.85f)]
        [InlineData(3, 90f, DamageType.Generic, 0.88f)]
        [InlineData(4, 4.95f, DamageType.Generic, 0.85f)]
        public void AnAttackSpellHitsWhatIsInReach(int magic, float damage, DamageType type, float mpLeft)
        {
            var game = Play.Start();
            var near = game.SpawnAt("LemurianBody", 0, 6);
            // The Lemurian 25 to the side must stay at 400, and the caster's 110 shows there was
            // no self-damage.
            var aside = game.SpawnAt("LemurianBody", 25, 0);
            game.Tick(10);
            Cast(game, magic);
            Assert.Equal(mpLeft, game.Sora().mpValue, 3);
            game.Tick(300);
            Assert.Equal(damage, near.healthComponent.LastHitDamage, 3);
            Assert.Equal(type, near.healthComponent.LastHitDamageType);
            Assert.Equal(400f, aside.healthComponent.health);
            Assert.Equal(110f, game.player.healthComponent.health);
            // After 300 ticks Weapon is back in Idle, so the spell has ended.
            Assert.Equal("Idle", game.player.State("Weapon"));
        }

        [Fact]
        public void SpellsCostMPAndNeedATargetForThundagaAndAeroga()
        {
            var game = Play.Start();
            game.SpawnAt("LemurianBody", 0, 6);
            // Aiming backward keeps the Lemurian out of the aim, so indexes 2 and 4 find no
            // target. They are refused without a state change or MP spent.
            game.aim = Vector3.back;
            game.Tick(10);
            foreach (int magic in new[] { 2, 4 })
            {
                Cast(game, magic);
                Assert.Equal("Idle", game.player.State("Weapon"));
                Assert.Equal(1f, game.Sora().mpValue);
            }

            // 0.05 is below index 0's cost of 0.10.
            game.Sora().mpValue = 0.05f;
            Cast(game, 0);
            Assert.Equal("Idle", game.player.State("Weapon"));

            // 0.12 exactly pays index 1's cost. The cast goes ahead, recovery starts and mpValue
            // resets to 1 for the countdown.
            game.Sora().mpValue = 0.12f;
            Cast(game, 1);
            Assert.Equal("Special", game.player.State("Weapon"));
            Assert.True(game.Sora().inRecovery);
            Assert.Equal(1f, game.Sora().mpValue, 2);
        }

        [Fact]
        public void ReflegaReturnsHitsAndProjectiles()
        {
            var game = Play.Start();
            var attacker = game.SpawnAt("LemurianBody", 2, 0);
            var shooter = game.SpawnAt("LemurianBody", -8, 0);
            game.Tick(1);
            Cast(game, 5);
            // Reflect is up before the attacker's 30 lands. Sora keeps 110, and the attacker takes
            // the 30 back with a stun and is pushed past x = 2.1 from its start at 2.
            game.Damage(0, 30, game.Number(attacker));
            game.Tick(1);
            Assert.Equal(110f, game.player.healthComponent.health);
            Assert.Equal(370f, attacker.healthComponent.health);
            Assert.True((attacker.healthComponent.LastHitDamageType & DamageType.Stun1s) != 0);
            Assert.True(attacker.transform.position.x > 2.1f);

            // The shooter's fireball is turned back: it becomes the player's, on the player team,
            // and hits its shooter for 11 with a stun.
            game.Shoot(game.Number(shooter));
            game.Tick(12);
            var fireball = Projectile("Fireball");
            Assert.Equal(game.player.gameObject, fireball.owner);
            Assert.Equal(TeamIndex.Player, fireball.teamFilter.teamIndex);
            game.Tick(20);
            Assert.Equal(400f - 11f, shooter.healthComponent.health);
            Assert.Equal(DamageType.Stun1s, shooter.healthComponent.LastHitDamageType);
            Assert.Equal(110f, game.player.healthComponent.health);
        }

        [Fact]
        public void MagnegaPullsEnemiesInReachThenGoes()
        {
            var game = Play.Start();
            var near = game.SpawnAt("LemurianBody", 0, 15);
            var far = game.SpawnAt("LemurianBody", 0, -30);
            game.Tick(1);
            Cast(game, 6);
            // Through 150 ticks the pulled Lemurian never dips below the ground and ends nearer
            // than 8. The one 30 behind is out of reach and stays put.
            for (int i = 0; i < 150; i++, game.Tick(1)) Assert.True(near.transform.position.y >= 0f);
            Assert.True(near.transform.position.z < 8f);
            Assert.Equal(-30f, far.transform.position.z);
            Assert.NotNull(Projectile("SoraMagnetProjectile"));
            // The magnet projectile is gone after 200 more ticks.
            game.Tick(200);
            Assert.Null(Projectile("SoraMagnetProjectile"));
        }

        [Fact]
        public void CuragaHealsByTheMPHeldAndStartsRecovery()
        {
            var game = Play.Start();
            var ally = game.SpawnAt("BeetleGuardAllyBody", 3, 0);
            var farAlly = game.SpawnAt("BeetleGuardAllyBody", 15, 0);
            game.Tick(1);
            // Sora drops from 110 to 10, and each ally keeps 80 after 400 damage.
            game.Damage(0, 100, null);
            game.Damage(game.Number(ally), 400, null);
            game.Damage(game.Number(farAlly), 400, null);
            game.Sora().mpValue = 0.6f;
            Cast(game, 7);
            game.Tick(60);
            // With 0.6 MP held, Sora heals 66 and the ally at 3 heals 33. The ally at 15 is out of
            // reach and unhealed.
            Assert.Equal(10f + 66f, game.player.healthComponent.health, 3);
            Assert.Equal(80f + 33f, ally.healthComponent.health, 3);
            Assert.Equal(80f, farAlly.healthComponent.health);
            Assert.True(game.Sora().inRecovery);
        }
    }
}
