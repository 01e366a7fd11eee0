// Stand-in for the Unity engine: Time, advanced by Engine.Frame (simulated clock: every time here is frame time).
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class Time
	{
		static float s_TimeScale = 1f;

		public static float time { get; private set; }
		public static float deltaTime => inFixedTimeStep ? fixedDeltaTime : s_DeltaTime;
		static float s_DeltaTime;
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float smoothDeltaTime => s_DeltaTime;
		public static float fixedTime { get; private set; }
		public static float fixedUnscaledTime { get; private set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		/// <summary>
		/// Unity smooths this value over recent frames; this stub returns the last scaled frame
		/// delta unchanged.
		/// </summary>
		public static float maximumDeltaTime { get; set; } = 0.3333333f;
		public static int frameCount { get; private set; }
		public static float realtimeSinceStartup => unscaledTime;
		public static bool inFixedTimeStep { get; private set; }
		/// <summary>
		/// Stored only: BeginFrame ignores it, whereas Unity then advances time by a fixed step per
		/// frame.
		/// </summary>
		public static int captureFramerate { get; set; }

		public static float timeScale
		{
			get => s_TimeScale;
			set => s_TimeScale = value < 0f ? 0f : value;
		}

		internal static void BeginFrame(float delta)
		{
			frameCount++;
			unscaledDeltaTime = delta;
			unscaledTime += delta;
			float d = delta;
			if (d > maximumDeltaTime) d = maximumDeltaTime;
			s_DeltaTime = d * s_TimeScale;
			time += s_DeltaTime;
		}

		internal static void BeginFixedStep(float fixedDelta)
		{
			inFixedTimeStep = true;
			fixedTime += fixedDelta;
			fixedUnscaledTime += s_TimeScale > 0f ? fixedDelta / s_TimeScale : fixedDelta;
		}

		internal static void EndFixedStep() => inFixedTimeStep = false;

		internal static void Reset()
		{
			time = 0f;
			s_DeltaTime = 0f;
			unscaledTime = 0f;
			unscaledDeltaTime = 0f;
			fixedTime = 0f;
			fixedUnscaledTime = 0f;
			fixedDeltaTime = 0.02f;
			maximumDeltaTime = 0.3333333f;
			frameCount = 0;
			s_TimeScale = 1f;
			inFixedTimeStep = false;
			captureFramerate = 0;
		}
	}
}
