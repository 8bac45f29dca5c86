/*
 * Defines loading-screen tasks that a LoadingQueue runs one at a time. Each task holds display
 * parameters and tags, records its start time in StartTask, and finishes through SetDone. SetDone
 * acts at most once: it logs the elapsed time, invokes and drops the done callback, marks the task
 * done, then tells the owning queue so the queue frees its in-progress slot. The concrete tasks
 * wait a number of seconds, wait a number of frames, or run a caller-supplied coroutine, each
 * started on the global MonoBehaviour.
 */
using System;
using System.Collections;
using LansaLix.ReplaySystem;
using UnityEngine;

namespace LansaLix
{
	public abstract class LoadingTask : LoadingTask.IReadonly
	{
		public interface IReadonly
		{
			LoadingScreen.DisplayStyle GetScreenStyle();
			LoadingScreen.DisplayParams GetScreenDisplayParams();
			bool IsFullScreen();
			LoadingScreen.Tags GetTags();
			bool IsDone();
		}

		private LoadingScreen.DisplayParams _screenStyle;

		private LoadingScreen.Tags _tags;

		protected Action _doneCallback;

		private LoadingQueue _owningQueue;

		private bool _done;

		private float _timeStarted;

		public LoadingTask(LoadingScreen.DisplayParams screenStyle, LoadingScreen.Tags tags, Action doneCallback)
		{
			_screenStyle = screenStyle;
			_tags = tags;
			_doneCallback = doneCallback;
			_done = false;
		}

		public LoadingScreen.DisplayStyle GetScreenStyle()
		{
			return _screenStyle.style;
		}

		public LoadingScreen.DisplayParams GetScreenDisplayParams()
		{
			return _screenStyle;
		}

		public bool IsFullScreen()
		{
			return _screenStyle.style == LoadingScreen.DisplayStyle.FullScreen;
		}

		public LoadingScreen.Tags GetTags()
		{
			return _tags;
		}

		public bool IsDone()
		{
			return _done;
		}

		public void SetOwningQueue(LoadingQueue queue)
		{
			_owningQueue = queue;
		}

		/// <summary>
		/// The task must already belong to a queue, which is asserted; LoadingQueue.AddTask sets
		/// this. Overrides call base first so the start time used by SetDone's log is recorded.
		/// </summary>
		public virtual void StartTask()
		{
			Log.Assert(LogGroups.Engine, (_owningQueue != null));
			_timeStarted = UnityTime.Time.realtimeSinceStartup;
		}

		/// <summary>
		/// The guard makes repeat calls no-ops. The callback runs while IsDone is still false. The
		/// queue is notified last, after _done is set, which OnTaskDone asserts.
		/// </summary>
		protected void SetDone()
		{
			if (_done)
				return;

			Log.Info(LogGroups.Engine, $"Task done: {this} {(UnityTime.Time.realtimeSinceStartup - _timeStarted).ToString("f1")}s");
			_doneCallback?.Invoke();
			_doneCallback = null;
			_done = true;
			_owningQueue?.OnTaskDone(this);
		}

		public override string ToString()
		{
			return $"{GetType().Name} [{_screenStyle.style}]{(IsDone() ? " [done]" : "")}";
		}
	}

	public class LoadWaitSecs : LoadingTask
	{
		private float _duration;

		public LoadWaitSecs(float duration, LoadingScreen.DisplayParams screenStyle, Action doneCallback) : base(screenStyle, LoadingScreen.Tags.None, doneCallback)
		{
			_duration = duration;
		}

		public LoadWaitSecs(float duration, LoadingScreen.DisplayStyle screenStyle, Action doneCallback)
			: this(duration, LoadingScreen.DisplayParams.CreateDefault(screenStyle), doneCallback)
		{
		}

		public override void StartTask()
		{
			base.StartTask();
			GlobalMonoBehavior.Inst.StartCoroutine(RunCoroutine());
		}

		IEnumerator RunCoroutine()
		{
			yield return CoroutineHelper.WaitForSeconds(_duration, true);
			SetDone();
		}

		public override string ToString()
		{
			return $"{base.ToString()} [{_duration}]";
		}
	}

	public class LoadWaitFrames : LoadingTask
	{
		private int _numFrames;

		public LoadWaitFrames(int numFrames, LoadingScreen.DisplayParams screenStyle, Action doneCallback) : base(screenStyle, LoadingScreen.Tags.None, doneCallback)
		{
			// Counts below 1 are raised to 1, so 0 or -3 both wait one frame.
			_numFrames = Math.Max(1, numFrames);
		}

		public LoadWaitFrames(int numFrames, LoadingScreen.DisplayStyle screenStyle, Action doneCallback)
			: this(numFrames, LoadingScreen.DisplayParams.CreateDefault(screenStyle), doneCallback)
		{
		}

		public override void StartTask()
		{
			base.StartTask();
			GlobalMonoBehavior.Inst.StartCoroutine(DelayForFrames.Run(_numFrames, delegate
			{
				SetDone();
			}));
		}

		public override string ToString()
		{
			return $"{base.ToString()} [{_numFrames}]";
		}
	}

	public class RunCoroutineTask : LoadingTask
	{
		private Func<LoadingTask, IEnumerator> _coroutineFn;

		public RunCoroutineTask(Func<LoadingTask, IEnumerator> coroutineFn, LoadingScreen.DisplayParams screenStyle, Action doneCallback) : base(screenStyle, LoadingScreen.Tags.None, doneCallback)
		{
			_coroutineFn = coroutineFn;
		}

		public RunCoroutineTask(Func<LoadingTask, IEnumerator> coroutineFn, LoadingScreen.DisplayStyle screenStyle, Action doneCallback)
			: this(coroutineFn, LoadingScreen.DisplayParams.CreateDefault(screenStyle), doneCallback)
		{
		}

		public override void StartTask()
		{
			base.StartTask();
			GlobalMonoBehavior.Inst.StartCoroutine(RunCoroutine());
		}

		IEnumerator RunCoroutine()
		{
			// The coroutine function receives this task. The task completes only when the
			// controller reports the coroutine is no longer running.
			CoroutineController coroutine = GlobalMonoBehavior.Inst.StartCoroutineController(_coroutineFn(this));
			// The WaitUntil condition is re-checked each frame.
			yield return new WaitUntil(() => !coroutine.IsRunning());
			SetDone();
		}

		public override string ToString()
		{
			return $"{base.ToString()} [{_coroutineFn}]";
		}
	}
}
