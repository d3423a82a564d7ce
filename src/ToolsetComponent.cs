using System;
using System.Collections.Generic;
using System.Xml.XPath;

namespace KitManagement.Core
{
	/// <summary>
	/// One Component of a toolset manifest: the instructions that install, uninstall and check it,
	/// run with the keywords of its toolset.
	/// </summary>
	public class ToolsetComponent
	{
		#region Constants
		public const string XmlTag = "Component";
		#endregion // Constants

		#region Fields
		private Dictionary<string, string> _keywords;
		private List<IToolsetInstruction> _install = new List<IToolsetInstruction>();
		private List<IToolsetInstruction> _uninstall = new List<IToolsetInstruction>();
		private List<IToolsetInstruction> _check = new List<IToolsetInstruction>();
		#endregion // Fields

		#region Properties
		public string Name { get; private set; }
		/// <summary>
		/// Default components install when their toolset is made the default.
		/// </summary>
		public bool IsDefault { get; private set; }
		public bool CanUninstall
		{
			get { return _uninstall.Count > 0; }
		}
		/// <summary>
		/// True when there are Check instructions and all of them run without a
		/// ToolsetInstructionException.
		/// </summary>
		public bool IsInstalled
		{
			get
			{
				if (_check.Count == 0)
				{
					return false;
				}
				try
				{
					Run(_check);
				}
				catch (ToolsetInstructionException)
				{
					return false;
				}
				return true;
			}
		}
		#endregion // Properties

		#region Methods
		/// <summary>
		/// Returns null when the node is not a Component element.
		/// </summary>
		public static ToolsetComponent FromXml(XPathNavigator nav, Dictionary<string, string> keywords)
		{
			if (nav.LocalName != XmlTag)
			{
				return null;
			}
			ToolsetComponent component = new ToolsetComponent();
			component.Name = nav.GetAttribute("Name", "");
			component.IsDefault = nav.GetAttribute("Default", "") == "true";
			component._keywords = keywords;
			ReadInstructions(nav.Select("Install/*"), component._install);
			ReadInstructions(nav.Select("Uninstall/*"), component._uninstall);
			ReadInstructions(nav.Select("Check/*"), component._check);
			return component;
		}

		private static void ReadInstructions(XPathNodeIterator nodes, List<IToolsetInstruction> instructions)
		{
			foreach (XPathNavigator instructionNav in nodes)
			{
				IToolsetInstruction instruction = RegistryInstruction.FromXml(instructionNav);
				if (instruction != null)
				{
					instructions.Add(instruction);
				}
			}
		}

		public void Install()
		{
			Run(_install);
		}

		public void UnInstall()
		{
			Run(_uninstall);
		}

		private void Run(List<IToolsetInstruction> instructions)
		{
			foreach (IToolsetInstruction instruction in instructions)
			{
				instruction.Execute(_keywords);
			}
		}
		#endregion // Methods
	}
}
