using System;
using System.Collections.Generic;

namespace _Core
{
    /// <summary>
    /// Deferred calls in FIFO order; ExecuteAll also runs what its actions enqueue, and leaves the
    /// queue empty.
    /// </summary>
    public class MethodQueue
    {
        private readonly Queue<Action> actions = new Queue<Action>();

        public void Enqueue(Action action)
        {
            actions.Enqueue(action);
        }

        public void ExecuteAll()
        {
            while (actions.Count > 0)
            {
                actions.Dequeue()();
            }
        }

        public void RemoveAll()
        {
            actions.Clear();
        }
    }
}
