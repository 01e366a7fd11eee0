// Stand-in for the Unity engine: the frame loop that host/ and tests/ drive.
//   Engine.Frame()            runs one frame: pending Start calls, FixedUpdate (fixed steps), Update, coroutines (yield null,
//                             WaitForSeconds, AsyncOperation), Invoke timers, LateUpdate, WaitForEndOfFrame coroutines,
//                             end-of-frame Destroy, scene loads; Time advances at the start of the frame.
//   Engine.Run(frames)        runs that many frames, or fewer when Application.Quit was called.
//   Engine.QuitRequested      set once Application.Quit has run its quit sequence.
//   Engine.FrameDelta         unscaled seconds per frame (default 1/60).
//   Engine.Exceptions         exceptions thrown by scripts during callbacks (also logged, as the engine does).
//   Engine.BuildScenes        scene names by build index (SceneManager's build settings).
//   Engine.Reset()            destroys every object and clears scene, time, timers, quit state (for tests).
//   Engine.RegisterResource   makes an object loadable by Resources.Load at a path (besides the shipped text files).
//   Engine.RunInitializeOnLoadMethods  calls the game's [RuntimeInitializeOnLoadMethod] methods, as entering play does.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
	public static class Engine
	{
		static bool s_InFrame;
		static bool s_QuitPending;
		// Starts one fixed step ahead so the first frame runs a FixedUpdate.
		static float s_FixedAccumulator = 0.02f;

		public static float FrameDelta { get; set; } = 1f / 60f;
		public static bool QuitRequested { get; private set; }
		public static bool InFrame => s_InFrame;
		public static readonly List<Exception> Exceptions = new List<Exception>();
		public static readonly List<string> BuildScenes = new List<string>();

		public static void Frame()
		{
			if (s_InFrame) throw new InvalidOperationException("Engine.Frame is already running.");
			s_InFrame = true;
			try
			{
				Time.BeginFrame(FrameDelta);
				// A Destroy called between frames (by the host or a test) completes before this frame's scripts, as the engine ends it with the frame it came in.
				World.ProcessDestroys();
				LifeCycle.RunStarts();

				s_FixedAccumulator += Time.deltaTime;
				int steps = 0;
				float fixedDelta = Time.fixedDeltaTime > 0f ? Time.fixedDeltaTime : 0.02f;
				while (s_FixedAccumulator >= fixedDelta - 1e-6f && steps < 10)
				{
					s_FixedAccumulator -= fixedDelta;
					steps++;
					Time.BeginFixedStep(fixedDelta);
					try
					{
						LifeCycle.Run(LifeCycle.Phase.FixedUpdate);
						Coroutines.Run(Coroutines.WaitKind.FixedUpdate);
					}
					finally
					{
						Time.EndFixedStep();
					}
				}
				if (steps == 10) s_FixedAccumulator = 0f;

				LifeCycle.RunStarts();
				LifeCycle.Run(LifeCycle.Phase.Update);
				Coroutines.Run(Coroutines.WaitKind.NextFrame);
				Invokes.Run();
				LifeCycle.Run(LifeCycle.Phase.LateUpdate);
				Coroutines.Run(Coroutines.WaitKind.EndOfFrame);
				Input.EndFrame();
				World.ProcessDestroys();
				SceneManager.ProcessPending();
				if (s_QuitPending) DoQuit();
			}
			finally
			{
				s_InFrame = false;
			}
		}

		public static void Run(int frames)
		{
			for (int i = 0; i < frames && !QuitRequested; i++) Frame();
		}

		public static void Reset()
		{
			// The last run ends as a program does: its scripts hear of the quit before the scene is torn down.
			if (!QuitRequested) LifeCycle.ApplicationQuit();
			World.DestroyAll();
			LifeCycle.Clear();
			Coroutines.Clear();
			Invokes.Clear();
			SceneManager.Reset();
			Time.Reset();
			Application.Reset();
			PlayerPrefs.Reset();
			s_FixedAccumulator = 0.02f;
			s_QuitPending = false;
			QuitRequested = false;
			FrameDelta = 1f / 60f;
			Exceptions.Clear();
		}

		public static void RegisterResource(string path, Object asset) => Resources.Register(path, asset);

		internal static void RequestQuit()
		{
			if (QuitRequested) return;
			s_QuitPending = true;
			if (!s_InFrame) DoQuit();
		}

		static void DoQuit()
		{
			s_QuitPending = false;
			if (!Application.RaiseWantsToQuit()) return;
			LifeCycle.ApplicationQuit();
			Application.RaiseQuitting();
			// Quitting tears the scene down: every object gets OnDisable and OnDestroy.
			World.DestroyAll();
			QuitRequested = true;
		}

		// Calls the static methods marked [RuntimeInitializeOnLoadMethod] in the game's assembly that run before
		// (afterSceneLoad false) or after the first scene loads, as the engine does on entering play.
		public static void RunInitializeOnLoadMethods(Assembly game, bool afterSceneLoad)
		{
			const BindingFlags statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			foreach (Type type in game.GetTypes())
				foreach (MethodInfo method in type.GetMethods(statics))
				{
					var attribute = method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
					if (attribute != null && (attribute.loadType == RuntimeInitializeLoadType.AfterSceneLoad) == afterSceneLoad)
						method.Invoke(null, null);
				}
		}

		internal static void ReportException(Exception e, Object context)
		{
			Exceptions.Add(e);
			Debug.LogException(e, context);
		}
	}
}
