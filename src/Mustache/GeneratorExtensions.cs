/*
 * Renders a Mustache template as non-empty lines, optionally dropping lines whose first non-blank
 * text opens a "{{!" comment tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mustache;

namespace deploylib.Mustache
{
	public static class GeneratorExtensions
	{
		public static IEnumerable<string> Render(this Generator gen, object source, bool stripComments = true)
		{
			var rendered = new List<string>(gen.Render(source).Split(new[] {Environment.NewLine}, StringSplitOptions.RemoveEmptyEntries));
			return stripComments ? rendered.Where(x => !x.TrimStart().StartsWith("{{!")) : rendered;
		}
	}
}
