using System;

namespace UILessExporter
{
    /// <summary>
    /// Throttles progress updates: isIntervalReached is true once the given seconds have passed since
    /// the start, the last Reset or the last time it was true.
    /// </summary>
    public class TimeInterval
    {
        private readonly TimeSpan m_interval;
        private DateTime m_last = DateTime.Now;

        public TimeInterval(double seconds)
        {
            m_interval = TimeSpan.FromSeconds(seconds);
        }

        public void Reset()
        {
            m_last = DateTime.Now;
        }

        public bool isIntervalReached(DateTime now)
        {
            if (now - m_last < m_interval)
                return false;
            m_last = now;
            return true;
        }
    }
}
