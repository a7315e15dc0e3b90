/*
 * Translates pool, website and application models into appcmd command streams by rendering
 * Mustache templates embedded in this assembly. Each template gets an anonymous object holding the
 * model and any flags. Nothing runs here; each method only builds an ICommandStream for an
 * executor to run later. Create methods return the create template's stream followed by the
 * matching update stream, so update settings apply right after creation. Query methods wrap a
 * rendered fetch stream inside an echo command that parses the fetched XML. Failures inside the
 * try blocks are rethrown as InvalidOperationException naming the operation.
 */
using System;
using System.IO;
using System.Reflection;
using deploylib.Common;
using deploylib.IIS.AppCmd.Intermediate;
using deploylib.IIS.Intermediate;
using deploylib.IIS.Intermediate.Model;
using deploylib.Mustache;
using Mustache;

namespace deploylib.IIS.AppCmd
{
    /// <summary>
    /// The command interpreter which implements all of the IIS functionality using appcmd
    /// </summary>
    public class AppCmdInterpreter : ICommandInterpreter
    {
        /// <summary>
        /// Separators handed to RemoveTrailing when deriving TrimmedPhysicalPath for the templates;
        /// PhysicalPath itself is left unchanged on the model.
        /// </summary>
        private static readonly String[] PathTerminators =
        {
            "/",
            "\\",
        };

        /// <summary>
        /// One compiler is shared by every Interpret call. RemoveNewLines is turned off so line
        /// breaks written in a template survive into the rendered text.
        /// </summary>
        private readonly FormatCompiler _compiler;

        /// <summary>
        /// Initializes a new instance of <see cref="AppCmdInterpreter"/>
        /// </summary>
        public AppCmdInterpreter()
        {
            _compiler = new FormatCompiler
            {
                RemoveNewLines = false
            };
        }

        /// <summary>
        /// Loads and interpolates a Mustache template based on a set of arguments
        /// </summary>
        /// <param name="name">The name of the template</param>
        /// <param name="arguments">The interpolation arguments</param>
        /// <returns>A command stream constructed from the template</returns>
        private AppCmdCommandStream Interpret(String name, Object? arguments)
        {
            if (name.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(name));
            }

            try
            {
                var assembly = Assembly.GetExecutingAssembly();
                // GetManifestResourceStream gives null for a name not embedded in this assembly,
                // and the StreamReader then throws. The catch below turns that into
                // InvalidOperationException naming the template, so a misspelled name fails when
                // the stream is built, not when it is executed.
                using var reader         = new StreamReader(assembly.GetManifestResourceStream(name)!);
                var       contentRead    = reader.ReadToEnd();
                // The template is compiled again on every call; no compiled generator is kept
                // between calls.
                var       generator      = _compiler.Compile(contentRead);
                // The anonymous object's property names, such as Pool or TrimmedPhysicalPath, are
                // what the template's tags resolve against, so renaming one here needs the
                // matching change in the template text.
                var       interpolated   = generator.Render(arguments!, stripComments : true);
                return new AppCmdCommandStream(interpolated);
            }
            catch (Exception e)
            {
                // The original exception stays as InnerException, so the Mustache or resource
                // error is still visible beneath the template name.
                throw new InvalidOperationException($"Failed to compile and use template [{name}]", e);
            }
        }

        /// <inheritdoc />
        public ICommandStream CreateApplicationPool(ApplicationPoolInfo pool)
        {
            if (pool == null)
            {
                throw new ArgumentNullException(nameof(pool));
            }

            try
            {
                var create = Interpret("deploylib.IIS.AppCmd.Templates.Pool.Create.mustache", new {Pool = pool});
                // The update stream is built with allowIdentityChange true, so a new pool also
                // gets its identity applied, including the credential command for a specific user.
                var mod    = UpdateApplicationPool(pool, true);
                return create.Append(mod);
            }
            catch (Exception e)
            {
                // Any failure from either half is wrapped again, with the pool's JSON from
                // ToString in the message. That includes template errors already wrapped by
                // Interpret.
                throw new InvalidOperationException($"Failed to create command stream for application pool creation [{pool}]", e);
            }
        }

        /// <inheritdoc />
        public ICommandStream UpdateApplicationPool(ApplicationPoolInfo pool, Boolean allowIdentityChange = true)
        {
            if (pool == null)
            {
                throw new ArgumentNullException(nameof(pool));
            }

            try
            {
                ICommandStream stream = Interpret("deploylib.IIS.AppCmd.Templates.Pool.Update.mustache",
                    new
                    {
                        Pool                = pool,
                        AllowIdentityChange = allowIdentityChange,
                    });

                // For a specific-user identity, a separate command is appended last that writes
                // type, username and password through ServerManager instead of appcmd. With
                // allowIdentityChange false it is not added, whatever the identity type. A null
                // Identity makes this check throw, and the catch below wraps it.
                if (allowIdentityChange && pool.Identity.Type == IdentityType.SpecificUser)
                {
                    stream = stream.Append(new AppCmdCommandStream(new IAppCmdCommand[] { new SetPoolUsernamePasswordCommand(pool) }));
                }

                return stream;
            }
            catch (Exception e)
            {
                throw new InvalidOperationException($"Failed to create command stream for application pool update [{pool}]", e);
            }
        }

