/*
 * Applies XDT transforms to XML files, taking the transform from a file, from text, or from an
 * embedded resource that may be rewritten first. Transform loads the target, applies the transform
 * and saves to the output path only when Apply reports success. The resource variant passes its
 * text back through Transform. Failures after the argument checks surface as ArgumentException
 * wrapping the cause.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using Microsoft.Web.XmlTransform;

namespace deploylib.Xdt
{
	public static class Xdt
	{
		public static bool Transform(TextWriter log, string file, string transformation, string output, XmlGenericTransformOptions options)
		{
			if (log == null) throw new ArgumentNullException(nameof(log));
			// Empty strings are rejected with ArgumentNullException as well as null ones.
			if (string.IsNullOrEmpty(file)) throw new ArgumentNullException(nameof(file));
			if (string.IsNullOrEmpty(transformation)) throw new ArgumentNullException(nameof(transformation));
			if (string.IsNullOrEmpty(output)) throw new ArgumentNullException(nameof(output));
			if (options == null) throw new ArgumentNullException(nameof(options));

			try
			{
				var target = new XmlDocument();
				target.Load(file);
				var logger = options.TransformLogger ?? new XdtTransformLog(log);
				// With TransformIsFile false, the transformation argument is taken as XDT markup
				// itself rather than a path.
				using (var xform = new XmlTransformation(transformation, options.TransformIsFile, logger))
					if (xform.Apply(target))
					{
						target.Save(output);
						return true;
					}

				// When Apply reports failure nothing is saved and the output file is left as it
				// was.
				return false;
			}
			catch (Exception e)
			{
				throw new ArgumentException(
					string.Format(CultureInfo.InvariantCulture, "Failed to execute XDT transform [{0}]->[{1}]", file, output), e);
			}
		}

		public static bool TransformByResource(TextWriter log, string diskFile, string transformResourceName, string outputDiskFile, XmlResourceTransformOptions options)
		{
			if (log == null) throw new ArgumentNullException(nameof(log));
			if (string.IsNullOrEmpty(diskFile)) throw new ArgumentNullException(nameof(diskFile));
			if (string.IsNullOrEmpty(transformResourceName)) throw new ArgumentNullException(nameof(transformResourceName));
			if (string.IsNullOrEmpty(outputDiskFile)) throw new ArgumentNullException(nameof(outputDiskFile));
			if (options == null) throw new ArgumentNullException(nameof(options));

			try
			{
				// The resource is looked up in the assembly that called this method, not in this
				// one. An unknown name yields a null stream, which StreamReader rejects.
				using (var stream = new StreamReader(Assembly.GetCallingAssembly().GetManifestResourceStream(transformResourceName)))
				{
					var xform = stream.ReadToEnd();
					if (options.PreExecutionStep != null)
						try
						{
							xform = options.PreExecutionStep(xform);
						}
						catch (Exception e)
						{
							// Caught by the outer handler and wrapped again, so callers see an
							// ArgumentException whose inner exception is this one.
							throw new InvalidOperationException("Failed to perform pre-execution step during XDT run from resource", e);
						}
					return Transform(log, diskFile, xform, outputDiskFile, new XmlGenericTransformOptions { TransformIsFile = false, TransformLogger = options.TransformLogger });
				}
			}
			catch (Exception e)
			{
				throw new ArgumentException(
					string.Format(CultureInfo.InvariantCulture, "Failed to execute XDT transform [{0}]->[{1}]->[{2}]", diskFile, transformResourceName, outputDiskFile), e);
			}
		}
	}
}
