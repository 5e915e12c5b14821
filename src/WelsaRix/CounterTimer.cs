/*
 * Measures seconds since StartTimer or ResetTimer using Time.time, minus the total time spent
 * paused. PauseTimer(true) records when a pause begins, and PauseTimer(false) adds that pause's
 * length to the total, so the calls should alternate.
 */
using UnityEngine;
using System;

namespace WelsaRix
{
    public class CounterTimer
    {
        private float _timePaused;
        private float _finalTimePaused;
        public float _time;
        
        public void StartTimer()
        {
            _finalTimePaused = 0.0f;
            _time = Time.time;
        }
        
        public void ResetTimer()
        {
            _finalTimePaused = 0.0f;
            _time = Time.time;
         }
        
        public int GetTimer()
        {
            // Started at 10 with 3 s paused, at 20.4 this gives 7.4, which rounds to 7.
            float myResult = Time.time - (_time + _finalTimePaused);
            return (int) (Math.Round(myResult, MidpointRounding.AwayFromZero));
        }
        
        public float GetDecimalTimer()
        {
            return Time.time - (_time + _finalTimePaused);
        }
        
        public float GetInvertedTimer(float maxValue, bool roundValue)
        {
            // With maxValue 60 and 12.5 s elapsed this is 47.5, or 48 when rounded; once elapsed
            // passes maxValue the absolute value makes the result grow again.
            float result = Mathf.Abs(GetDecimalTimer() - maxValue);
            if (roundValue)
            {
                result = (int) (Math.Round(result, MidpointRounding.AwayFromZero));
            }
            return result;
        }
        
        public void PauseTimer(bool pause)
        {
            if(pause)
            {
                _timePaused = Time.time;
            }
            else
            {
                _finalTimePaused += Time.time - _timePaused;
            }
        }
    }
}
