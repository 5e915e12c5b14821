// Stand-in for the LeanTween tweening plug-in, written from the app's calls: value tweens between
// two numbers over the frames (eased), calling their update each frame and their completion once
// at the end; a tween whose object is destroyed, or that is cancelled, stops without completing,
// unless cancelled with callOnComplete.
// See the README.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType
{
    notUsed,
    linear,
    easeInQuad,
    easeOutQuad,
    easeInOutQuad
}

/// <summary>One running tween, configured by chaining its set* calls.</summary>
public class LTDescr
{
    internal GameObject target;
    internal Action<float> onUpdate;
    internal Action onComplete;
    internal float from;
    internal float to;
    internal float duration;
    internal float elapsed;
    internal LeanTweenType ease = LeanTweenType.linear;

    public int uniqueId { get; internal set; }

    public LTDescr setEase(LeanTweenType easeType)
    {
        ease = easeType;
        return this;
    }

    public LTDescr setOnComplete(Action onCompleteAction)
    {
        onComplete = onCompleteAction;
        return this;
    }

    internal float Value(float t)
    {
        switch (ease)
        {
            case LeanTweenType.easeInQuad: t = t * t; break;
            case LeanTweenType.easeOutQuad: t = t * (2f - t); break;
            case LeanTweenType.easeInOutQuad: t = t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t; break;
        }
        return from + (to - from) * t;
    }
}

public static class LeanTween
{
    /// <summary>Steps the tweens once a frame, as the plug-in's own object does.</summary>
    class Runner : MonoBehaviour
    {
        void Update()
        {
            Step(Time.deltaTime);
        }
    }

    static readonly List<LTDescr> tweens = new List<LTDescr>();
    static int nextId = 1;
    static Runner runner;

    public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
    {
        if (runner == null)
            runner = new GameObject("~LeanTween").AddComponent<Runner>();
        var tween = new LTDescr { target = gameObject, onUpdate = callOnUpdate, from = from, to = to, duration = time, uniqueId = nextId++ };
        tweens.Add(tween);
        return tween;
    }

    public static void cancel(int uniqueId)
    {
        tweens.RemoveAll(t => t.uniqueId == uniqueId);
    }

    /// <summary>Stops the tween; with callOnComplete, a tween still running calls its completion.</summary>
    public static void cancel(int uniqueId, bool callOnComplete)
    {
        LTDescr tween = tweens.Find(t => t.uniqueId == uniqueId);
        cancel(uniqueId);
        if (tween != null && callOnComplete && tween.onComplete != null)
            tween.onComplete();
    }

    static void Step(float deltaTime)
    {
        foreach (LTDescr tween in tweens.ToArray())
        {
            if (!tweens.Contains(tween))
                continue;
            if (tween.target == null)
            {
                tweens.Remove(tween);
                continue;
            }
            tween.elapsed += deltaTime;
            bool done = tween.elapsed >= tween.duration;
            float value = done ? tween.to : tween.Value(tween.elapsed / tween.duration);
            if (done)
                tweens.Remove(tween);
            try
            {
                if (tween.onUpdate != null)
                    tween.onUpdate(value);
                if (done && tween.onComplete != null)
                    tween.onComplete();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
