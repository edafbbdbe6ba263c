using System;
using System.IO;
using System.Linq;
using Host;
using RoR2;
using Sora;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Starts the game with the plug-in as a player does, in a fresh config folder.</summary>
    internal static class Play
    {
        internal static Game Start(uint skin = 0, ulong seed = 0, string configDir = null) =>
            new Game(typeof(MainPlugin).Assembly, skin, seed, configDir ?? Path.Combine(Path.GetTempPath(), "sora-tests-" + Guid.NewGuid().ToString("N")));

        internal static SoraBehaviour Sora(this Game game) => game.player.GetComponent<SoraBehaviour>();

        internal static string State(this CharacterBody body, string machine) => EntityStateMachine.FindByCustomName(body.gameObject, machine).state.GetType().Name;

        /// <summary>Spawns a body and lets the target search see it.</summary>
        internal static CharacterBody SpawnAt(this Game game, string name, float x, float z, float y = 0)
        {
            int n = game.Spawn(name, new Vector3(x, y, z));
            return game.Body(n);
        }

        internal static bool Posted(string name) => Host.Sound.posted.Any(p => p.eventName == name);
        internal static bool Posted(uint id) => Host.Sound.posted.Any(p => p.eventId == id);
    }
}
