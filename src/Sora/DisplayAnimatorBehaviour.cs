/*
 * Plays a music event while the display model is enabled and picks one of two display animations
 * at random. It also hooks MusicController.LateUpdate through an IL patch, and on disable it
 * removes the hook and stops the music by its playing id.
 */
using MonoMod.Cil;
using Mono.Cecil.Cil;
using RoR2;
using UnityEngine;

namespace Sora
{
    internal class DisplayAnimatorBehaviour : MonoBehaviour
    {
        private uint ID;

        private void OnEnable()
        {
            ID = AkSoundEngine.PostEvent(Sounds.Play_Sora_DearlyBeloved, this.gameObject);
            // RangeInt with these bounds yields 0 or 1, which selects the "Display0" or "Display1"
            // state.
            int random = RoR2Application.rng.RangeInt(0, 2);
            GetComponent<Animator>().Play("Display" + random.ToString(), 0);
            GameObject light = GetComponentInChildren<Light>(true).gameObject;
            light.SetActive(true);
            // Only variant 0 moves the model, turns it and raises the light; variant 1 keeps the
            // prefab's placement.
            switch (random)
            {
                case 0:
                    this.transform.localPosition = new Vector3(0, 0.7f, 0);
                    this.transform.localRotation = Quaternion.Euler(0, -45, 0);
                    light.transform.localPosition = new Vector3(0, 5.9f, 0);
                    break;
            }

            IL.RoR2.MusicController.LateUpdate += MusicController_LateUpdate;
        }

        private void MusicController_LateUpdate(ILContext il)
        {
            ILCursor c = new ILCursor(il);

            c.GotoNext(
                i => i.MatchStloc(out int x)
            );
            // Placed before the first stloc, the delegate takes the bool on the stack and returns
            // true, so that local is always stored as true.
            c.EmitDelegate<System.Func<bool, bool>>(b =>
            {
                return true;
            });
        }

        private void OnDisable()
        {
            IL.RoR2.MusicController.LateUpdate -= MusicController_LateUpdate;
            AkSoundEngine.StopPlayingID(ID);
        }
    }
}
