/*
 * Holds one background count for display and rates it against the warning settings. Status changes
 * only through UpdateStatus and ClearStatus. Both raise PropertyChanged with a null name, which
 * tells WPF bindings that every property has changed.
 */
using System;
using CeilingMonitor.Model;

namespace CeilingMonitor.ViewModel
{
    /// <summary>
    /// Shows one background count and its status against the warnings set in the options.
    /// </summary>
    public class BackgroundStatusViewModel : NotifyPropertyChangedBase
    {
        BackgroundDetails details;
        /// <summary>
        /// Starts as Invalid, the same state ClearStatus restores, until UpdateStatus is first
        /// called.
        /// </summary>
        BackgroundCountStatus status = BackgroundCountStatus.Invalid;

        public BackgroundCountStatus Status
        {
            get { return status; }
        }

        public int Counts
        {
            get { return details.counts; }
        }

        /// <summary>
        /// Duration in seconds.
        /// </summary>
        public int Duration
        {
            get { return details.duration; }
        }

        /// <summary>
        /// Counts per second; 0 for a zero duration.
        /// </summary>
        public double Rate
        {
            // For example, 600 counts over 300 seconds gives 2.0 counts per second.
            get { return details.duration == 0 ? 0 : (double)details.counts / details.duration; }
        }

        public DateTime Time
        {
            get { return details.time; }
        }

        public void UpdateStatus(BackgroundDetails backgroundDetails)
        {
            details = backgroundDetails;
            CeilingMonitorSettings settings = ((App)App.Current).CMSettings;

            // The first matching check wins: zero duration, then high, then low, then age. A count
            // that is both above the limit and too old reports High.
            if (details.duration == 0)
                status = BackgroundCountStatus.Invalid;
            else if (settings.WarnIfBackgroundGreater && Rate > settings.BackgroundGreaterThanValue)
                status = BackgroundCountStatus.High;
            else if (settings.WarnIfBackgroundLess && Rate < settings.BackgroundLessThanValue)
                status = BackgroundCountStatus.Low;
            else if (settings.WarnIfBackgroundOlder && (DateTime.Now - details.time).TotalDays > settings.BackgroundOlderThanValue)
                status = BackgroundCountStatus.Old;
            else
                status = BackgroundCountStatus.OK;

            OnPropertyChanged(null);
        }

        public void ClearStatus()
        {
            details = new BackgroundDetails();
            status = BackgroundCountStatus.Invalid;
            // Resetting details to the default struct sets the duration to zero, so Rate reads 0.
            OnPropertyChanged(null);
        }
    }
}
