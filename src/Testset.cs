using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;

using Common.FileSystemUtilities;

namespace KitManagement.Core
{
	class TestsetTool
	{
		public TestsetTool() { }
	}

	/// <summary>
	/// A test set on disk, described by testsapi.xml in its root directory and made the default
	/// through the machine-level BREWMP_TESTSET variable.
	/// </summary>
	public class Testset
	{
		#region Events
		public event EventHandler<GenericMessageEventArgs> MessageAvailable;
		#endregion // Events

		#region Fields
		private XPathDocument _testsetMetaData;
		List<TestsetTool> _tests = new List<TestsetTool>();
		#endregion // Fields

		#region Properties
		/// <summary>
		/// Root directory on disk for the Testset
		/// </summary>
		public string DirectoryPath
		{
			get;
			private set;
		}
		/// <summary>
		/// Name of the Testset
		/// </summary>
		public string Name
		{
			get;
			private set;
		}
		/// <summary>
		/// Version of this Testset.
		/// </summary>
		public string Version
		{
			get;
			private set;
		}
		/// <summary>
		/// Revision for the Version of this Testset
		/// </summary>
		public string Revision
		{
			get;
			private set;
		}
		public Dictionary<string, string> EnvironmentVariables
		{
			get;
			private set;
		}
		public List<string> IncludePath
		{
			get;
			private set;
		}
		/// <summary>
		/// An XPath Navigator for the Testset Data
		/// </summary>
		public XPathNavigator XPathNavigator
		{
			get
			{
				if (_testsetMetaData != null)
				{
					return _testsetMetaData.CreateNavigator();
				}
				return null;
			}
		}

		/// <summary>
		/// The directory path on disk that is setup as BREWMP_TESTSET
		/// </summary>
		public string TestsetDirectory
		{
			get
			{
				// A BREWMP_PLATFORM entry, if present, is a template in which {PLATFORM} stands
				// for DirectoryPath. Otherwise the root itself is used.
				if (EnvironmentVariables.Count > 0 && EnvironmentVariables.ContainsKey("BREWMP_PLATFORM"))
				{

					return EnvironmentVariables["BREWMP_PLATFORM"].Replace("{PLATFORM}", this.DirectoryPath);
				}
				else
				{
					return this.DirectoryPath;
				}
			}
		}

		/// <summary>
		/// A value indicating if this is the default Testset.
		/// </summary>
		public bool IsDefault
		{
			// Reads the machine-level variable, not the process copy, so a change made earlier in
			// this process is seen. DirectoryInfo.FullName normalises both paths, but the
			// comparison is case-sensitive.
			get
			{
				// Figure out the current Testset
				string testsetDir = System.Environment.GetEnvironmentVariable("BREWMP_TESTSET", EnvironmentVariableTarget.Machine);
				if (String.IsNullOrEmpty(testsetDir))
				{
					return false;
				}
				try
				{
					DirectoryInfo currTestsetDir = new DirectoryInfo(testsetDir);
					DirectoryInfo myTestsetDir = new DirectoryInfo(this.TestsetDirectory);
					if (currTestsetDir.FullName != myTestsetDir.FullName)
					{
						return false;
					}
				}
				catch
				{
					// We're probably not installed correctly for PATH contents
					return false;
				}

				return true;
			}
		}

		#endregion // Properties

		#region Methods
		/// <summary>
		/// Returns null for a missing directory or an unreadable testsapi.xml. Name starts as the
		/// folder name and may be overwritten from the metadata.
		/// </summary>
		public static Testset LoadFrom(string path)
		{
			Testset returnValue = new Testset();
			
			if (!System.IO.Directory.Exists(path))
			{
				// Can't include what doesn't exist
				return null;
			}
			returnValue.DirectoryPath = FileSystem.ResolvePath(path);
			System.IO.DirectoryInfo currDirInfo = new System.IO.DirectoryInfo(path);
			returnValue.Name = currDirInfo.Name;
			returnValue.EnvironmentVariables = new Dictionary<string,string>();
			returnValue.IncludePath = new List<string>();
			if (!returnValue.LoadMetaData(Path.Combine(path, "testsapi.xml")))
			{
				returnValue = null;
			}

			return returnValue;
		}

		private bool LoadMetaData(string path)
		{
			bool returnValue = false;

			IncludePath.Clear();
			EnvironmentVariables.Clear();

			try
			{
				_testsetMetaData = new XPathDocument(path);
				if (_testsetMetaData != null)
				{
					returnValue = true;
					XPathNavigator nav = _testsetMetaData.CreateNavigator();

					XPathNavigator nameNav = nav.SelectSingleNode("TestsAPI/Name");
					XPathNavigator versionNav = nav.SelectSingleNode("TestsAPI/Version");
					XPathNavigator revNav = nav.SelectSingleNode("TestsAPI/Revision");

					if (nameNav != null)
					{
						// Name is built as Version.Revision, for example "2" and "5" give "2.5".
						// It needs all three nodes; a missing Version or Revision throws, and the
						// catch then makes the load fail.
						Name = versionNav.Value + "." + revNav.Value;
					}
					if (versionNav != null)
					{
						Version = versionNav.Value;
					}
					if (revNav != null)
					{
						Revision = revNav.Value;
					}
					ScanForIncludePath();
				}
			}
			catch
			{
				_testsetMetaData = null;
				returnValue = false;
			}
			return returnValue;
		}

