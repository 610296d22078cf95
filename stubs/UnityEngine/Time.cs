// Part of the Unity engine stand-in: replaces UnityEngine.Time and Unity's player loop (one call of Frame.Run is one frame).
using System;

namespace UnityEngine
{
    public static class Time
    {
        internal static float m_Time;
        internal static float m_DeltaTime;
        internal static float m_UnscaledTime;
        internal static float m_UnscaledDeltaTime;
        internal static float m_RealTime;
        internal static float m_FixedTime;
        internal static float m_SmoothDeltaTime;
        internal static int m_FrameCount;
        internal static bool inFixedStep;
        static float m_TimeScale = 1f;

        public static float time
        {
            get { return inFixedStep ? m_FixedTime : m_Time; }
        }

        public static float deltaTime
        {
            get { return inFixedStep ? fixedDeltaTime : m_DeltaTime; }
        }

        public static float unscaledTime
        {
            get { return m_UnscaledTime; }
        }

        public static float unscaledDeltaTime
        {
            get { return m_UnscaledDeltaTime; }
        }

        public static float smoothDeltaTime
        {
            get { return m_SmoothDeltaTime; }
        }

        // Simulated: the sum of the host's frame times, so runs are repeatable.
        public static float realtimeSinceStartup
        {
            get { return m_RealTime; }
        }

        public static int frameCount
        {
            get { return m_FrameCount; }
        }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float timeScale
        {
            get { return m_TimeScale; }
            set { m_TimeScale = Math.Max(0f, value); }
        }

        internal static void Reset()
        {
            m_Time = m_DeltaTime = m_UnscaledTime = m_UnscaledDeltaTime = m_RealTime = m_FixedTime = m_SmoothDeltaTime = 0f;
            m_FrameCount = 0;
            inFixedStep = false;
            m_TimeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }

    // The frame loop. Other parts of the stand-in plug into it through these events (subscribe from a
    // [ModuleInitializer] or a static constructor); each handler runs on the main thread, exceptions are logged.
    // Order of one frame:
    //   time advances; Input takes the host's events; a pending scene load is done
    //   EarlyUpdate          hook
    //   Start                for behaviours that have not started
    //   per fixed step:      FixedUpdate, FixedStep hook (physics), WaitForFixedUpdate coroutines
    //   BeforeUpdate         hook: input events (OnMouseDown/Drag/Up...), finished web requests
    //   Update
    //   Invoke/InvokeRepeating, coroutines (null, WaitForSeconds, CustomYieldInstruction, AsyncOperation)
    //   AfterUpdate          hook: animation advancing (Unity's internal animation update)
    //   LateUpdate
    //   AfterLateUpdate      hook: audio time, rendering
    //   WaitForEndOfFrame coroutines
    //   EndOfFrame           hook
    //   Destroy of what was queued; Input ages one-frame states
    // ResetState is raised by Host.Reset so parts clear their static state.
    internal static class Frame
    {
        internal static event Action EarlyUpdate;
        internal static event Action FixedStep;
        internal static event Action BeforeUpdate;
        internal static event Action AfterUpdate;
        internal static event Action AfterLateUpdate;
        internal static event Action EndOfFrame;
        internal static event Action ResetState;

        const float MaximumDeltaTime = 1f / 3f;

        internal static void Run(float dt)
        {
            if (dt < 0f || float.IsNaN(dt))
            {
                dt = 0f;
            }
            Time.m_FrameCount++;
            Time.m_UnscaledDeltaTime = dt;
            Time.m_UnscaledTime += dt;
            Time.m_RealTime += dt;
            Time.m_DeltaTime = dt * Time.timeScale;
            Time.m_Time += Time.m_DeltaTime;
            Time.m_SmoothDeltaTime = Time.m_FrameCount == 1 ? Time.m_DeltaTime : Time.m_SmoothDeltaTime + (Time.m_DeltaTime - Time.m_SmoothDeltaTime) * 0.2f;

            Input.BeginFrame();
            SceneManagement.SceneManager.ProcessPending();
            Raise(EarlyUpdate);
            Lifecycle.CallStarts();
            RunFixedSteps();
            Raise(BeforeUpdate);
            Lifecycle.Broadcast("Update");
            Coroutines.ProcessInvokes();
            Coroutines.ResumeAfterUpdate();
            Raise(AfterUpdate);
            Lifecycle.Broadcast("LateUpdate");
            Raise(AfterLateUpdate);
            Coroutines.ResumeEndOfFrame();
            Raise(EndOfFrame);
            Object.ProcessPendingDestroys();
            Lifecycle.Compact();
            Input.EndFrame();
        }

        static void RunFixedSteps()
        {
            float step = Time.fixedDeltaTime;
            if (step <= 0f)
            {
                return;
            }
            if (Time.m_Time - Time.m_FixedTime > MaximumDeltaTime + step)
            {
                Time.m_FixedTime = Time.m_Time - MaximumDeltaTime;
            }
            while (Time.m_FixedTime + step <= Time.m_Time)
            {
                Time.m_FixedTime += step;
                Time.inFixedStep = true;
                try
                {
                    Lifecycle.Broadcast("FixedUpdate");
                    Raise(FixedStep);
                    Coroutines.ResumeFixedUpdate();
                }
                finally
                {
                    Time.inFixedStep = false;
                }
            }
        }

        static void Raise(Action hook)
        {
            if (hook == null)
            {
                return;
            }
            foreach (Action h in hook.GetInvocationList())
            {
                try
                {
                    h();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal static void RaiseReset()
        {
            Raise(ResetState);
        }
    }
}
