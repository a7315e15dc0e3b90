using System;
using System.Collections.Generic;
using System.Linq;
using deploylib.IIS.AppCmd.Intermediate;
using deploylib.IIS.Intermediate;

namespace deploylib.IIS.AppCmd
{
    /// <summary>
    /// A command stream which executes appcmd as the command processor
    /// </summary>
    public class AppCmdCommandStream : ICommandStream
    {
        /// <summary>
        /// The commands in this stream
        /// </summary>
        public IEnumerable<IAppCmdCommand> Commands { get; }

        /// <summary>
        /// Creates an empty <see cref="AppCmdCommandStream"/>
        /// </summary>
        public AppCmdCommandStream()
        {
            // Kept mutable so a default stream is a real empty collection, not null.
            Commands = new List<IAppCmdCommand>();
        }

        /// <summary>
        /// Initializes a new instance of <see cref="AppCmdCommandStream"/>
        /// </summary>
        /// <param name="stream">The underlying stream of commands</param>
        public AppCmdCommandStream(IEnumerable<IAppCmdCommand> stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            // The sequence is stored as given, not copied, so later changes to the source show
            // through Commands.
            Commands = stream;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="AppCmdCommandStream"/> given a raw command stream
        /// </summary>
        /// <param name="stream">The configuration stream to use when executing commands</param>
        public AppCmdCommandStream(IEnumerable<String> stream) : this()
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            // Select is deferred: the strings are read and new DefaultAppCmdCommand objects are
            // built on every enumeration of Commands.
            Commands = stream.Select(x => new DefaultAppCmdCommand(x));
        }

        /// <summary>
        /// Appends this stream with another command stream
        /// </summary>
        /// <param name="other">The other command stream</param>
        /// <returns>A new command stream</returns>
        /// <exception cref="NotImplementedException">Thrown if the other stream is not of the same type</exception>
        public ICommandStream Append(ICommandStream other)
        {
            // A null other also fails this check, so it raises NotImplementedException rather than
            // ArgumentNullException.
            if (!(other is AppCmdCommandStream))
            {
                throw new NotImplementedException("Only appends between command streams of the same types are supported");
            }

            // Concat is deferred, so neither stream is enumerated here. This stream's commands
            // come first, then other's.
            return new AppCmdCommandStream(Commands.Concat((other as AppCmdCommandStream)!.Commands));
        }

        /// <summary>
        /// Prepends this stream with another command stream
        /// </summary>
        /// <param name="other">The other command stream</param>
        /// <returns>A new command stream</returns>
        /// <exception cref="NotImplementedException">Thrown if the other stream is not of the same type</exception>
        public ICommandStream Prepend(ICommandStream other)
        {
            if (!(other is AppCmdCommandStream))
            {
                throw new NotImplementedException("Only prepends between command streams of the same types are supported");
            }

            // Reverse order of Append: other's commands come first, then this stream's.
            return new AppCmdCommandStream((other as AppCmdCommandStream)!.Commands.Concat(Commands));
        }
    }
}
