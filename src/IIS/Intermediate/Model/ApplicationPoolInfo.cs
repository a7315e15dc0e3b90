/*
 * Describes an application pool, and a factory supplies a default instance. ToString renders the
 * pool as indented JSON with enum values as names, which is the text the interpreter embeds in its
 * exception messages.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Diagnostics;

namespace deploylib.IIS.Intermediate.Model
{
    [DebuggerDisplay("{Name}")]
    public class ApplicationPoolInfo
    {
        public String               Name                  { get; set; }
        public ProcessIdentity      Identity              { get; set; }
        public PipelineMode         ManagedPipelineMode   { get; set; }
        public RuntimeVersion       ManagedRuntimeVersion { get; set; }
        public ProcessModel         Process               { get; set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented, new StringEnumConverter());
        }
    }

    public static class ApplicationPoolInfoFactory
    {
        public static ApplicationPoolInfo CreateEmpty()
        {
            // Defaults are NetworkService identity with empty credentials, Integrated pipeline and
            // runtime _40. Idle timeout and periodic restart are zero, with one worker process and
            // overlapping recycle disabled. The name is empty, for the caller to fill in.
            return new ApplicationPoolInfo
            {
                Identity = new ProcessIdentity
                {
                    Type     = IdentityType.NetworkService,
                    Username = String.Empty,
                    Password = String.Empty,
                },
                ManagedPipelineMode   = PipelineMode.Integrated,
                ManagedRuntimeVersion = RuntimeVersion._40,
                Name                  = String.Empty,
                Process               = new ProcessModel
                {
                    IdleTimeout            = new TimeSpan(),
                    PeriodicRestart        = new TimeSpan(),
                    MaxWorkerProcesses     = 1,
                    DisableOverlappingRecycle = true,
                }
            };
        }
    }
}
