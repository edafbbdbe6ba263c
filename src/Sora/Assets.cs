/*
 * Loads the embedded asset bundle that Load reads from, and registers the embedded sound bank with
 * SoundAPI. The bundle is loaded only once, but the sound bank is read and added on every call to
 * PopulateAssets.
 */
using System.IO;
using System.Reflection;
using UnityEngine;
using R2API;

namespace Sora
{
    internal class Assets
    {
        public static AssetBundle MainAssetBundle;

        public static T Load<T>(string name) where T : UnityEngine.Object
        {
            return MainAssetBundle.LoadAsset<T>(name);
        }

        public static void PopulateAssets()
        {
            if (!MainAssetBundle)
            {
                using (Stream assetStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Sora.soraassets"))
                {
                    MainAssetBundle = AssetBundle.LoadFromStream(assetStream);
                }
            }

            using (Stream bankStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Sora.Sora.bnk"))
            {
                var bytes = new byte[bankStream.Length];
                bankStream.Read(bytes, 0, bytes.Length);
                SoundAPI.SoundBanks.Add(bytes);
            }
        }
    }
}
