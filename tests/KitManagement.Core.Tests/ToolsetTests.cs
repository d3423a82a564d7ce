/*
 * Checks Toolset.LoadFrom against a manifest with one default component, one optional component
 * and one tool, then the registry effects of MakeDefault, Install, UnInstall, Disable and Remove.
 * The components write to a subkey of HKEY_CURRENT_USER named with a fresh GUID, and Value reads
 * it back. Dispose deletes that subkey and the TempFolder, so each test starts with neither.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace KitManagement.Core.Tests
{
	public class ToolsetTests : IDisposable
	{
		readonly TempFolder _folder = new TempFolder();
		readonly string _key = @"Software\KitManagementTests-" + Guid.NewGuid().ToString("N");

		public void Dispose()
		{
			Registry.CurrentUser.DeleteSubKeyTree(_key, false);
			_folder.Dispose();
		}

		string Manifest()
		{
			// Replace swaps each KEY for the test's subkey path, while {TOOLSETDIR} stays as a
			// keyword to be filled when the instruction runs. Only Docs has a Check section, so
			// only it can report IsInstalled as true.
			return @"<Toolset><Name>Compilers</Name><Version>4</Version><Revision>1</Revision>
  <Components>
    <Component Name='Compiler path' Default='true'>
      <Install><Registry Root='HKCU' Key='KEY'><Set Name='CompilerPath' Value='{TOOLSETDIR}\bin'/></Registry></Install>
      <Uninstall><Registry Root='HKCU' Key='KEY'><Delete Name='CompilerPath'/></Registry></Uninstall>
    </Component>
    <Component Name='Docs' Default='false'>
      <Install><Registry Root='HKCU' Key='KEY'><Set Name='Docs' Value='on'/></Registry></Install>
      <Uninstall><Registry Root='HKCU' Key='KEY'><Delete Name='Docs'/></Registry></Uninstall>
      <Check><Registry Root='HKCU' Key='KEY'><Get Name='Docs' Value='on'/></Registry></Check>
    </Component>
  </Components>
  <Tools><Tool Name='Resource editor' Path='bin\ResEdit.exe'/></Tools>
</Toolset>".Replace("KEY", _key);
		}

		Toolset Load()
		{
			_folder.Write("manifest.xml", Manifest());
			return Toolset.LoadFrom(_folder.Path);
		}

		object Value(string name)
		{
			// OpenSubKey gives null while no Set has created the subkey, so Value then returns
			// null too.
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(_key))
			{
				return key == null ? null : key.GetValue(name);
			}
		}

		[Fact]
		public void LoadReadsTheManifest()
		{
			Toolset toolset = Load();

			Assert.Equal("Compilers", toolset.Name);
			Assert.Equal("4", toolset.Version);
			Assert.Equal("1", toolset.Revision);
			Assert.Equal(new[] { "Compiler path" }, toolset.DefaultComponents.Select(c => c.Name));
			Assert.Equal(new[] { "Docs" }, toolset.OptionalComponents.Select(c => c.Name));
			ToolsetTool tool = Assert.Single(toolset.Tools);
			Assert.Equal("Resource editor", tool.Name);
			Assert.Equal(@"bin\ResEdit.exe", tool.Path);
		}

		[Fact]
		public void LoadGivesNullForAMissingFolderOrAManifestThatDoesNotLoad()
		{
			Assert.Null(Toolset.LoadFrom(Path.Combine(_folder.Path, "missing")));
			// Three cases each give null: a folder that does not exist, unfinished XML, and a
			// well-formed manifest whose root is Kit.
			_folder.Write("manifest.xml", "<Toolset><Name>");
			Assert.Null(Toolset.LoadFrom(_folder.Path));
			_folder.Write("manifest.xml", "<Kit><Name>Compilers</Name></Kit>");
			Assert.Null(Toolset.LoadFrom(_folder.Path));
		}

		[Fact]
		public void QueryXPathJoinsTheMatchesOrGivesMinusOne()
		{
			Toolset toolset = Load();
			string result = null;

			Assert.Equal(0, toolset.QueryXPath("//Component/@Name", ref result));
			Assert.Equal("Compiler path\nDocs", result);
			Assert.Equal(-1, toolset.QueryXPath("//Nothing", ref result));
		}

		[Fact]
		public void MakeDefaultInstallsTheDefaultComponents()
		{
			Toolset toolset = Load();

			toolset.MakeDefault();

			// {TOOLSETDIR} is expected to become the toolset's DirectoryPath, and only the default
			// component installs, so Docs stays unset.
			Assert.Equal(toolset.DirectoryPath + @"\bin", Value("CompilerPath"));
			Assert.Null(Value("Docs"));
		}

		[Fact]
		public void AnOptionalComponentInstallsAndUninstalls()
		{
			ToolsetComponent docs = Load().OptionalComponents.Single();
			// Docs starts uninstalled because its Get finds no value, and CanUninstall holds
			// because it has an Uninstall section.
			Assert.False(docs.IsInstalled);
			Assert.True(docs.CanUninstall);

			docs.Install();
			Assert.True(docs.IsInstalled);

			docs.UnInstall();
			Assert.False(docs.IsInstalled);
		}

		[Fact]
		public void DisableUninstallsEveryComponent()
		{
			Toolset toolset = Load();
			toolset.MakeDefault();
			toolset.OptionalComponents.Single().Install();

			// Disable is expected to run the Uninstall instructions of both components, default
			// and optional alike.
			toolset.Disable();

			Assert.Null(Value("CompilerPath"));
			Assert.Null(Value("Docs"));
		}

		[Fact]
		public void RemoveRunsTheUninstallerAndDeletesTheFolder()
		{
			Toolset toolset = Load();
			string record = _folder.WriteRecordingScript("RemoveThisToolset.exe");

			toolset.Remove();

			Assert.Equal("/S", File.ReadAllText(record).Trim());
			Assert.False(Directory.Exists(_folder.Path));
			Assert.Null(Value("CompilerPath"));
		}

		[Fact]
		public void IncludePathListsTheToolsetFoldersThatHoldAnIncFolder()
		{
			Directory.CreateDirectory(Path.Combine(_folder.Path, "toolset", "compiler", "inc"));
			Directory.CreateDirectory(Path.Combine(_folder.Path, "toolset", "bin"));

			Assert.Equal(new[] { @"\compiler\inc" }, Load().IncludePath);
		}
	}
}