        /// <inheritdoc />
        public ICommandStream CreateWebsite(WebsiteInfo website)
        {
            if (website == null)
            {
                throw new ArgumentNullException(nameof(website));
            }

            try
            {
                // The create template receives the trimmed physical path itself. The update below
                // is asked for pool and bindings but not the physical path (arguments true, false,
                // true).
                var create = Interpret("deploylib.IIS.AppCmd.Templates.Website.Create.mustache", new
                {
                    Website             = website,
                    TrimmedPhysicalPath = website.PhysicalPath.RemoveTrailing(PathTerminators)
                });
                var mod = UpdateWebsite(website, true, false, true);
                return create.Append(mod);
            }
            catch (Exception e)
            {
                throw new InvalidOperationException($"Failed to create command stream for website creation [{website}]", e);
            }
        }

        /// <inheritdoc />
        public ICommandStream UpdateWebsite(WebsiteInfo website,
                                            Boolean     updateApplicationPool = false,
                                            Boolean     updatePhysicalPath    = false,
                                            Boolean     updateBindings        = false)
        {
            if (website == null)
            {
                throw new ArgumentNullException(nameof(website));
            }

            try
            {
                // The three flags reach the template unchanged alongside the model. This method
                // adds no commands of its own, so what each flag selects is decided by the
                // template text.
                return Interpret("deploylib.IIS.AppCmd.Templates.Website.Update.mustache", new
                {
                    Website               = website,
                    UpdateApplicationPool = updateApplicationPool,
                    UpdateBindings        = updateBindings,
                    TrimmedPhysicalPath   = website.PhysicalPath.RemoveTrailing(PathTerminators),
                    UpdatePhysicalPath    = updatePhysicalPath,
                });
            }
            catch (Exception e)
            {
                throw new InvalidOperationException($"Failed to create command stream for website update [{website}]", e);
            }
        }

        /// <inheritdoc />
        public ICommandStream CreateApplication(ApplicationInfo application)
        {
            if (application == null)
            {
                throw new ArgumentNullException(nameof(application));
            }

            try
            {
                var create = Interpret("deploylib.IIS.AppCmd.Templates.Application.Create.mustache",
                    new
                    {
                        Application         = application,
                        TrimmedPhysicalPath = application.PhysicalPath.RemoveTrailing(PathTerminators),
                    });
                // The application update takes no flags, so creation is always followed by the
                // same stream that UpdateApplication builds on its own.
                var mod = UpdateApplication(application);
                return create.Append(mod);
            }
            catch (Exception e)
            {
                throw new InvalidOperationException($"Failed to create command stream for application creation [{application}]", e);
            }
        }

        /// <inheritdoc />
        public ICommandStream UpdateApplication(ApplicationInfo application)
        {
            if (application == null)
            {
                throw new ArgumentNullException(nameof(application));
            }

            try
            {
                return Interpret("deploylib.IIS.AppCmd.Templates.Application.Update.mustache",
                    new
                    {
                        Application         = application,
                        TrimmedPhysicalPath = application.PhysicalPath.RemoveTrailing(PathTerminators),
                    });
            }
            catch (Exception e)
            {
                throw new InvalidOperationException($"Failed to create command stream for application update [{application}]", e);
            }
        }

        /// <inheritdoc />
        public ICommandStream TestApplicationPool(ApplicationPoolInfo pool)
        {
            if (pool == null)
            {
                throw new ArgumentNullException(nameof(pool));
            }

            try
            {
                // The stream carries only the commands the test template renders; whether the test
                // passes is decided by their results when executed.
                return Interpret("deploylib.IIS.AppCmd.Templates.Pool.Test.mustache", new {Pool = pool});
            }
            catch (Exception e)
            {
                throw new InvalidOperationException($"Failed to create command stream for application pool test [{pool}]", e);
            }
        }

        /// <inheritdoc />
        public ICommandStream TestWebsite(WebsiteInfo website)
        {
            if (website == null)
            {
                throw new ArgumentNullException(nameof(website));
            }

            try
            {
                return Interpret("deploylib.IIS.AppCmd.Templates.Website.Test.mustache", new {Website = website});
            }
            catch (Exception e)
            {
                throw new InvalidOperationException($"Failed to create command stream for website test [{website}]", e);
            }
        }

        /// <inheritdoc />
        public ICommandStream ClrConfigApplicationPool(ApplicationPoolInfo pool, String? configPath = null)
        {
            if (pool == null)
            {
                throw new ArgumentNullException(nameof(pool));
            }

            try
            {
                // A null configPath is passed on as a null Config value for the template to
                // handle.
                return Interpret("deploylib.IIS.AppCmd.Templates.Pool.ClrConfig.mustache", new
                {
                    Pool       = pool, Config     = configPath
                });
            }
            catch (Exception e)
            {
                throw new InvalidOperationException($"Failed to create command stream for setting the CLRConfigFile for the application pool [{pool}]", e);
            }
        }

