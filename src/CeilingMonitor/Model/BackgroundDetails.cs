using System;

namespace CeilingMonitor.Model
{
    /// <summary>
    /// One background count: the counts, its duration in seconds and when it ended.
    /// </summary>
    public struct BackgroundDetails
    {
        public int counts;
        public int duration;
        public DateTime time;
    }
}