		/// <summary>
		/// This funciton scans the Testset directory for all the dirs with an inc directory and adds
		/// that directory to the list of include directories
		/// </summary>
		private void ScanForIncludePath()
		{
			if (System.IO.Directory.Exists(this.TestsetDirectory))
			{
				string[] dirs = System.IO.Directory.GetDirectories(this.TestsetDirectory);

				foreach (string dir in dirs)
				{
					if (System.IO.Directory.Exists(dir + @"\inc"))
					{
						string currPath = FileSystem.MakePathRelative(this.TestsetDirectory, dir);
						// Entries are relative to TestsetDirectory with a leading backslash, for
						// example "\foo\inc".
						this.IncludePath.Add(@"\" + currPath + @"\inc");

					}
				}
			}

		}

		/// <summary>
		/// Need to createa dictionary of '{' '}' delimited strings that will be replaced by install instructions
		/// </summary>
		private Dictionary<string, string> MakeKeywords()
		{
			Dictionary<string, string> keywords = new Dictionary<string, string>();

			keywords.Add("{TESTSETDIR}", this.DirectoryPath);

			// Build the path to the .NET framework assemblies based on this PC
			string runtimeRootDirectory = RuntimeEnvironment.GetRuntimeDirectory();
			// Empty segments are dropped and every kept segment gets a trailing backslash, so
			// "C:\Windows\Microsoft.NET\Framework64\v4.0.30319\" becomes
			// "C:\Windows\Microsoft.NET\Framework\v4.0.30319\". This always points at the 32-bit
			// framework folder.
			string[] splitRuntimeRootDirectory = runtimeRootDirectory.Split('\\');
			string frameworkDirRelativePath = "";
			foreach (string s in splitRuntimeRootDirectory)
			{
				if (!s.Equals(""))
				{
					//This is done to fix a problem when the Win7 64 bit test machines stop working.
					if (s.Equals("Framework64"))
					{
						frameworkDirRelativePath = frameworkDirRelativePath + "Framework\\";
					}
					else
					{
						frameworkDirRelativePath = frameworkDirRelativePath + s + "\\";
					}
				}
			}
			keywords.Add("{RUNTIMEDIR}", frameworkDirRelativePath);

			return keywords;
		}


		public void MakeDefault()
		{
			System.Environment.SetEnvironmentVariable("BREWMP_TESTSET", this.DirectoryPath, EnvironmentVariableTarget.Machine);
		}

		public void Disable()
		{
			OnMessageAvailable("Removing BREWMP_TESTSET environment variable.");
			System.Environment.SetEnvironmentVariable("BREWMP_TESTSET", null, EnvironmentVariableTarget.Machine);
		}

		/// <summary>
		/// Clears the variables only when this test set is the default. It runs RemoveThisTest.exe
		/// silently and waits for it, then deletes the directory, ignoring any deletion error.
		/// </summary>
		public void Remove()
		{
			OnMessageAvailable(string.Format("Removing testset \"{0}\"", Name));

			if (IsDefault)
			{
				if(EnvironmentVariables.Count > 0)
				{
					foreach(string x in EnvironmentVariables.Keys)
					{
						System.Environment.SetEnvironmentVariable(x, null, EnvironmentVariableTarget.Machine);
					}
				}
				else
				{
					System.Environment.SetEnvironmentVariable("BREWMP_TESTSET", null, EnvironmentVariableTarget.Machine);
				}
			}

			string removePath = System.IO.Path.Combine(DirectoryPath, @"RemoveThisTest.exe");
			if (System.IO.File.Exists(removePath))
			{
				System.Diagnostics.ProcessStartInfo psi = new ProcessStartInfo(removePath);
				psi.Arguments = @"/S";
				using (System.Diagnostics.Process uninstallProcess = System.Diagnostics.Process.Start(psi))
				{
					uninstallProcess.WaitForExit();
				}
			}
			try
			{
				FileSystem.DeleteDirectory(DirectoryPath);
			}
			catch { }
		}

		/// <summary>
		/// Identity is the case-insensitive DirectoryPath; GetHashCode hashes it the same way.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is Testset)
			{
				Testset other = obj as Testset;
				string otherPath = other.DirectoryPath.ToLower();
				string thispath = DirectoryPath.ToLower();
				return otherPath.Equals(thispath);

			}
			return false;
		}

		public override int GetHashCode()
		{
			return DirectoryPath.ToLower().GetHashCode();
		}

		/// <summary>
		/// Joins the values of all matching nodes with newlines and returns 0. It returns -1 when
		/// there is no metadata, no match, or an invalid expression; in those cases returnValue is
		/// either unchanged or empty.
		/// </summary>
		public int QueryXPath(string xPath, ref string returnValue)
		{
			if (XPathNavigator != null)
			{
				try
				{
					returnValue = string.Empty;
					XPathNodeIterator nodeIterator = XPathNavigator.Select(xPath);
					if (nodeIterator.Count > 0)
					{
						while (nodeIterator.MoveNext())
						{
							if (returnValue != string.Empty)
								returnValue += "\n";
							returnValue += nodeIterator.Current.Value;
						}
						return 0;
					}
				}
				catch (Exception x)
				{
					System.Console.Write("Can't find XPath exception: " + x.Message);
				}
			}

			System.Console.WriteLine("Invalid XPath Query");
			return -1;
		}

		protected void OnMessageAvailable(string message)
		{
			EventHandler<GenericMessageEventArgs> temp = MessageAvailable;
			// if there are listeners, call them
			if (temp != null)
				temp(this, new GenericMessageEventArgs(message));

		}
		#endregion // Methods
	}
}
