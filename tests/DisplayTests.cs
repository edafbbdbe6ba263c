/*
 * Runs whole games started by Play.Start with a seed, a settings folder or a skin, and drives them
 * with Select, Deselect, Press and Tick. It then asserts on the display model, posted sounds,
 * music, crosshair, target lock and portrait. Each case starts its own fresh game.
 */
using System.IO;
using System.Linq;
using Host;
using RoR2;
using Sora;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class DisplayTests
    {
        [Fact]
        public void TheDisplayPlaysTheThemeAndPoseAndQuietsTheMusicUntilDeselected()
        {
            var game = Play.Start(seed: 1);
            game.Select();
            game.Tick();
            var model = game.display.GetComponentInChildren<DisplayAnimatorBehaviour>().transform;
            Assert.Equal("Display0", model.GetComponent<Animator>().CurrentState(0));
            Assert.Equal(new Vector3(0, 0.7f, 0), model.localPosition);
            Assert.True(model.GetComponentInChildren<Light>(true).gameObject.activeInHierarchy);
            Assert.Contains(Sound.playing, p => p.eventId == Sounds.Play_Sora_DearlyBeloved);
            Assert.False(MusicController.instance.isPlaying);

            game.Deselect();
            game.Tick();
            Assert.DoesNotContain(Sound.playing, p => p.eventId == Sounds.Play_Sora_DearlyBeloved);
            Assert.True(MusicController.instance.isPlaying);

            // A second game with seed 0 gets the other display outcome: state Display1 with the
            // model left at the origin. This is checked right after Select, with no Tick.
            game = Play.Start(seed: 0);
            game.Select();
            model = game.display.GetComponentInChildren<DisplayAnimatorBehaviour>().transform;
            Assert.Equal("Display1", model.GetComponent<Animator>().CurrentState(0));
            Assert.Equal(Vector3.zero, model.localPosition);
        }

        [Fact]
        public void TheSettingsAreWrittenWithTheirDefaultsAndReadFromTheFile()
        {
            // A folder named with a new GUID keeps this run's settings file apart from other runs.
            string dir = Path.Combine(Path.GetTempPath(), "sora-tests-" + System.Guid.NewGuid().ToString("N")), file = Path.Combine(dir, "com.Garterio.Sora.cfg");
            Directory.CreateDirectory(dir);
            Play.Start(configDir: dir);
            Assert.Equal("[Target Lock Keybind]\nValue = F\n\n[Enable Japanese Voice Over]\nValue = false\n\n[Crosshair Size]\nValue = 0.75",
                File.ReadAllText(file).Replace("\r", "").Trim());

            // Changes all three values by text replacement, then starts a new game that must read
            // them back from the file.
            File.WriteAllText(file, File.ReadAllText(file).Replace("= F", "= G").Replace("= false", "= true").Replace("= 0.75", "= 1.5"));
            var game = Play.Start(configDir: dir);
            var lemurian = game.SpawnAt("LemurianBody", 0, 8);
            game.Tick(10);
            Assert.Equal(1.5f, game.hud.crosshairInstance.transform.localScale.x);
            // F, the old default, must no longer lock onto the Lemurian, while G, the value now in
            // the file, must.
            game.Press("F");
            game.Tick(2);
            Assert.Null(game.Sora().lockedTarget);
            game.Press("G");
            game.Tick(2);
            Assert.Equal(lemurian, game.Sora().lockedTarget.healthComponent.body);
            // skill3 dodges; with Japanese voice enabled, only the JP line may be posted.
            game.Press("skill3");
            game.Tick(30);
            Assert.True(Play.Posted(Sounds.Play_Sora_VO_JP_Dodge));
            Assert.False(Play.Posted(Sounds.Play_Sora_VO_EN_Dodge));
        }

        [Fact]
        public void VoiceLinesAndPortraitFollowTheSkin()
        {
            // Each case is a skin index, the dodge line expected (0 for none) and the portrait
            // sprite name; skin 6 expects no voice line.
            foreach (var (skin, line, portrait) in new[] { (0u, Sounds.Play_Sora_VO_EN_Dodge, "portrait"), (6u, 0u, "AntiUI"), (9u, Sounds.Play_Riku_VO_Dodge, "RikuUI") })
            {
                var game = Play.Start(skin);
                for (int i = 0; i < 4; i++)
                {
                    game.Press("skill3");
                    game.Tick(160);
                }
                Assert.Equal(portrait, game.Sora().portrait.sprite.name);
                var voices = new[] { Sounds.Play_Sora_VO_EN_Dodge, Sounds.Play_Sora_VO_JP_Dodge, Sounds.Play_Riku_VO_Dodge };
                // The distinct voice events posted must equal just the expected line, or be empty
                // when line is 0.
                Assert.Equal(line == 0 ? new uint[0] : new[] { line }, Sound.posted.Select(p => p.eventId).Where(voices.Contains).Distinct());
            }
        }
    }
}
