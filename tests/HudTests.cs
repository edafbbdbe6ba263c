/*
 * Drives a started game with simulated inputs and ticks, then checks Sora's HUD: the magic menu
 * selection and its icons, the MP bar and recovery countdown, the range indicator colours and the
 * target lock. Each test starts its own game through Play.Start and ticks a few frames. It then
 * alternates presses and ticks before reading fields of SoraBehaviour, the skill slots and the
 * crosshair. Sound checks count entries in the shared Sound.posted log, so they compare either
 * totals or a count taken earlier in the same test.
 */
using System.Linq;
using Host;
using RoR2;
using Sora;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class HudTests
    {
        /// <summary>
        /// The lock-on element's colour while a target is locked, compared by value against the
        /// indicator's last entry.
        /// </summary>
        private static readonly Color Orange = new Color(1f, 0.5f, 0f);

        /// <summary>
        /// The log only grows, so callers compare either an absolute total or the difference from
        /// an earlier count.
        /// </summary>
        private static int Count(uint sound) => Sound.posted.Count(p => p.eventId == sound);

        private static void Press(Game game, string input, int times = 1)
        {
            // One tick follows each press, so repeated presses fall on separate frames.
            for (int i = 0; i < times; i++) { game.Press(input); game.Tick(); }
        }

        /// <summary>Brackets, Melee, Close, Ranged, LockOn.</summary>
        private static Color[] Indicator(SoraBehaviour s) => new[] { s.brackets.color, s.melee.color, s.close.color, s.ranged.color, s.lockOn.color };

        /// <summary>
        /// The damage is far above a Lemurian's 400 health, with no attacker passed, so the body
        /// dies.
        /// </summary>
        private static void Kill(Game game, CharacterBody body) => game.Damage(game.Number(body), 100000f, null);

        /// <summary>Throws the keyblade at a Lemurian left at 1 health, 8 ahead: the kill drops an MP orb.</summary>
        private static void ThrowAtAWoundedLemurian(Game game)
        {
            var lemurian = game.SpawnAt("LemurianBody", 0, 8);
            // One tick lets the target search see the new body before it is wounded.
            game.Tick();
            // This leaves exactly 1 health, so the throw kills it and the kill drops the orb.
            game.Damage(game.Number(lemurian), lemurian.healthComponent.health - 1f, null);
            game.Press("skill2");
        }

        [Fact]
        public void TheWheelAndButtonsPickTheMagicWithinTheMenu()
        {
            var game = Play.Start();
            // Five ticks let the player body and HUD come up before their components are read.
            game.Tick(5);
            var sora = game.Sora();
            var special = game.player.skillLocator.special;
            var crosshair = game.hud.crosshairInstance.GetComponent<CrosshairBehaviour>();
            Assert.Equal("100", sora.currentMP.text);

            // Three wheel-down steps take the selection from 0 to 3, and each step posts one
            // select sound. The special slot's icon and the one enabled crosshair magic entry
            // follow the selection.
            Press(game, "wheeldown", 3);
            game.Tick();
            Assert.Equal(3, sora.currentMagic);
            Assert.Equal(3, Count(Sounds.Play_Sora_UI_Select));
            Assert.Same(Prefabs.waterIcon, special.icon);
            Assert.Equal(new[] { 3 }, Enumerable.Range(0, 8).Where(i => crosshair.Magic[i].enabled));

            // button100 steps the selection down, 3→2→1→0. The following wheelup finds it already
            // at 0 and posts no sound, so the total goes from 3 to 6 rather than 7.
            Press(game, "button100", 3);
            Press(game, "wheelup");
            Assert.Equal(0, sora.currentMagic);
            Assert.Equal(6, Count(Sounds.Play_Sora_UI_Select));
            // button102 steps up: nine presses from 0 stop at 7, the last index. Only the seven
            // presses that move post a sound, giving 6 + 7 = 13.
            Press(game, "button102", 9);
            Assert.Equal(7, sora.currentMagic);
            Assert.Equal(13, Count(Sounds.Play_Sora_UI_Select));
            Assert.Same(Prefabs.cureIcon, special.icon);
        }

        [Fact]
        public void CuragaStartsARecoveryThatEndsByTimeOrByAnMPGain()
        {
            var game = Play.Start();
            game.Tick(5);
            var sora = game.Sora();
            var primary = game.player.skillLocator.primary;
            sora.currentMagic = 7;
            game.Press("skill4");
            // After 500 ticks (10 s at 0.02 s a tick, the rate implied by the 18 s comment below),
            // recovery is halfway: the bar is about half full and MP reads 50.
            game.Tick(500);
            Assert.Equal(0, Count(Sounds.Play_Sora_UI_Fail));
            Assert.True(sora.inRecovery);
            Assert.InRange(sora.barImage.fillAmount, 0.49f, 0.51f);
            Assert.Equal("50", sora.currentMP.text);
            Assert.Same(Prefabs.recoveryAttackIcon, primary.icon);
            // Casting during recovery is refused with exactly one more fail sound.
            int fails = Count(Sounds.Play_Sora_UI_Fail);
            Press(game, "skill4");
            Assert.Equal(fails + 1, Count(Sounds.Play_Sora_UI_Fail));

            // A thrown kill's MP orb (0.12) lowers the bar by its value, and the countdown goes on from there.
            ThrowAtAWoundedLemurian(game);
            float before = sora.mpValue;
            game.Tick(75);
            // 75 ticks is 1.5 s. The countdown runs at 0.05 a second, so 0.12 + 1.5 × 0.05 = 0.195
            // falls within the range. The next 50 ticks (1 s) add 0.05, for 0.245.
            Assert.InRange(sora.mpValue, before - 0.2f, before - 0.19f);
            game.Tick(50);
            Assert.InRange(sora.mpValue, before - 0.25f, before - 0.24f);

            // Recovery then runs out on time: it posts the recover sound, fills the bar and gives
            // the normal attack icon back.
            game.Tick(510);
            Assert.False(sora.inRecovery);
            Assert.True(Play.Posted(Sounds.Play_Sora_UI_Recover));
            Assert.Equal(1f, sora.barImage.fillAmount);
            Assert.Same(Prefabs.attackIcon, primary.icon);

            // 18 s into the next recovery a thrown kill's MP orb (0.12) covers the 0.1 left, before 20 s.
            game.Press("skill4");
            // 900 ticks at 0.02 s is the 18 s of the comment above.
            game.Tick(900);
            ThrowAtAWoundedLemurian(game);
            game.Tick(75);
            Assert.False(sora.inRecovery);
            Assert.Equal(1f, sora.mpValue);
        }

        [Fact]
        public void TheIndicatorShowsTheBandAndTheLockKeyLocksTheAim()
        {
            var game = Play.Start();
            var near = game.SpawnAt("LemurianBody", 0, 5);
            var mid = game.SpawnAt("LemurianBody", 0, 10);
            var far = game.SpawnAt("LemurianBody", 0, 20);
            game.Tick(10);
            var sora = game.Sora();
            Assert.Same(near, sora.target.healthComponent.body);
            // The indicator order is brackets, melee, close, ranged, lock-on. At 5 the brackets
            // and melee show, at 10 only close, and at 20 only ranged.
            Assert.Equal(new[] { Color.white, Color.white, Color.clear, Color.clear, Color.clear }, Indicator(sora));
            Kill(game, near);
            game.Tick(10);
            Assert.Same(mid, sora.target.healthComponent.body);
            Assert.Equal(new[] { Color.clear, Color.clear, Color.white, Color.clear, Color.clear }, Indicator(sora));
            Kill(game, mid);
            game.Tick(10);
            Assert.Equal(new[] { Color.clear, Color.clear, Color.clear, Color.white, Color.clear }, Indicator(sora));

            // F locks the current target, the one at 20. Aiming to the right for five ticks still
            // leaves the aim forward along z, and only the lock-on element turns orange.
            Press(game, "F");
            Assert.Same(far, sora.lockedTarget.healthComponent.body);
            Assert.True(Play.Posted(Sounds.Play_Sora_UI_Lock));
            game.aim = Vector3.right;
            game.Tick(5);
            Assert.Equal(new[] { Color.clear, Color.clear, Color.clear, Color.clear, Orange }, Indicator(sora));
            Assert.True(game.player.inputBank.aimDirection.z > 0.99f);

            // button103 releases the lock and posts the unlock sound.
            Press(game, "button103");
            Assert.False(sora.lockedTarget);
            Assert.True(Play.Posted(Sounds.Play_Sora_UI_Unlock));
        }

        [Fact]
        public void TheLockPassesOnADeathAndBreaksPast35()
        {
            var game = Play.Start();
            var a = game.SpawnAt("LemurianBody", 0, 5);
            var b = game.SpawnAt("LemurianBody", 0, 10);
            var c = game.SpawnAt("LemurianBody", 0, 20);
            game.Tick(10);
            var sora = game.Sora();
            // F locks a, the nearest, and its death passes the lock to b within two ticks.
            Press(game, "F");
            Kill(game, a);
            game.Tick(2);
            Assert.Same(b, sora.lockedTarget.healthComponent.body);
            // Dead a is nearer to b than c is: the lock skips it.
            Kill(game, b);
            game.Tick(2);
            Assert.Same(c, sora.lockedTarget.healthComponent.body);
            Kill(game, c);
            game.Tick(2);
            // With no living Lemurian left, the lock clears and the engine logs no errors.
            Assert.False(sora.lockedTarget);
            Assert.Empty(Engine.errors);

            var d = game.SpawnAt("LemurianBody", 0, 30);
            game.Tick(10);
            Press(game, "F");
            Assert.Same(d, sora.lockedTarget.healthComponent.body);
            // Moving back for 60 ticks carries the player away from d, which started 30 ahead,
            // until the lock breaks.
            game.move = Vector3.back;
            game.Tick(60);
            Assert.False(sora.lockedTarget);
        }
    }
}