        /// <inheritdoc />
        public ICommandStream StartApplicationPool(ApplicationPoolInfo pool)
        {
            if (pool == null)
            {
                throw new ArgumentNullException(nameof(pool));
            }

            try
            {
                // Start and stop differ only in the template rendered; both hand the pool model to
                // it as Pool.
                return Interpret("deploylib.IIS.AppCmd.Templates.Pool.Start.mustache", new {Pool = pool});
            }
            catch (Exception e)
            {
                throw new InvalidOperationException($"Failed to create command stream for start application pool [{pool}]", e);
            }
        }

        /// <inheritdoc />
        public ICommandStream StopApplicationPool(ApplicationPoolInfo pool)
        {
            if (pool == null)
            {
                throw new ArgumentNullException(nameof(pool));
            }

            try
            {
                return Interpret("deploylib.IIS.AppCmd.Templates.Pool.Stop.mustache", new {Pool = pool});
            }
            catch (Exception e)
            {
                throw new InvalidOperationException($"Failed to create command stream for stop application pool [{pool}]", e);
            }
        }

        /// <inheritdoc />
        public ICommandStream GetApplicationPoolIdentity(ApplicationPoolInfo pool)
        {
            if (pool == null)
            {
                throw new ArgumentNullException(nameof(pool));
            }

            try
            {
                // The Config template's stream is not run directly. It becomes the fetch stream of
                // one EchoPoolIdentityCommand, so the executor sees a single command whose result
                // text is the parsed identity rather than raw XML.
                return new AppCmdCommandStream(new IAppCmdCommand[] { new EchoPoolIdentityCommand(Interpret("deploylib.IIS.AppCmd.Templates.Pool.Config.mustache", new {Pool = pool})) });
            }
            catch (Exception e)
            {
                throw new InvalidOperationException($"Failed to create command stream for determining identity of application pool [{pool}]", e);
            }
        }

        /// <inheritdoc />
        public ICommandStream WindowsAuthentication(ApplicationInfo application, Boolean enabled)
        {
            try
            {
                // The flag is turned into the literal lowercase text true or false before
                // rendering, so the template inserts that exact word.
                return Interpret("deploylib.IIS.AppCmd.Templates.Authentication.Windows.mustache", new
                {
                    Application = application,
                    Value       = enabled ? "true" : "false"
                });
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("Failed to create command stream for switching to Windows authentication", e);
            }
        }

        /// <inheritdoc />
        public ICommandStream EnableContentCompression()
        {
            try
            {
                // This template is rendered with null data, so any tag in it has no model to
                // resolve against.
                return Interpret("deploylib.IIS.AppCmd.Templates.AppHost.EnableCompression.mustache", null);
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("Failed to create command stream for enabling content compression", e);
            }
        }

        /// <inheritdoc />
        public ICommandStream DeleteApplication(ApplicationInfo application)
        {
            try
            {
                // The delete methods only build a stream; nothing is removed until an executor
                // runs it.
                return Interpret("deploylib.IIS.AppCmd.Templates.Application.Delete.mustache", new {Application = application});
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("Failed to create command stream for deleting application", e);
            }
        }

        /// <inheritdoc />
        public ICommandStream DeleteApplicationPool(ApplicationPoolInfo pool)
        {
            try
            {
                return Interpret("deploylib.IIS.AppCmd.Templates.Pool.Delete.mustache", new {Pool = pool});
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("Failed to create command stream for deleting application pool", e);
            }
        }

        /// <inheritdoc />
        public ICommandStream DeleteWebsite(WebsiteInfo website)
        {
            try
            {
                return Interpret("deploylib.IIS.AppCmd.Templates.Website.Delete.mustache", new {Website = website});
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("Failed to create command stream for deleting website", e);
            }
        }

        /// <inheritdoc />
        public ICommandStream GetWebsiteAuthenticationMode(WebsiteInfo website)
        {
            if (website == null)
            {
                throw new ArgumentNullException(nameof(website));
            }

            try
            {
                // Same wrapping as the pool identity query, but the echo command parses the
                // authentication element and reports its mode, or anon when the mode is empty.
                return new AppCmdCommandStream(new IAppCmdCommand[] { new EchoAuthenticationCommand(Interpret("deploylib.IIS.AppCmd.Templates.Website.AuthMode.mustache", new {Website = website})) });
            }
            catch (Exception e)
            {
                throw new InvalidOperationException($"Failed to create command stream for obtaining effective authentication mode of website [{website}]", e);
            }
        }

        /// <inheritdoc />
        public ICommandStream GetApplicationAuthenticationMode(ApplicationInfo application)
        {
            if (application == null)
            {
                throw new ArgumentNullException(nameof(application));
            }

            try
            {
                // Applications use their own AuthMode template with the model under Application;
                // the parsing is shared with the website query.
                return new AppCmdCommandStream(new IAppCmdCommand[] { new EchoAuthenticationCommand(Interpret("deploylib.IIS.AppCmd.Templates.Application.AuthMode.mustache", new { Application = application })) });
            }
            catch (Exception e)
            {
                throw new InvalidOperationException($"Failed to create command stream for obtaining effective authentication mode of application [{application}]", e);
            }
        }
    }
}
