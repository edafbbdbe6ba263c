// Stand-in for the sound engine (AkSoundEngine, AkEvent) and R2API's SoundAPI: nothing is heard;
// every post is recorded, and an event plays until it is stopped or its object is destroyed.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class AkSoundEngine
{
    public static uint PostEvent(uint eventId, GameObject gameObject) => eventId == 0 ? 0 : Host.Sound.Record(eventId, null, gameObject);
    public static uint PostEvent(string eventName, GameObject gameObject) => string.IsNullOrEmpty(eventName) ? 0 : Host.Sound.Record(0, eventName, gameObject);
    public static void StopPlayingID(uint playingId)
    {
        foreach (var p in Host.Sound.posted) if (p.playingId == playingId) p.stopped = true;
    }
}

/// <summary>A sound event set on a prefab; it is posted when the object starts.</summary>
public class AkEvent : MonoBehaviour
{
    public string eventName;
    private void Start() => AkSoundEngine.PostEvent(eventName, gameObject);
}

namespace Host
{
    public static class Sound
    {
        public class Post
        {
            /// <summary>The event's id (0 when posted by name) or its name (null when posted by id).</summary>
            public uint eventId;
            public string eventName;
            public GameObject gameObject;
            public uint playingId;
            public float time;
            public bool stopped;
            /// <summary>Until StopPlayingID stops it or its game object is destroyed.</summary>
            public bool playing => !stopped && gameObject;
        }

        private static uint nextPlayingId = 1;
        /// <summary>Every post, in order.</summary>
        public static readonly List<Post> posted = new List<Post>();
        public static IEnumerable<Post> playing => posted.Where(p => p.playing);

        /// <summary>Nothing plays on a missing object: that post returns 0.</summary>
        internal static uint Record(uint eventId, string eventName, GameObject gameObject)
        {
            if (!gameObject) return 0;
            var p = new Post { eventId = eventId, eventName = eventName, gameObject = gameObject, playingId = nextPlayingId++, time = Engine.time };
            posted.Add(p);
            return p.playingId;
        }

        public static void Reset() => posted.Clear();
    }
}

namespace R2API
{
    public static class SoundAPI
    {
        public static class SoundBanks
        {
            /// <summary>Keeps the bank's bytes; the id is its place in the list, from 1.</summary>
            public static uint Add(byte[] bank)
            {
                Host.Catalogs.soundBanks.Add(bank);
                return (uint)Host.Catalogs.soundBanks.Count;
            }
        }
    }
}
