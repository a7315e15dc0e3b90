/*
 * Turns deployment steps into commands and runs them. Each step's embedded Mustache template is
 * compiled and rendered with the DeploymentModel as context, and blank lines are dropped. Each
 * remaining line is split into a program and arguments and run as a hidden process with a
 * five-minute limit. The listener receives step changes, raw commands, progress, output and
 * errors, and the first failing command ends the run with a failure result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using deploylib.CommandLine;
using deploylib.Common;
using deploylib.InstallSequence.Models;
using deploylib.Mustache;
using Mustache;

namespace deploylib.InstallSequence
{
    public class DeploymentSequence: IDeploymentSequence
    {
        readonly IDeploymentListener _listener;
        /// <summary>
        /// Keeping new lines lets each rendered template line become a separate command.
        /// </summary>
        readonly FormatCompiler _compiler;

        public List<DeploymentStep> Steps { get; }

        public DeploymentSequence(IDeploymentListener listener)
        {
            if (listener == null) throw new ArgumentNullException("listener");

            _listener = listener;
            Steps = new List<DeploymentStep>();
            _compiler = new FormatCompiler { RemoveNewLines = false };
        }

        /// <summary>
        /// Any failure, including a resource name with no stream (GetManifestResourceStream returns
        /// null, which StreamReader rejects), is rethrown as InvalidOperationException with the
        /// cause inside.
        /// </summary>
        public IEnumerable<string> Build(DeploymentModel settings, IEnumerable<DeploymentStep> overrideSteps = null)
        {
            if (settings == null) throw new ArgumentNullException("settings");

            var steps = overrideSteps ?? Steps;
            try
            {
                var statements = new List<string>();
                foreach (var step in steps)
                {
                    using (var reader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(step.ScriptResource)))
                    {
                        var template = _compiler.Compile(reader.ReadToEnd());
                        // Lines that are empty or only whitespace are discarded, so blank lines
                        // and indentation in templates produce no commands.
                        statements = statements.Concat(template.Render(settings, true).Where(s =>
                        {
                            return !s.Trim().IsNullOrEmpty();
                        })).ToList();
                    }
                }
                return statements;
            }
            catch (Exception exception)
            {
                throw new InvalidOperationException("Failed to build deployment sequence from settings and/or override steps", exception);
            }
        }

        public DeploymentResult Run(DeploymentModel settings)
        {
            if (settings == null) throw new ArgumentNullException("settings");

            try
            {
                
                var performed = new List<string>();

                // Renders every step once just to count commands for progress; e.g. 40 commands
                // advance the percentage by 2.5 each, and a template error here aborts before
                // anything runs.
                var commandLines = Build(settings, Steps);
                var bulkCount = commandLines.Count();
                var bulkProgress = 0;

                foreach(var step in Steps)
                {
                    _listener.StepChange(step);

                    // Renders only the current step so its commands run under that step's name.
                    foreach (var statement in Build(settings, new List<DeploymentStep>(Enumerable.Repeat(step, 1))))
                    {
                        // Recorded before running, so a failing command is the last entry in
                        // Performed.
                        performed.Add(statement);
                        try
                        {
                            var arguments = statement.SplitCommandLine();

                            // The first token is the program and the rest are joined with single
                            // spaces as its argument string.
                            var process = new HiddenProcess
                            {
                                Command = arguments.FirstOrDefault(),
                                Arguments = String.Join(" ", arguments.Skip(1)),
                                MaxExecutionTimeMinutes = 5
                            };
                            _listener.RawCommand("\""+ process.Command + "\" " + process.Arguments);

                            // Progress is reported before incrementing, so the first command
                            // reports 0 and the last (n-1)/n·100; this loop never reports 100.
                            _listener.Command((((double) bulkProgress) / bulkCount) * 100, step, "Command: [" + process.Command + "] Arguments:[" + process.Arguments + "]");

                            bulkProgress++;

                            process.ExecuteAndWait();
                            _listener.StandardOutput(step, process.StandardOutput);
                            if (!process.StandardError.IsNullOrEmpty())
                            {
                                _listener.StandardError(step, process.StandardError);
                            }
                            
                            // A non-success exit ends the run at once; remaining commands and
                            // steps are skipped.
                            if (!process.Success)
                            {
                                _listener.Error(step, "Command [" + statement + "] provided a non-successful exit code");
                                return new DeploymentResult
                                {
                                    LastStep = step,
                                    Success = false,
                                    Performed = performed
                                };
                            }
                        }
                        catch(Exception e)
                        {
                            // Errors from splitting, launching or reporting a command become a
                            // failed result instead of propagating.
                            _listener.Error(step, e.ToString());
                            return new DeploymentResult
                            {
                                LastStep = step,
                                Success = false,
                                Performed = performed
                            };
                        }
                    }
                }
                return new DeploymentResult
                {
                    Success = true,
                    Performed = performed
                };
            }
            catch (Exception exception)
            {
                // Only failures outside the per-command handling, such as in Build or StepChange,
                // reach here.
                throw new InvalidOperationException("Failed to execute deployment sequence", exception);
            }
        }
    }
}
