/*
 * Checks Testset.LoadFrom against a testsapi.xml written to a fresh TempFolder, then the loaded
 * testset's name, XPath queries, include folders, and what Disable and Remove do. A handler on
 * MessageAvailable collects the messages, so each expected list gives both their text and their
 * order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace KitManagement.Core.Tests
{
	public class TestsetTests : IDisposable
	{
		readonly TempFolder _folder = new TempFolder();

		public void Dispose()
		{
			_folder.Dispose();
		}

		Testset Load()
		{
			_folder.Write("testsapi.xml", "<TestsAPI><Name>Tests</Name><Version>2</Version><Revision>5</Revision></TestsAPI>");
			return Testset.LoadFrom(_folder.Path);
		}

		[Fact]
		public void LoadNamesTheTestsetByVersionAndRevision()
		{
			Testset testset = Load();

			// The name is expected to be built from Version and Revision, 2 and 5 giving "2.5",
			// not taken from the Name element's "Tests".
			Assert.Equal("2.5", testset.Name);
			Assert.Equal("2", testset.Version);
			Assert.Equal("5", testset.Revision);
		}

		[Fact]
		public void LoadWithoutRevisionGivesNull()
		{
			// A manifest with no Revision element is expected to load as null.
			_folder.Write("testsapi.xml", "<TestsAPI><Name>Tests</Name><Version>2</Version></TestsAPI>");

			Assert.Null(Testset.LoadFrom(_folder.Path));
		}

		[Fact]
		public void QueryXPathJoinsTheMatchesOrGivesMinusOne()
		{
			Testset testset = Load();
			string result = null;

			Assert.Equal(0, testset.QueryXPath("TestsAPI/Version | TestsAPI/Revision", ref result));
			Assert.Equal("2\n5", result);
			Assert.Equal(-1, testset.QueryXPath("//Nothing", ref result));
		}

		[Fact]
		public void DisableRaisesAMessage()
		{
			Testset testset = Load();
			var messages = new List<string>();
			testset.MessageAvailable += (sender, e) => messages.Add(e.Message);

			testset.Disable();

			Assert.Equal(new[] { "Removing BREWMP_TESTSET environment variable." }, messages);
		}

		[Fact]
		public void RemoveRunsTheUninstallerAndDeletesTheFolder()
		{
			Testset testset = Load();
			var messages = new List<string>();
			testset.MessageAvailable += (sender, e) => messages.Add(e.Message);
			// The script writes the arguments it is started with to a file beside the folder, so
			// the record survives the folder's deletion and shows that Remove ran
			// RemoveThisTest.exe with /S.
			string record = _folder.WriteRecordingScript("RemoveThisTest.exe");

			testset.Remove();

			Assert.Equal(new[] { "Removing testset \"2.5\"" }, messages);
			Assert.Equal("/S", File.ReadAllText(record).Trim());
			Assert.False(Directory.Exists(_folder.Path));
		}

		[Fact]
		public void IncludePathListsTheFoldersThatHoldAnIncFolder()
		{
			Directory.CreateDirectory(Path.Combine(_folder.Path, "api", "inc"));
			Directory.CreateDirectory(Path.Combine(_folder.Path, "docs"));

			Assert.Equal(new[] { @"\api\inc" }, Load().IncludePath);
		}
	}
}
