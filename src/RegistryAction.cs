using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Xml.XPath;

namespace KitManagement.Core
{
	/// <summary>
	/// One Set, Get or Delete child of a Registry element, run against the key that its
	/// RegistryInstruction opens.
	/// </summary>
	public class RegistryAction
	{
		#region Types
		public enum Operation
		{
			Set,
			Get,
			Delete
		};
		#endregion // Types

		#region Properties
		public Operation ActionToPerform { get; set; }
		/// <summary>
		/// The name of the registry value
		/// </summary>
		public string Name { get; set; }
		/// <summary>
		/// The value to write or to expect; null when the element has no Value
		/// </summary>
		public string Value { get; set; }
		#endregion // Properties

		#region Methods
		/// <summary>
		/// Returns null when the node is not a Set, Get or Delete element.
		/// </summary>
		public static RegistryAction FromXml(XPathNavigator nav)
		{
			Operation operation;
			if (!Enum.TryParse(nav.LocalName, out operation))
			{
				return null;
			}
			RegistryAction action = new RegistryAction();
			action.ActionToPerform = operation;
			action.Name = nav.GetAttribute("Name", "");
			XPathNavigator valueNav = nav.SelectSingleNode("@Value");
			if (valueNav != null)
			{
				action.Value = valueNav.Value;
			}
			return action;
		}

		/// <summary>
		/// Keywords are replaced in Value one by one, as RegistryInstruction does in Key. Get
		/// throws when the value is missing or, where Value is given, differs from it.
		/// </summary>
		public void Execute(RegistryKey key, Dictionary<string, string> keywords)
		{
			string value = Value;
			if (value != null)
			{
				foreach (string keyword in keywords.Keys)
				{
					value = value.Replace(keyword, keywords[keyword]);
				}
			}

			switch (ActionToPerform)
			{
				case Operation.Set:
					key.SetValue(Name, value);
					break;
				case Operation.Get:
					object current = key.GetValue(Name);
					if (current == null)
					{
						throw new ToolsetInstructionException(
							String.Format("Registry value \"{0}\" does not exist in \"{1}\".", Name, key.Name));
					}
					if (value != null && value != current.ToString())
					{
						throw new ToolsetInstructionException(
							String.Format("Registry value \"{0}\" in \"{1}\" is \"{2}\", not \"{3}\".", Name, key.Name, current, value));
					}
					break;
				case Operation.Delete:
					key.DeleteValue(Name, false);
					break;
			}
		}
		#endregion // Methods
	}
}
