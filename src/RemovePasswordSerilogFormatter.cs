/*
 * Wraps another Serilog formatter, buffering its full output and masking password values before
 * writing it on.
 */
using System.IO;
using System.Text.RegularExpressions;
using Serilog.Events;
using Serilog.Formatting;

namespace deploylib {
	public class RemovePasswordSerilogFormatter : ITextFormatter {
		private readonly ITextFormatter _innerTextFormatter;
		/// <summary>
		/// Group 1 is a key starting "Password" or "password" plus = or : and an optional opening
		/// quote. A quoted value runs to the next quote and an unquoted one to whitespace, so
		/// password="a b" becomes password="******".
		/// </summary>
		private readonly Regex _passwordRegex = new Regex("([Pp]assword\\w* ?[=:] ?\"?)((?(?<=\")[^\"]+|[^\\s\\\"]+))(?<3>\"?)");

		public RemovePasswordSerilogFormatter(ITextFormatter innerTextFormatter)
		{
			_innerTextFormatter = innerTextFormatter;
		}

		public void Format(LogEvent logEvent, TextWriter output)
		{
			var writer = new StringWriter();
			_innerTextFormatter.Format(logEvent, writer);
			var logMessage = writer.ToString();
			var filteredMessage = _passwordRegex.Replace(logMessage, "$1******$3");
			output.Write(filteredMessage);
		}
	}
}
