/*
 * Carries the progress of an update run to event handlers: the update now executing, a progress
 * value, and where the current update stands within the total count.
 */
using System;
using MySql.Data.MySqlClient;

namespace Flow.Common.Installer
{
    public class UpdateProgressEventArgs : EventArgs
    {
        public UpdateProgressEventArgs(string ceu, double cp, int cuc, int tuc)
        {
            CurrentlyExecutingUpdate = ceu;
            CurrentProgress = cp;
            CurrentUpdateCount = cuc;
            TotalUpdateCount = tuc;
        }

        public string CurrentlyExecutingUpdate { get; set; }
        public double CurrentProgress { get; set; }
        public int CurrentUpdateCount { get; set; }
        public int TotalUpdateCount { get; set; }
    }
}
