/*
 * Posts a start event and a looping event when the object starts, keeps the loop's playing id, and
 * on disable stops that loop and posts the end event.
 */
using UnityEngine;

namespace Sora
{
    internal class ProjectileLoopSound : MonoBehaviour
    {
        public string startSound;
        public string loopSound;
        public string endSound;
        private uint ID;

        private void Start()
        {
            AkSoundEngine.PostEvent(startSound, this.gameObject);
            ID = AkSoundEngine.PostEvent(loopSound, this.gameObject);
        }

        private void OnDisable()
        {
            AkSoundEngine.StopPlayingID(ID);
            AkSoundEngine.PostEvent(endSound, this.gameObject);
        }
    }
}
