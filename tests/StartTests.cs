/*
 * Drives AppCoreManager, EventManager and CounterTimer through frames advanced by hand with
 * EngineLoop, and checks four things: promise time-outs, event dispatch and unregistering, timing
 * that leaves out pauses, and managers running once per frame. xUnit builds a new instance for
 * each fact, so each test starts from a scene built by the constructor and ends with Dispose
 * resetting EngineLoop.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using WelsaRix;
using Xunit;

namespace Tests
{
    /// <summary>The start: AppCoreManager as the host's scene wakes it.</summary>
    public class StartTests : IDisposable
    {
        /// <summary>
        /// Counts its Run calls so the frame test can compare them with the number of frames it
        /// ran.
        /// </summary>
        class CountingManager : Manager
        {
            public int runs;

            public override void Run()
            {
                runs++;
            }
        }

        public StartTests()
        {
            Player.BuildScene();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
        }

        [Fact]
        public void UnsettledPromiseIsRejectedAfterItsTimeOut()
        {
            // Both promises get the same 2-second time-out, so the only thing that separates their
            // outcomes is whether they are resolved in time.
            var waiting = AppCoreManager.Instance.CreatePromise<int>(2f, "waiting");
            var answered = AppCoreManager.Instance.CreatePromise<int>(2f, "answered");
            var outcome = new List<string>();
            waiting.Promise.Then(v => outcome.Add("waiting resolved")).Fail(() => outcome.Add("waiting rejected"));
            answered.Promise.Then(v => outcome.Add("answered " + v)).Fail(() => outcome.Add("answered rejected"));

            // After 1 s of the 2 s, resolving answered must run the callback passed to
            // ResolvePromise before the Then handler, since the expected order puts "before" ahead
            // of "answered 5".
            EngineLoop.RunFrame(1f);
            AppCoreManager.Instance.ResolvePromise(answered, 5, "answered", () => outcome.Add("before"));
            Assert.Equal(new[] { "before", "answered 5" }, outcome);

            // 1 s plus 1.5 s makes 2.5 s, which passes the 2 s time-out, so the unsettled waiting
            // promise fails; the later resolve adds nothing, not even its "late" callback, and the
            // count stays at three.
            EngineLoop.RunFrame(1.5f);
            Assert.Equal(new[] { "before", "answered 5", "waiting rejected" }, outcome);
            AppCoreManager.Instance.ResolvePromise(waiting, 1, "waiting", () => outcome.Add("late"));
            Assert.Equal(3, outcome.Count);
        }

        [Fact]
        public void EventReachesItsHandlersUntilUnregistered()
        {
            var got = new List<object>();
            object owner = new object();
            // Both handlers share one owner. Unregistering by owner and signal drops only
            // RoomJoined, so 8 never arrives while RoomWrong still delivers. Unregistering by
            // owner alone then removes the rest, leaving just 7 and one "wrong".
            EventManager.Instance.RegisterEvent(owner, EventSignal.RoomJoined, data => got.Add(data));
            EventManager.Instance.RegisterEvent(owner, EventSignal.RoomWrong, data => got.Add("wrong"));

            EventManager.Instance.SendEvent(EventSignal.RoomJoined, 7);
            EventManager.Instance.UnregisterEvent(owner, EventSignal.RoomJoined);
            EventManager.Instance.SendEvent(EventSignal.RoomJoined, 8);
            EventManager.Instance.SendEvent(EventSignal.RoomWrong);
            EventManager.Instance.UnregisterEvent(owner);
            EventManager.Instance.SendEvent(EventSignal.RoomWrong);

            Assert.Equal(new object[] { 7, "wrong" }, got);
        }

        [Fact]
        public void TimerLeavesOutItsPausesAndStartsAgainFromZeroOnReset()
        {
            // 2 s running, 3 s paused and 1 s running gives 3. After the reset, one more 1 s frame
            // reads 1, so the timer restarts from zero and keeps counting.
            var timer = new CounterTimer();
            timer.StartTimer();
            EngineLoop.RunFrame(2f);
            timer.PauseTimer(true);
            EngineLoop.RunFrame(3f);
            timer.PauseTimer(false);
            EngineLoop.RunFrame(1f);

            Assert.Equal(3, timer.GetTimer());
            Assert.Equal(3f, timer.GetDecimalTimer(), 3);
            timer.ResetTimer();
            EngineLoop.RunFrame(1f);
            Assert.Equal(1, timer.GetTimer());
        }

        [Fact]
        public void ManagersRunOnceAFrame()
        {
            var counting = new CountingManager();
            // The manager list is private, so reflection reads it and the counting manager is
            // added straight into it; three frames at the default step should then give three
            // runs.
            var managers = (List<Manager>)typeof(AppCoreManager).GetField("_managers", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(AppCoreManager.Instance);
            managers.Add(counting);

            for (int i = 0; i < 3; i++)
                EngineLoop.RunFrame();

            Assert.Equal(3, counting.runs);
        }
    }
}
