// Stand-in for the engine's keyboard and mouse input (UnityEngine.Input, KeyCode) and the game's
// controller layer (Rewired.Player), both driven by the host through Host.HostInput.
using System;
using System.Collections.Generic;
using Host;
using UnityEngine;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Space, Escape, Return, Tab, LeftShift,
        Mouse0, Mouse1, Mouse2,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    }

    public static class Input
    {
        private const string ScrollWheelAxis = "Mouse ScrollWheel";

        /// <summary>True during the step in which the key went down.</summary>
        public static bool GetKeyDown(KeyCode key) => HostInput.down.Contains(key);
        /// <summary>Only the wheel is set up: one step of the wheel is ±1 (positive away from the player).</summary>
        public static float GetAxis(string axisName) =>
            axisName == ScrollWheelAxis ? HostInput.wheel : throw new ArgumentException("Input axis " + axisName + " is not set up");
    }
}

namespace Rewired
{
    /// <summary>A player's actions by id: axes keep their value, buttons are pressed for one step.</summary>
    public class Player
    {
        private readonly Dictionary<int, float> axes = new Dictionary<int, float>();
        private readonly HashSet<int> pressed = new HashSet<int>();

        public float GetAxis(int actionId) => axes.TryGetValue(actionId, out var v) ? v : 0f;
        public bool GetButtonDown(int actionId) => pressed.Contains(actionId);

        // Host side.
        public void SetAxis(int actionId, float value) => axes[actionId] = value;
        /// <summary>Down (and held) until HostInput.EndStep.</summary>
        public void PressButton(int actionId) => pressed.Add(actionId);
        internal void EndStep() => pressed.Clear();
        internal void Reset() { axes.Clear(); pressed.Clear(); }
    }
}

namespace Host
{
    /// <summary>
    /// The host's side of the player's keys, wheel and Rewired player. What is set between two steps
    /// holds for the next step: a press is down (and held) for that one step, a hold is down on its
    /// first step and held until released, the wheel turns for that one step. The game calls
    /// EndStep() right after each Engine.Step() to end the one-step presses.
    /// </summary>
    public static class HostInput
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        internal static float wheel;
        /// <summary>The local user's Rewired player (the game hands it to the NetworkUser as inputPlayer).</summary>
        public static readonly Rewired.Player player = new Rewired.Player();

        public static void Press(KeyCode key) => down.Add(key);
        public static void Hold(KeyCode key) { if (held.Add(key)) down.Add(key); }
        public static void Release(KeyCode key) { held.Remove(key); down.Remove(key); }
        /// <summary>Wheel steps for the next step: positive scrolls up (away), negative down.</summary>
        public static void SetWheel(float steps) => wheel = steps;

        public static void EndStep()
        {
            down.Clear();
            wheel = 0f;
            player.EndStep();
        }

        public static void Reset()
        {
            held.Clear();
            EndStep();
            player.Reset();
        }
    }
}
