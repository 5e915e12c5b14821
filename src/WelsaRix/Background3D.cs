/*
 * Sets the Animator's IsHome bool to true on the home enter event and false on the home leave
 * event, with both handlers registered with EventManager in Start.
 */
using UnityEngine;

namespace WelsaRix
{
    public class Background3D : MonoBehaviour
    {
        private Animator _animator;
        private void Start()
        {
            // Fetched before registering, because either handler uses it.
            _animator = GetComponent<Animator>();

            EventManager.Instance.RegisterEvent(this, EventSignal.HomeEnter, _OnHomeVisible);
            EventManager.Instance.RegisterEvent(this, EventSignal.HomeLeave, _OnHomeInvisible);
        }

        private void _OnHomeVisible(object arg)
        {
            _OnHomeSignal(true);
        }

        private void _OnHomeInvisible(object arg)
        {
            _OnHomeSignal(false);
        }

        void _OnHomeSignal(bool entering)
        {
            _animator.SetBool("IsHome", entering);
        }
    }

}
