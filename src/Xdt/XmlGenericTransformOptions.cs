/*
 * Options for Xdt.Transform: a logger override and whether the transformation is a path.
 */
using Microsoft.Web.XmlTransform;

namespace deploylib.Xdt
{
	public class XmlGenericTransformOptions
	{
		public IXmlTransformationLogger TransformLogger { get; set; }
		public bool TransformIsFile { get; set; }
	}
}
