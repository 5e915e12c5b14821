// Stand-in for the Unity engine (not the engine itself): the Animator keeps its parameters but plays nothing; with no animation art, its controller has no clips.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationEvent
    {
        public string functionName = string.Empty;
        public float time;
    }

    public sealed class AnimationClip : Object
    {
        readonly List<AnimationEvent> _events = new List<AnimationEvent>();

        public float length;

        public AnimationClip()
        {
            name = string.Empty;
        }

        public AnimationEvent[] events
        {
            get { return _events.ToArray(); }
        }

        public void AddEvent(AnimationEvent evt)
        {
            _events.Add(evt);
        }
    }

    public class RuntimeAnimatorController : Object
    {
        public RuntimeAnimatorController()
        {
            name = string.Empty;
        }

        public AnimationClip[] animationClips
        {
            get { return new AnimationClip[0]; }
        }
    }

    /// <summary>Keeps its parameters; plays nothing.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();

        public float speed = 1f;
        /// <summary>
        /// Not null until assigned as it is in Unity, so isInitialized turns only on
        /// isActiveAndEnabled unless code clears this field.
        /// </summary>
        public RuntimeAnimatorController runtimeAnimatorController = new RuntimeAnimatorController();

        public bool isInitialized
        {
            get { return isActiveAndEnabled && runtimeAnimatorController != null; }
        }

        /// <summary>
        /// Stays set until ResetTrigger, as no transition consumes it as in Unity; any name is
        /// stored, where Unity warns of a missing parameter.
        /// </summary>
        public void SetTrigger(string name)
        {
            _parameters[name] = true;
        }

        public void ResetTrigger(string name)
        {
            _parameters.Remove(name);
        }

        public void SetBool(string name, bool value)
        {
            _parameters[name] = value;
        }

        public bool GetBool(string name)
        {
            object v;
            return _parameters.TryGetValue(name, out v) && v is bool b && b;
        }

        public void SetInteger(string name, int value)
        {
            _parameters[name] = value;
        }

        public int GetInteger(string name)
        {
            object v;
            return _parameters.TryGetValue(name, out v) && v is int i ? i : 0;
        }

        public void SetFloat(string name, float value)
        {
            _parameters[name] = value;
        }

        public float GetFloat(string name)
        {
            object v;
            return _parameters.TryGetValue(name, out v) && v is float f ? f : 0f;
        }

        /// <summary>Nothing to play: the state is over at once.</summary>
        public void Play(string stateName)
        {
        }
    }
}
