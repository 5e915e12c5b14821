using UnityEngine;

namespace WelsaRix
{
    /// <summary>Times a span (a shop visit, a session) from StartTimer on.</summary>
    public class ScalableTimer
    {
        private float _startTime;

        public void StartTimer()
        {
            _startTime = Time.realtimeSinceStartup;
        }
    }
}
