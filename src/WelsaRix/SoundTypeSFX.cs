/*
 * Component whose SoundToPlay method plays the MechaKeyboardPairing sound with a parameter of 1.
 */
using UnityEngine;

namespace WelsaRix
{
    public class SoundTypeSFX : MonoBehaviour
    {
        //--
        // SOUND TYPE METHODS
        //--
        #region SoundTypeSFX
        public void SoundToPlay()
        {
            AudioManagerScript.Instance.Play(SoundIDEnum.MechaKeyboardPairing, 1f);
        }
        #endregion
    }
}
