/*
 * Parses a Registry element into a root hive, a key path and a list of child registry actions,
 * then runs those actions against the one opened key. FromXml checks the Root and Key attributes
 * and throws ApplicationException when either is missing or Root is not a member name. Execute
 * expands keywords in the key, picks the hive, then opens or creates the key depending on which
 * kinds of actions are present. It runs every action in order on that key.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Xml.XPath;

namespace KitManagement.Core
{
	public class RegistryInstruction : IToolsetInstruction
	{
		#region Constants
		public const string XmlTag = "Registry";
		#endregion // Constants

		#region Types

		/// <summary>
		/// FromXml matches these names exactly with Enum.Parse, so the Root attribute must be
		/// written as, for example, "HKLM".
		/// </summary>
		public enum RegistryRoot
		{
			HKCR,
			HKCC,
			HKCU,
			HKDD,
			HKLM,
			HKPD,
			HKU
		};
		#endregion // Types

		#region Fields
		/// <summary>
		/// Only FromXml fills this, in the document order of the child elements. Execute both
		/// inspects it to decide how to open the key and runs it.
		/// </summary>
		List<RegistryAction> _actions = new List<RegistryAction>();
		#endregion // Fields

		#region Properties
		public string Name { get { return XmlTag; } }

		/// <summary>
		/// One of HKCC, HKCR, HKCU, HKDD, HKLM, HKPD or HKU
		/// </summary>
		public RegistryRoot Root { get; set; }
		/// <summary>
		/// The key to be read
		/// </summary>
		public string Key { get; set; }
		/// <summary>
		/// When a required key is missing, this is used as a format string with the unexpanded Key
		/// as {0}. When it is empty, a built-in message is used instead.
		/// </summary>
		public string ErrMsg { get; set; }
		#endregion // Properties

		#region Constructor
		public RegistryInstruction(){}
		#endregion // Constructor

		#region Methods
		/// <summary>
		/// Returns null rather than throwing when the element's local name is not Registry. Child
		/// elements for which RegistryAction.FromXml returns null are dropped.
		/// </summary>
		public static RegistryInstruction FromXml(XPathNavigator nav)
		{
			RegistryInstruction registryInstruction = null;
			if (nav.LocalName == XmlTag)
			{
				registryInstruction = new RegistryInstruction();
				string rootString = nav.GetAttribute("Root", "");
				if (String.IsNullOrEmpty(rootString))
				{
					throw new System.ApplicationException(
						String.Format("Registry instructions must include Root.\n{0}", nav.OuterXml));
				}
				try
				{
					registryInstruction.Root = (RegistryRoot)Enum.Parse(typeof(RegistryRoot), rootString);
				}
				catch (Exception e)
				{
					string msg = String.Format("Unable to parse Root value \"{0}\".\n{1}", rootString, nav.OuterXml);
					throw new System.ApplicationException(msg, e);
				}

				string keyString = nav.GetAttribute("Key", "");
				if (String.IsNullOrEmpty(keyString))
				{
					throw new System.ApplicationException(
						String.Format("Registry instructions must include Key.\n{0}", nav.OuterXml));
				}
				registryInstruction.Key = keyString;

				foreach (XPathNavigator rn in nav.SelectChildren(XPathNodeType.Element))
				{
					RegistryAction action = RegistryAction.FromXml(rn);
					if (action != null)
					{
						registryInstruction._actions.Add(action);
					}
				}
				string errMsg = nav.GetAttribute("ErrMsg", "");
				registryInstruction.ErrMsg = errMsg;
			}
			return registryInstruction;
		}

		public void Execute(Dictionary<string, string> keywords)
		{
			// Each keyword is replaced literally in turn; for example, mapping {TOOLSETDIR} to "X"
			// turns "Software\{TOOLSETDIR}" into "Software\X".
			string key = Key;
			foreach (string keyword in keywords.Keys)
			{
				key = key.Replace(keyword, keywords[keyword]);
			}

			RegistryKey root = null;
			switch (Root)
			{
				case RegistryRoot.HKCC:
					root = Registry.CurrentConfig;
					break;
				case RegistryRoot.HKCR:
					root = Registry.ClassesRoot;
					break;
				case RegistryRoot.HKCU:
					root = Registry.CurrentUser;
					break;
				case RegistryRoot.HKLM:
					root = Registry.LocalMachine;
					break;
				case RegistryRoot.HKPD:
				// HKDD and HKPD both open the performance data hive.
				case RegistryRoot.HKDD:
					root = Registry.PerformanceData;
					break;
				case RegistryRoot.HKU:
					root = Registry.Users;
					break;
			}

			RegistryKey regKey = null;

			// Should we create the key if it is missing?
			bool createKeyIfMissing = false;
			bool failIfMissing = false;

			// Any Set action means the key is created if absent. Otherwise, any Get action makes a
			// missing key an error.
			foreach (RegistryAction ra in _actions)
			{
				if (ra.ActionToPerform == RegistryAction.Operation.Set)
				{
					createKeyIfMissing = true;
				}
				else if (ra.ActionToPerform == RegistryAction.Operation.Get)
				{
					failIfMissing = true;
				}
			}

			try
			{
				if (createKeyIfMissing)
				{
					regKey = root.CreateSubKey(key, RegistryKeyPermissionCheck.ReadWriteSubTree);
				}
				else
				{
					// Without a Set action the key is only opened, with full control, so a missing
					// key leaves regKey null instead of throwing.
					regKey = root.OpenSubKey(key, RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl);
				}
			}
			catch (Exception e)
			{
				string msg = String.Format("Unable to open registry key {0} \"{1}\".",
					Root.ToString(), key);
				// Failures to open or create the key are rethrown with the instruction name, the
				// root, the raw key and the expanded key attached as parameters.
				var tie = new ToolsetInstructionException(msg, e);
				tie.Parameters["Name"] = Name;
				tie.Parameters["Root"] = Root.ToString();
				tie.Parameters["Key"] = Key;
				tie.Parameters["ExpandedKey"] = key;
				throw tie;
			}

			if (regKey == null)
			{
				// A missing key with neither Set nor Get actions ends silently, with none of the
				// actions run.
				if (createKeyIfMissing || failIfMissing)
				{
					if (String.IsNullOrEmpty(ErrMsg))
					{
						throw new ToolsetInstructionException(String.Format("Registry key \"{0}\" does not exist.", Key));
					}
					else
					{
						throw new ToolsetInstructionException(String.Format(ErrMsg, Key));
					}
				}
				else
				{
					// Just return because we might have simply been trying to delete the value.
					return;
				}
			}

			// Now that we have the main key, run the actions.
			using (regKey)
			{
				// All actions share one key, which is disposed after the last action runs; an
				// action that throws stops the ones after it.
				foreach (RegistryAction ra in _actions)
				{
					ra.Execute(regKey, keywords);
				}
			}
		}
		#endregion // Methods
	}
}
