using System;
using System.Globalization;
using System.IO;
using Microsoft.Web.XmlTransform;

namespace deploylib.Xdt
{
	/// <summary>
	/// Writes XDT logger output to a TextWriter. Warnings and errors carry no level prefix, and the
	/// section methods do nothing.
	/// </summary>
	public class XdtTransformLog : IXmlTransformationLogger
	{
		private readonly TextWriter _output;

		public XdtTransformLog(TextWriter output) => _output = output;

		#region IXmlTransformationLogger Members
		/// <summary>
		/// Logs a simple message.
		/// </summary>
		/// <param name="message">The base message format string.</param>
		/// <param name="messageArgs">The arguments for the message.</param>
		public void LogMessage(string message, params object[] messageArgs)
		{
			// The message is always treated as a composite format string, even with no arguments.
			// Literal braces must be doubled, or formatting throws FormatException.
			_output.WriteLine(message, messageArgs);
		}

		/// <summary>
		/// Logs a simple message.
		/// </summary>
		/// <param name="type">The type of message to log.</param>
		/// <param name="message">The base message format string.</param>
		/// <param name="messageArgs">The arguments for the message.</param>
		public void LogMessage(MessageType type, string message, params object[] messageArgs)
		{
			// Only Normal messages are written; every other MessageType is dropped.
			if (type == MessageType.Normal)
				_output.WriteLine(message, messageArgs);
		}

		/// <summary>
		/// Logs a warning message.
		/// </summary>
		/// <param name="message">The base message format string.</param>
		/// <param name="messageArgs">The arguments for the message.</param>
		public void LogWarning(string message, params object[] messageArgs)
		{
			// Warnings are not marked as such, so they look the same as normal messages in the
			// output.
			_output.WriteLine(message, messageArgs);
		}

		/// <summary>
		/// Logs a warning message.
		/// </summary>
		/// <param name="file">The file related to the warning.</param>
		/// <param name="message">The base message format string.</param>
		/// <param name="messageArgs">The arguments for the message.</param>
		public void LogWarning(string file, string message, params object[] messageArgs)
		{
			// Output looks like "web.config ==> text". The inner message is formatted with the
			// invariant culture.
			_output.WriteLine("{0} ==> {1}", file, string.Format(CultureInfo.InvariantCulture, message, messageArgs));
		}

		/// <summary>
		/// Logs a warning message.
		/// </summary>
		/// <param name="file">The file related to the warning.</param>
		/// <param name="lineNumber">The line number where the warning occured.</param>
		/// <param name="linePosition">The line position where the warning occured.</param>
		/// <param name="message">The base message format string.</param>
		/// <param name="messageArgs">The arguments for the message.</param>
		public void LogWarning(string file, int lineNumber, int linePosition, string message, params object[] messageArgs)
		{
			// Output looks like "web.config:12:5 ==> text". Here the inner message uses the
			// current culture.
			_output.WriteLine("{0}:{1}:{2} ==> {3}", file, lineNumber, linePosition, string.Format(message, messageArgs));
		}

		/// <summary>
		/// Logs an error message.
		/// </summary>
		/// <param name="message">The base message format string.</param>
		/// <param name="messageArgs">The arguments for the message.</param>
		public void LogError(string message, params object[] messageArgs)
		{
			// As with messages, literal braces in the text must be doubled.
			_output.WriteLine(message, messageArgs);
		}

		/// <summary>
		/// Logs an error message.
		/// </summary>
		/// <param name="file">The file related to the error.</param>
		/// <param name="message">The base message format string.</param>
		/// <param name="messageArgs">The arguments for the message.</param>
		public void LogError(string file, string message, params object[] messageArgs)
		{
			// Output looks like "web.config ==> text".
			_output.WriteLine("{0} ==> {1}", file, string.Format(message, messageArgs));
		}

		/// <summary>
		/// Logs an error message.
		/// </summary>
		/// <param name="file">The file related to the error.</param>
		/// <param name="lineNumber">The line number where the error occured.</param>
		/// <param name="linePosition">The line position where the error occured.</param>
		/// <param name="message">The base message format string.</param>
		/// <param name="messageArgs">The arguments for the message.</param>
		public void LogError(string file, int lineNumber, int linePosition, string message, params object[] messageArgs)
		{
			// Output looks like "web.config:12:5 ==> text", with file, line and position.
			_output.WriteLine("{0}:{1}:{2} ==> {3}", file, lineNumber, linePosition, string.Format(message, messageArgs));
		}

		/// <summary>
		/// Logs an exception as an error message.
		/// </summary>
		/// <param name="ex">The exception to log.</param>
		public void LogErrorFromException(Exception ex)
		{
			// The cast to object selects the message overload. Without it, two strings would bind
			// to LogError(file, message) and the exception text would be printed as a file name.
			LogError("EXCEPTION: {0}", (object)ex.ToString());
		}

		/// <summary>
		/// Logs an exception as an error message.
		/// </summary>
		/// <param name="ex">The exception to log.</param>
		/// <param name="file">The file related to the exceptoin.</param>
		public void LogErrorFromException(Exception ex, string file)
		{
			// The exception text goes in as an argument, so braces inside it cannot break the
			// formatting.
			LogError(file, "EXCEPTION: {0}", ex.ToString());
		}
		/// <summary>
		/// Logs an exception as an error message.
		/// </summary>
		/// <param name="ex">The exception to log .</param>
		/// <param name="file">The file related to the exceptoin.</param>
		/// <param name="lineNumber">The line number where the exception occured.</param>
		/// <param name="linePosition">The line position where the exception occured.</param>
		public void LogErrorFromException(Exception ex, string file, int lineNumber, int linePosition)
		{
			// The line and position are passed through unchanged to the positioned error overload.
			LogError(file, lineNumber, linePosition, "EXCEPTION: {0}", ex.ToString());
		}

		/// <summary>
		/// Starts a new message section.
		/// </summary>
		/// <param name="message">The message format string.</param>
		/// <param name="messageArgs">Optional arguments for the message/</param>
		public void StartSection(string message, params object[] messageArgs) { }

		/// <summary>
		/// Starts a new message section.
		/// </summary>
		/// <param name="type">The type of message section to start.</param>
		/// <param name="message">The message format string.</param>
		/// <param name="messageArgs">Optional arguments for the message/</param>
		public void StartSection(MessageType type, string message, params object[] messageArgs) { }

		/// <summary>
		/// Ends a message section.
		/// </summary>
		/// <param name="message">The message format string.</param>
		/// <param name="messageArgs">Optional arguments for the message/</param>
		public void EndSection(string message, params object[] messageArgs) { }

		/// <summary>
		/// Ends a message section.
		/// </summary>
		/// <param name="type">The type of message section to end.</param>
		/// <param name="message">The message format string.</param>
		/// <param name="messageArgs">Optional arguments for the message/</param>
		public void EndSection(MessageType type, string message, params object[] messageArgs) { }
		#endregion
	}
}
