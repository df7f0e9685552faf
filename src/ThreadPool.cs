using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Clusters
{
    public delegate void ParamHandler(object param);
    /// <summary>
    /// Each handler runs on its own new thread, with at most count running at once; further
    /// handlers queue until a running one finishes.
    /// </summary>
    public class ThreadPool
    {
        private class Handler
        {
            public readonly ParamHandler handler;
            public readonly object param;
            public Handler(ParamHandler handler, object param)
            {
                this.handler = handler; this.param = param;
            }
        }
        private int count, runCount;
        private readonly object sync = new object();
        private List<Handler> handlers = new List<Handler>();
        public ThreadPool(int count)
        {
            this.count = count;
        }
        /// <summary>
        /// The slot is reserved under the lock before the thread starts, so concurrent callers
        /// cannot go past count.
        /// </summary>
        private bool RunHandler(Handler handler)
        {
            lock (sync)
            {
                if (runCount >= count) return false;
                runCount++;
            }
            Thread thread = new Thread(Run) { Priority = ThreadPriority.Highest };
            thread.Start(handler);
            return true;
        }
        /// <summary>
        /// Called by a finishing thread to start queued handlers in queue order while slots are
        /// free; each leaves the queue as it starts, under one lock, so no two threads start the
        /// same handler.
        /// </summary>
        private void RunHandlers()
        {
            lock (sync)
            {
                while (handlers.Count > 0 && RunHandler(handlers[0]))
                {
                    handlers.RemoveAt(0);
                }
            }
        }
        /// <summary>
        /// Handler exceptions are swallowed; the finally block still frees the slot and starts
        /// queued work, so one failing handler does not stall Wait.
        /// </summary>
        private void Run(object handler)
        {
            Handler h = handler as Handler;
            try
            {
                h.handler(h.param);
            }
            catch (Exception)
            {

            }
            finally
            {
                lock (sync)
                {
                    runCount--;
                }
                RunHandlers();
            }
        }
        /// <summary>
        /// Starts the handler if a slot is free, else queues it, under the lock that finishing
        /// threads take to start queued work, so a queued handler is always started.
        /// </summary>
        public void Add(object param, ParamHandler handler)
        {
            Handler h = new Handler(handler, param);
            lock (sync)
            {
                if (!RunHandler(h))
                {
                    handlers.Add(h);
                }
            }
        }
        /// <summary>
        /// Polls every millisecond until nothing is running or queued.
        /// </summary>
        public void Wait()
        {
            while(runCount > 0 || handlers.Count > 0)
            {
                Thread.Sleep(1);
            }
        }
    }

}
