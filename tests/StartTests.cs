/*
 * Checks that starting the game registers the plugin's content: the Sora and Heartless bodies and
 * masters, five projectiles, the hit effect and the reflect buff. After ten ticks the player must
 * be grounded at full health and full MP, with every skill slot holding a SoraSkillDef, Body in
 * CharacterMain, Weapon in Idle and no engine errors.
 */
using System.Linq;
using Host;
using RoR2;
using RoR2.Skills;
using Sora;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void TheGameLoadsThePluginAndSpawnsTheSurvivor()
        {
            var game = Play.Start();
            Assert.Contains(Catalogs.survivors, s => s.bodyPrefab.name == "SoraBody");
            Assert.NotEqual(BodyIndex.None, BodyCatalog.FindBodyIndex("SoraBody"));
            Assert.NotEqual(BodyIndex.None, BodyCatalog.FindBodyIndex("HeartlessSoraBody"));
            Assert.Contains(Catalogs.masters, m => m.name == "SoraMaster");
            Assert.Contains(Catalogs.masters, m => m.name == "HeartlessMaster");
            Assert.Equal(5, Catalogs.projectiles.Count);
            Assert.Contains(Catalogs.effects, e => e.prefab == Prefabs.hitEffect);
            Assert.Contains(Catalogs.buffs, b => b == Prefabs.reflect);

            game.Tick(10);
            var body = game.player;
            var slots = body.skillLocator;
            Assert.All(new[] { slots.primary, slots.secondary, slots.utility, slots.special }, s => Assert.IsType<SoraSkillDef>(s.skillDef));
            Assert.Equal("CharacterMain", body.State("Body"));
            Assert.Equal("Idle", body.State("Weapon"));
            Assert.True(body.characterMotor.isGrounded);
            Assert.Equal(body.healthComponent.fullHealth, body.healthComponent.health);
            Assert.Equal(1f, game.Sora().mpValue);
            Assert.Empty(Engine.errors);
        }
    }
}
