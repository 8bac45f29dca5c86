/*
 * Runs loading tasks one at a time in FIFO order. AddTask enqueues a task and binds it to this
 * queue, StartNextTask moves the head into the in-progress slot and starts it, and the task's
 * SetDone calls OnTaskDone to empty the slot. The next task does not start by itself;
 * StartNextTask must be called again. Every add, start and finish bumps a modification id that
 * observers can compare to notice changes.
 */
using System.Collections.Generic;

namespace LansaLix
{
	public sealed class LoadingQueue : LoadingQueue.IReadonly
	{
		public interface IReadonly
		{
			int GetModId();

			bool HasAnyTask();

			bool HasTaskInProgress();

			bool HasNextTask();

			IEnumerable<LoadingTask.IReadonly> EnumerateTasks(bool includeActive = true);
		}

		private LoadingTask _taskInProgress;

		private Queue<LoadingTask> _tasks = new Queue<LoadingTask>();

		/// <summary>
		/// Starts at 1. Adding, starting and finishing one task takes it to 4.
		/// </summary>
		private int _modifiedId = 1;

		private string _debugDesc;

		public LoadingQueue(string debugDesc)
		{
			_debugDesc = debugDesc;
		}

		public int GetModId()
		{
			return _modifiedId;
		}

		public bool HasAnyTask()
		{
			return HasTaskInProgress() || HasNextTask();
		}

		public bool HasTaskInProgress()
		{
			return _taskInProgress != null;
		}

		public bool HasNextTask()
		{
			return _tasks.Count > 0;
		}

		public IEnumerable<LoadingTask.IReadonly> EnumerateTasks(bool includeActive = true)
		{
			if (includeActive && _taskInProgress != null)
				yield return _taskInProgress;
			foreach (LoadingTask t in _tasks)
				yield return t;
		}

		public void AddTask(LoadingTask task)
		{
			Log.Assert(LogGroups.Engine, task != null);
			if (task == null)
				return;

			task.SetOwningQueue(this);
			_tasks.Enqueue(task);
			_modifiedId++;
			Log.Info(LogGroups.Engine, $"{_debugDesc} Task added: {task}");
		}

		// Continue moving tasks into 'in-progress' if available.
		public void StartNextTask()
		{
			// No-op while a task is running or the queue is empty.
			if (HasTaskInProgress() || !HasNextTask())
				return;

			// The slot is filled before StartTask, so a task that completes inside StartTask still
			// matches _taskInProgress in OnTaskDone.
			_taskInProgress = _tasks.Dequeue();
			Log.Assert(LogGroups.Engine, !_taskInProgress.IsDone());
			_modifiedId++;
			Log.Info(LogGroups.Engine, $"{_debugDesc} Task starting: {_taskInProgress}");
			_taskInProgress.StartTask();
		}

		public void OnTaskDone(LoadingTask taskDone)
		{
			Log.Assert(LogGroups.Engine, taskDone != null && taskDone.IsDone());
			Log.Assert(LogGroups.Engine, taskDone == _taskInProgress);
			// A mismatched task only trips the assert; the in-progress slot and id stay unchanged.
			if (taskDone == _taskInProgress)
			{
				_taskInProgress = null;
				_modifiedId++;
			}
		}
	}
}
