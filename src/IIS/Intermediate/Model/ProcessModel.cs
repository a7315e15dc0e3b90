/*
 * Worker-process settings of a pool: idle timeout, periodic restart interval, worker process limit
 * and whether overlapping recycle is disabled.
 */
using System;

namespace deploylib.IIS.Intermediate.Model
{
    public class ProcessModel
    {
        public TimeSpan IdleTimeout               { get; set; }
        public TimeSpan PeriodicRestart           { get; set; }
        public Int32    MaxWorkerProcesses        { get; set; }
        public Boolean  DisableOverlappingRecycle { get; set; }
    }
}
