using System;
using Microsoft.Web.XmlTransform;

namespace deploylib.Xdt
{
	/// <summary>
	/// These options are used by Xdt.TransformByResource.
	/// </summary>
	public class XmlResourceTransformOptions
	{
		public Func<string, string> PreExecutionStep { get; set; }	//Can perform a replacement etc. on the resource contents prior to transform execution
		/// <summary>
		/// When null, Transform logs to its TextWriter through XdtTransformLog.
		/// </summary>
		public IXmlTransformationLogger TransformLogger { get; set; }
	}
}
