/*
 * Parses single Registry elements with RegistryInstruction.FromXml and runs them against a subkey
 * of HKEY_CURRENT_USER named with a fresh GUID. Dispose deletes that subkey tree; its false
 * argument keeps it quiet when a test never created the key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.XPath;
using Microsoft.Win32;
using Xunit;

namespace KitManagement.Core.Tests
{
	public class RegistryInstructionTests : IDisposable
	{
		readonly string _key = @"Software\KitManagementTests-" + Guid.NewGuid().ToString("N");

		public void Dispose()
		{
			Registry.CurrentUser.DeleteSubKeyTree(_key, false);
		}

		static RegistryInstruction Parse(string xml)
		{
			XPathNavigator nav = new XPathDocument(new StringReader(xml)).CreateNavigator();
			// The navigator starts at the document root, so it moves onto the Registry element
			// before FromXml reads it.
			nav.MoveToFirstChild();
			return RegistryInstruction.FromXml(nav);
		}

		/// <summary>
		/// Each case is expected to throw while parsing: no Root, the root given as 'hklm', and no
		/// Key.
		/// </summary>
		[Theory]
		[InlineData("<Registry Key='Software'/>")]
		[InlineData("<Registry Root='hklm' Key='Software'/>")]
		[InlineData("<Registry Root='HKCU'/>")]
		public void FromXmlRejectsAMissingOrUnknownRootAndAMissingKey(string xml)
		{
			Assert.Throws<ApplicationException>(() => Parse(xml));
		}

		[Fact]
		public void FromXmlGivesNullForAnotherElement()
		{
			Assert.Null(Parse("<Install Root='HKCU' Key='Software'/>"));
		}

		[Fact]
		public void AGetOnAMissingKeyThrowsWithTheKeyOrTheErrMsg()
		{
			var keywords = new Dictionary<string, string>();

			var plain = Assert.Throws<ToolsetInstructionException>(() =>
				Parse("<Registry Root='HKCU' Key='" + _key + "'><Get Name='A'/></Registry>").Execute(keywords));
			Assert.Equal("Registry key \"" + _key + "\" does not exist.", plain.Message);

			// With ErrMsg given, its {0} is filled with the key path in place of the default
			// message.
			var custom = Assert.Throws<ToolsetInstructionException>(() =>
				Parse("<Registry Root='HKCU' Key='" + _key + "' ErrMsg='Install {0} first'><Get Name='A'/></Registry>").Execute(keywords));
			Assert.Equal("Install " + _key + " first", custom.Message);
		}

		[Fact]
		public void AGetThrowsForAMissingOrDifferingValue()
		{
			var keywords = new Dictionary<string, string> { { "{DIR}", "/opt" } };
			// Set stores '{DIR}/x' with the keyword replaced, giving '/opt/x'; the first Get
			// passes because its Value is replaced the same way, while '/y' differs and B does not
			// exist.
			Parse("<Registry Root='HKCU' Key='" + _key + "'><Set Name='A' Value='{DIR}/x'/></Registry>").Execute(keywords);

			Parse("<Registry Root='HKCU' Key='" + _key + "'><Get Name='A' Value='{DIR}/x'/></Registry>").Execute(keywords);
			Assert.Throws<ToolsetInstructionException>(() =>
				Parse("<Registry Root='HKCU' Key='" + _key + "'><Get Name='A' Value='/y'/></Registry>").Execute(keywords));
			Assert.Throws<ToolsetInstructionException>(() =>
				Parse("<Registry Root='HKCU' Key='" + _key + "'><Get Name='B'/></Registry>").Execute(keywords));
		}
	}
}
