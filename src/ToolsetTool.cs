using System;
using System.Xml.XPath;

namespace KitManagement.Core
{
	/// <summary>
	/// One Tool delivered with a toolset: its Name and its Path as the manifest gives them.
	/// </summary>
	public class ToolsetTool
	{
		#region Constants
		public const string XmlTag = "Tool";
		#endregion // Constants

		#region Properties
		public string Name { get; private set; }
		public string Path { get; private set; }
		#endregion // Properties

		#region Methods
		/// <summary>
		/// Returns null when the node is not a Tool element.
		/// </summary>
		public static ToolsetTool FromXml(XPathNavigator nav)
		{
			if (nav.LocalName != XmlTag)
			{
				return null;
			}
			ToolsetTool tool = new ToolsetTool();
			tool.Name = nav.GetAttribute("Name", "");
			tool.Path = nav.GetAttribute("Path", "");
			return tool;
		}
		#endregion // Methods
	}
}
