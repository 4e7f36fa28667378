/*
 * Spaces out events: each queued (sender, args) pair reaches the handler one at a time, driven by
 * a one-shot timer that is re-armed after each dequeue. m_scheduled records whether a firing is
 * pending, so new events arriving while the timer is armed do not push the next delivery back. All
 * queue and flag changes happen under the queue's lock. The handler runs outside the lock, so it
 * may queue further events.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace SelneTro.Common.Base
{
    /// <summary>
    /// Queued events reach the handler one by one, each delayMs after the previous one (the
    /// first delayMs after it was queued), on a pool thread; Clear drops the ones still waiting.
    /// </summary>
    public class EventQueue
    {
        private readonly Action<object, object> m_handler;
        private readonly int m_delay;
        private readonly Queue<Tuple<object, object>> m_queue = new Queue<Tuple<object, object>>();
        private readonly Timer m_timer;
        /// <summary>
        /// True while a timer firing is pending. It is read and written only under the lock on
        /// m_queue.
        /// </summary>
        private bool m_scheduled;

        public EventQueue(Action<object, object> handler, int delayMs)
        {
            m_handler = handler;
            m_delay = delayMs;
            m_timer = new Timer(OnTimer);
        }

        public void OnHandler(object sender, object args)
        {
            lock (m_queue)
            {
                m_queue.Enqueue(Tuple.Create(sender, args));
                if (!m_scheduled)
                {
                    m_scheduled = true;
                    // Arms a single firing (period Infinite). For example, with a delay of 200 and
                    // three events queued together, deliveries come at about 200, 400 and 600.
                    m_timer.Change(m_delay, Timeout.Infinite);
                }
            }
        }

        public void Clear()
        {
            lock (m_queue)
            {
                m_queue.Clear();
                m_scheduled = false;
                // Disarms the timer. A callback that has already dequeued an item still delivers
                // it.
                m_timer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        private void OnTimer(object state)
        {
            Tuple<object, object> item;
            lock (m_queue)
            {
                // Reached when a firing comes after Clear or after the last item was taken.
                // Resetting the flag lets the next enqueue arm the timer again.
                if (m_queue.Count == 0)
                {
                    m_scheduled = false;
                    return;
                }
                item = m_queue.Dequeue();
                // Re-arms before the handler runs, so the next delay counts from the dequeue. A
                // handler slower than the delay can overlap the next call on another pool thread.
                m_scheduled = m_queue.Count > 0;
                if (m_scheduled)
                    m_timer.Change(m_delay, Timeout.Infinite);
            }
            // Called outside the lock, so a handler that enqueues does not deadlock.
            m_handler(item.Item1, item.Item2);
        }
    }
}
