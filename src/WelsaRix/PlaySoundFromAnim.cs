/*
 * Forwards a sound ID to the shared audio manager, always passing 1 as the second argument.
 */
using UnityEngine;

namespace WelsaRix
{
    public class PlaySoundFromAnim : MonoBehaviour
    {

        public void PlaySound(SoundIDEnum soundID)
        {
            AudioManagerScript.Instance.Play(soundID, 1);
        }
    }
}
