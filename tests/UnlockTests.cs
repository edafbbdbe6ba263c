/*
 * Checks the two achievements. Giving the lunar special replacement spawns a monster-team
 * Heartless Sora whose defeat grants SORA_UNLOCK, and a Hard win grants SORA_MASTERY while an Easy
 * win does not.
 */
using System.Linq;
using Host;
using RoR2;
using Sora;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class UnlockTests
    {
        [Fact]
        public void TheLunarItemSummonsTheHeartlessAndDefeatingItGrantsTheUnlock()
        {
            var game = Play.Start();
            var lemurian = game.SpawnAt("LemurianBody", 0, 5);
            game.Give("Syringe", 1);
            // An ordinary item spawns no Heartless.
            Assert.DoesNotContain(game.LiveBodies(), p => p.body.name.StartsWith("HeartlessSoraBody"));

            game.Give("LunarSpecialReplacement", 1);
            // Exactly one Heartless appears. It is flagged as a shadow, has only the Anti skin,
            // holds 10 BoostHp and 2 BoostDamage, stands 70 to 90 from the player and belongs to
            // the one combat squad.
            var heartless = game.LiveBodies().Single(p => p.body.name.StartsWith("HeartlessSoraBody")).body;
            Assert.Equal(TeamIndex.Monster, heartless.teamComponent.teamIndex);
            Assert.Equal(10, heartless.master.inventory.GetItemCount(RoR2Content.Items.BoostHp));
            Assert.Equal(2, heartless.master.inventory.GetItemCount(RoR2Content.Items.BoostDamage));
            Assert.True(heartless.GetComponent<SoraBehaviour>().isShadow);
            Assert.Equal(new[] { "Anti" }, heartless.modelLocator.modelTransform.GetComponent<ModelSkinController>().skins.Select(s => s.name));
            Assert.InRange(Vector3.Distance(heartless.transform.position, game.player.transform.position), 70f, 90f);
            Assert.Contains(heartless.master, Engine.roots.Select(r => r.GetComponent<CombatSquad>()).Single(s => s).readOnlyMembersList);

            // Killing an ordinary Lemurian earns nothing. Only the Heartless kill grants the
            // achievement and its unlockable.
            game.Damage(game.Number(lemurian), 1000, 0);
            game.Tick();
            Assert.Empty(game.localUser.earnedAchievements);
            game.Damage(game.Number(heartless), 1000, 0);
            game.Tick();
            Assert.Equal(new[] { "SORA_UNLOCK" }, game.localUser.earnedAchievements);
            Assert.Equal(new[] { "ACHIEVEMENT_SORA_UNLOCK_UNLOCKABLE_ID" }, game.localUser.unlockables);
        }

        [Fact]
        public void AMonsoonWinAsSoraGrantsTheMastery()
        {
            var game = Play.Start();
            game.Win(DifficultyIndex.Easy);
            Assert.Empty(game.localUser.earnedAchievements);
            // Only the Hard win earns the mastery, and its unlockable's how-to text names Monsoon.
            game.Win(DifficultyIndex.Hard);
            Assert.Equal(new[] { "SORA_MASTERY" }, game.localUser.earnedAchievements);
            var mastery = Catalogs.unlockables.Single(u => u.cachedName == game.localUser.unlockables.Single());
            Assert.Equal("SORA: Mastery: As Sora, beat the game or obliterate on Monsoon.", mastery.getHowToUnlockString());
        }
    }
}
