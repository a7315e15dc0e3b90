// Stand-in for the mustache-sharp package (not served by the package registry): FormatCompiler
// and Generator as deploylib calls them, handing the work on to Handlebars.Net, whose
// {{#if}}, {{#each}} and {{!comment}} syntax is the one mustache-sharp used. HTML escaping is
// off, since the templates render command lines.
using System;
using HandlebarsDotNet;

namespace Mustache
{
    public class FormatCompiler
    {
        private readonly IHandlebars _handlebars = Handlebars.Create(new HandlebarsConfiguration { NoEscape = true });

        public bool RemoveNewLines { get; set; } = true;

        public Generator Compile(string format)
        {
            if (RemoveNewLines)
            {
                format = format.Replace("\r", string.Empty).Replace("\n", string.Empty);
            }

            return new Generator(_handlebars.Compile(format));
        }
    }

    public class Generator
    {
        private readonly HandlebarsTemplate<object, object> _template;

        internal Generator(HandlebarsTemplate<object, object> template)
        {
            _template = template;
        }

        public string Render(object source) => _template(source);
    }
}
