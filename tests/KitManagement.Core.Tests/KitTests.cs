/*
 * Checks that Kit.LoadFrom reads a folder's manifest.xml, and that the loaded kit answers XPath
 * queries, lists include folders, deletes its folder and compares equal by folder. Each test gets
 * a fresh TempFolder, deleted again in Dispose, so what one test writes never reaches another.
 */
using System;
using System.IO;
using Xunit;

namespace KitManagement.Core.Tests
{
	public class KitTests : IDisposable
	{
		readonly TempFolder _folder = new TempFolder();

		public void Dispose()
		{
			_folder.Dispose();
		}

		Kit Load()
		{
			// Load rewrites this minimal Kit manifest on each call, so a test that writes another
			// manifest afterwards replaces it.
			_folder.Write("manifest.xml", "<Kit><Name>Kit</Name><Version>1</Version><Revision>0</Revision></Kit>");
			return Kit.LoadFrom(_folder.Path);
		}

		[Fact]
		public void LoadReadsTheManifest()
		{
			Kit kit = Load();

			Assert.Equal("Kit", kit.Name);
			Assert.Equal("1", kit.Version);
			Assert.Equal("0", kit.Revision);
			Assert.Equal(Path.Combine(_folder.Path, "kit"), kit.KitDirectory);
		}

		[Fact]
		public void LoadGivesNullForAMissingFolderOrAManifestWithoutKit()
		{
			Assert.Null(Kit.LoadFrom(Path.Combine(_folder.Path, "missing")));
			_folder.Write("manifest.xml", "<Toolset><Name>Kit</Name></Toolset>");
			Assert.Null(Kit.LoadFrom(_folder.Path));
		}

		[Fact]
		public void QueryXPathJoinsTheMatchesOrGivesMinusOne()
		{
			Kit kit = Load();
			string result = null;

			// Matches join with a newline in document order, so Version 1 then Revision 0 give
			// "1\n0"; a query matching nothing is expected to return -1.
			Assert.Equal(0, kit.QueryXPath("Kit/Version | Kit/Revision", ref result));
			Assert.Equal("1\n0", result);
			Assert.Equal(-1, kit.QueryXPath("//Nothing", ref result));
		}

		[Fact]
		public void RemoveDeletesTheFolder()
		{
			Load().Remove();

			Assert.False(Directory.Exists(_folder.Path));
		}

		[Fact]
		public void IncludePathListsTheKitFoldersThatHoldAnIncFolder()
		{
			Directory.CreateDirectory(Path.Combine(_folder.Path, "kit", "core", "inc"));
			Directory.CreateDirectory(Path.Combine(_folder.Path, "kit", "docs"));

			// Only kit\core holds an inc folder, so the single entry is its path below kit with a
			// leading backslash, and kit\docs is left out.
			Assert.Equal(new[] { @"\core\inc" }, Load().IncludePath);
		}

		[Fact]
		public void EqualsHoldsForAKitOrToolsetAtTheSameFolder()
		{
			Kit kit = Load();
			Kit other = Kit.LoadFrom(_folder.Path);
			_folder.Write("manifest.xml", "<Toolset><Name>Compilers</Name></Toolset>");
			Toolset toolset = Toolset.LoadFrom(_folder.Path);

			// Equality is expected to follow the folder, not the type or the name: a Toolset read
			// from the same folder equals the kit.
			Assert.True(kit.Equals(other));
			Assert.True(kit.Equals(toolset));
		}
	}
}
