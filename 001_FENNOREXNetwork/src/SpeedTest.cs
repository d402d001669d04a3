/*
 * Estimates transfer speed over a sliding window: each recorded byte count expires after the
 * window length, and the speed is the sum of unexpired bytes divided by that length.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENNOREX.Network
{
    public class SpeedTest
    {
        private readonly float m_durationSeconds;
        private readonly Queue<KeyValuePair<DateTime, long>> m_flowQueue = new Queue<KeyValuePair<DateTime, long>>();

        public SpeedTest(float durationSeconds)
        {
            m_durationSeconds = durationSeconds;
        }

        public void AddFlow(long bytes)
        {
            // Each entry stores its expiry time instead of its arrival time, so GetSpeed only
            // compares entries with now and drops them from the front.
            var future = DateTime.Now.AddSeconds(m_durationSeconds);
            lock (m_flowQueue)
            {
                m_flowQueue.Enqueue(new KeyValuePair<DateTime, long>(future, bytes));
            }
        }

        public float GetSpeed()
        {
            var now = DateTime.Now;
            lock (m_flowQueue)
            {
                while (m_flowQueue.Count > 0)
                {
                    if (m_flowQueue.Peek().Key >= now)
                    {
                        break;
                    }

                    m_flowQueue.Dequeue();
                }

                // For example, a 2-second window holding 4000 unexpired bytes gives 2000 bytes per
                // second; an empty queue gives 0.
                return (float)m_flowQueue.Sum(x => x.Value) / m_durationSeconds;
            }
        }
    }
}
