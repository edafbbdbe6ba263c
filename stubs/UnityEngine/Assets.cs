// Stand-in for the engine's asset loading (AssetBundle, Addressables) and the Animator. Assets are
// read from a plain text format (see Host.AssetText); an Animator plays the states of its
// controller, whose clips hold only the windows of their float curves.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        internal Dictionary<string, Object> assets;
        private static readonly List<AssetBundle> loaded = new List<AssetBundle>();
        public static AssetBundle LoadFromStream(Stream stream)
        {
            using (var reader = new StreamReader(stream))
            {
                var bundle = new AssetBundle { assets = AssetText.Parse(reader.ReadToEnd()) };
                loaded.Add(bundle);
                return bundle;
            }
        }
        /// <summary>
        /// The flag is ignored, so assets already loaded from the bundle stay alive. Unity's
        /// Unload(true) destroys them as well.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { destroyed = true; loaded.Remove(this); }
        public static void UnloadAllAssetBundles(bool unloadAllObjects) { foreach (var b in loaded.ToArray()) b.Unload(unloadAllObjects); }
        public T LoadAsset<T>(string name) where T : Object => assets.TryGetValue(name, out var a) ? a as T : null;
        public Object LoadAsset(string name) => LoadAsset<Object>(name);
    }

    /// <summary>An animator controller: for each state, the windows (normalized time) where a float curve is 1.</summary>
    public class RuntimeAnimatorController : Object
    {
        internal readonly Dictionary<string, List<(string param, float start, float end)>> clips = new Dictionary<string, List<(string, float, float)>>();
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        private readonly Dictionary<int, string> layerStates = new Dictionary<int, string>();
        private readonly Dictionary<int, float> layerTimes = new Dictionary<int, float>();
        private readonly Dictionary<int, string> layerSpeedParams = new Dictionary<int, string>();
        private readonly List<string> layerNames = new List<string> { "Base Layer" };
        public readonly List<string> triggers = new List<string>();
        public float speed = 1f;

        public float GetFloat(string name) => floats.TryGetValue(name, out var v) ? v : 0f;
        public void SetFloat(string name, float value) => floats[name] = value;
        public void SetBool(string name, bool value) => bools[name] = value;
        public void SetTrigger(string name) => triggers.Add(name);
        /// <summary>
        /// An unknown name adds a new layer and returns its index. Unity instead returns -1 for a
        /// layer the controller lacks.
        /// </summary>
        public int GetLayerIndex(string layerName)
        {
            int i = layerNames.IndexOf(layerName);
            if (i < 0) { layerNames.Add(layerName); i = layerNames.Count - 1; }
            return i;
        }
        /// <summary>The state a layer plays, for the game's status.</summary>
        public string CurrentState(int layer) => layerStates.TryGetValue(layer, out var s) ? s : null;

        public void Play(string stateName, int layer = 0) => Play(stateName, layer, 0f);
        public void Play(string stateName, int layer, float normalizedTime)
        {
            // A negative layer falls back to the base layer. In Unity, -1 plays the first state
            // with that name on any layer.
            if (layer < 0) layer = 0;
            layerStates[layer] = stateName; layerTimes[layer] = normalizedTime; layerSpeedParams.Remove(layer);
            Apply();
        }
        /// <summary>Plays a state whose clip (one second long) advances at the rate held in a float parameter.</summary>
        internal void PlayWithRate(string stateName, int layer, string rateParam)
        {
            Play(stateName, layer);
            if (!string.IsNullOrEmpty(rateParam)) layerSpeedParams[layer] = rateParam;
        }

        public void Update(float dt)
        {
            foreach (var layer in layerStates.Keys.ToArray())
            {
                float rate = layerSpeedParams.TryGetValue(layer, out var p) ? GetFloat(p) : 1f;
                layerTimes[layer] += dt * rate * speed;
            }
            Apply();
        }

        /// <summary>The curves of the playing clips drive their parameters, as the engine does.</summary>
        private void Apply()
        {
            if (runtimeAnimatorController == null) return;
            foreach (var pair in layerStates)
                if (runtimeAnimatorController.clips.TryGetValue(pair.Value, out var curves))
                {
                    float t = layerTimes[pair.Key];
                    foreach (var c in curves.GroupBy(c => c.param))
                        floats[c.Key] = c.Any(w => t >= w.start && t <= w.end) ? 1f : 0f;
                }
        }

        private void FixedUpdate() => Update(Time.fixedDeltaTime);
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        /// <summary>
        /// The asset is fetched during the call, so the handle is complete from the start. The real
        /// call loads in the background until completion or WaitForCompletion.
        /// </summary>
        public static ResourceManagement.AsyncOperations.AsyncOperationHandle<T> LoadAssetAsync<T>(object key) =>
            new ResourceManagement.AsyncOperations.AsyncOperationHandle<T>((T)(object)HostAssets.Get(key.ToString(), typeof(T)));
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<T>
    {
        public T Result { get; }
        public AsyncOperationHandle(T result) { Result = result; }
        public T WaitForCompletion() => Result;
    }
}
