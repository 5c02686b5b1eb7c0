// Stand-in for Silverlight's System.Windows.Threading.Dispatcher: work queued from any thread runs
// on the UI thread at the start of the next frame.
using System;
using System.Collections.Generic;

namespace System.Windows.Threading
{
    public class DispatcherOperation { }

    public class Dispatcher
    {
        private readonly Queue<Action> _queue = new Queue<Action>();

        public DispatcherOperation BeginInvoke(Action a)
        {
            lock (_queue)
            {
                _queue.Enqueue(a);
            }
            return new DispatcherOperation();
        }

        public DispatcherOperation BeginInvoke(Delegate d, params object[] args)
        {
            return BeginInvoke(() => d.DynamicInvoke(args));
        }

        /// <summary>
        /// Takes the work queued so far; work that it queues waits for the next frame.
        /// </summary>
        internal List<Action> TakeQueued()
        {
            lock (_queue)
            {
                List<Action> work = new List<Action>(_queue);
                _queue.Clear();
                return work;
            }
        }
    }
}
