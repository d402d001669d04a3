/*
 * A TaskScheduler that keeps queued tasks in a FIFO list and runs them on thread-pool work items,
 * at most m_maxDegreeOfParallelism at a time. QueueTask starts a new worker only while fewer than
 * that are running. Each worker drains the list and decrements the count when the list is empty.
 * The list doubles as the lock for the count.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace FENNOREX.Network
{
	/// <summary>
	/// 限制并发数的任务调度器: 同时最多执行maxDegreeOfParallelism个排队任务.
	/// </summary>
	public class LimitedConcurrencyTaskScheduler : TaskScheduler
	{
		private readonly LinkedList<Task> m_tasks = new LinkedList<Task>();
		private readonly int m_maxDegreeOfParallelism;
		private int m_runningCount = 0;

		/// <summary>
		/// With a value of 0 or less, no worker ever starts, so queued tasks never run.
		/// </summary>
		public LimitedConcurrencyTaskScheduler(int maxDegreeOfParallelism)
		{
			m_maxDegreeOfParallelism = maxDegreeOfParallelism;
		}

		public override int MaximumConcurrencyLevel => m_maxDegreeOfParallelism;

		protected override void QueueTask(Task task)
		{
			lock (m_tasks)
			{
				m_tasks.AddLast(task);
				// At the limit, a worker that is already running will pick this task up.
				if (m_runningCount >= m_maxDegreeOfParallelism)
				{
					return;
				}
				++m_runningCount;
			}
			ThreadPool.UnsafeQueueUserWorkItem(_ => RunQueuedTasks(), null);
		}

		private void RunQueuedTasks()
		{
			while (true)
			{
				Task task;
				lock (m_tasks)
				{
					if (m_tasks.Count == 0)
					{
						// The decrement happens under the same lock as the empty check, so a
						// concurrent QueueTask sees the correct count and starts a worker if
						// needed.
						--m_runningCount;
						return;
					}
					task = m_tasks.First.Value;
					m_tasks.RemoveFirst();
				}
				TryExecuteTask(task);
			}
		}

		protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
		{
			// Never runs tasks inline, so every task passes through the queue and the limit holds.
			return false;
		}

		protected override bool TryDequeue(Task task)
		{
			lock (m_tasks)
			{
				return m_tasks.Remove(task);
			}
		}

		protected override IEnumerable<Task> GetScheduledTasks()
		{
			lock (m_tasks)
			{
				return new List<Task>(m_tasks);
			}
		}
	}
}
