using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.XPath;
using Common.FileSystemUtilities;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace KitManagement.Core
{
	/// <summary>
	/// A toolset on disk, described by manifest.xml and made the default through BREWMP_TOOLSET.
	/// Its default components install on MakeDefault, and its optional components can be toggled by
	/// the user.
	/// </summary>
	public class Toolset
	{	
		#region Fields
		private XPathDocument _toolsetMetaData;
		List<ToolsetComponent> _defaultComponents = new List<ToolsetComponent>();
		List<ToolsetComponent> _optionalComponents = new List<ToolsetComponent>();
		List<ToolsetTool> _tools = new List<ToolsetTool>();
		#endregion // Fields

		#region Properties
		/// <summary>
		/// Root directory on disk for the Toolset
		/// </summary>
		public string DirectoryPath
		{
			get;
			private set;
		}
		/// <summary>
		/// Name of the Toolset
		/// </summary>
		public string Name
		{
			get;
			private set;
		}
		/// <summary>
		/// Version of this Toolset.
		/// </summary>
		public string Version
		{
			get;
			private set;
		}
		/// <summary>
		/// Revision for the Version of this Toolset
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
		/// Toolset Components that must be installed for the Toolset to work.  These Components
		/// are installed unconditionally when make default is run.
		/// </summary>
        public IEnumerable<ToolsetComponent> DefaultComponents
		{
			get
			{
				// Copies are returned so callers cannot change the component lists.
				return _defaultComponents.ToArray();
			}
		}
		/// <summary>
		/// Toolset Components that are optional.  These components can be enabled/disabled
		/// at the users disgression.  This requires this toolset to be the default toolset.
		/// </summary>
        public IEnumerable<ToolsetComponent> OptionalComponents
		{
			get
			{
				return _optionalComponents.ToArray();
			}
		}
		/// <summary>
		/// Toolset Tools are the tools delivered with this Toolset.
		/// </summary>
        public List<ToolsetTool> Tools
		{
			get { return _tools; }
		}
		/// <summary>
		/// An XPath Navigator for the Toolset Data
		/// </summary>
		public XPathNavigator XPathNavigator
		{
			get
			{
				if( _toolsetMetaData != null )
				{
					return _toolsetMetaData.CreateNavigator();
				}
				return null;
			}
		}
		
		/// <summary>
		/// The directory path on disk that is setup as BREWMP_TOOLSET
		/// </summary>
		public string ToolsetDirectory
		{
			get 
            { 
                // A BREWMP_PLATFORM template with {PLATFORM} replaced by DirectoryPath takes
                // precedence. Otherwise the directory is the "toolset" subfolder.
                if(EnvironmentVariables.Count > 0 && EnvironmentVariables.ContainsKey("BREWMP_PLATFORM"))
                    {

                        return EnvironmentVariables["BREWMP_PLATFORM"].Replace("{PLATFORM}", this.DirectoryPath);
                }
				else
				{
                    return System.IO.Path.Combine(this.DirectoryPath, "toolset");
                }
			}
		}
		
		/// <summary>
		/// A value indicating if this is the default Toolset.
		/// </summary>
		public bool IsDefault
		{
			get
			{
				// Figure out the current Toolset
				string toolsetDir = System.Environment.GetEnvironmentVariable("BREWMP_TOOLSET", EnvironmentVariableTarget.Machine);
				if (String.IsNullOrEmpty(toolsetDir))
				{
					return false;
				}
				try
				{
					DirectoryInfo currToolsetDir = new DirectoryInfo(toolsetDir);
					// The comparison is made against DirectoryPath, not ToolsetDirectory, because
					// that is what MakeDefault stores.
					DirectoryInfo myToolsetDir = new DirectoryInfo(this.DirectoryPath);
					if (currToolsetDir.FullName != myToolsetDir.FullName)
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

		#region Constructor
		public Toolset()
		{
		}
		#endregion // Constructor

		#region Methods
		/// <summary>
		/// Load the Toolset from the given directory.
		/// </summary>
		/// <param name="path">Root directory on disk for the Toolset</param>
		/// <returns>The Toolset at the given path - or null if the path is not valid</returns>
		public static Toolset LoadFrom( string path )
		{
			Toolset returnValue = new Toolset();
			
			if( !System.IO.Directory.Exists(path) )
			{
				// Can't include what doesn't exist
				return null;
			}
			returnValue.DirectoryPath = FileSystem.ResolvePath(path);
			System.IO.DirectoryInfo currDirInfo = new System.IO.DirectoryInfo(path);
			returnValue.Name = currDirInfo.Name;
			returnValue.EnvironmentVariables = new Dictionary<string, string>();
			returnValue.IncludePath = new List<string>();
			if( !returnValue.LoadMetaData( Path.Combine(path, "manifest.xml") ) )
			{
				returnValue = null;
			}

			return returnValue;
		}

		private bool LoadMetaData( string path )
		{
			bool returnValue = false;
			try
			{
				// A missing Toolset root element, or any exception, makes the load fail.
				// Components that have already been added remain in the lists.
				_toolsetMetaData = new XPathDocument(path);
				if( _toolsetMetaData != null)
				{
					XPathNavigator nav = _toolsetMetaData.CreateNavigator();
					XPathNavigator toolsetNav = nav.SelectSingleNode("Toolset");
					if (toolsetNav != null)
					{
						returnValue = true;

						// Name
						XPathNavigator nameNav = toolsetNav.SelectSingleNode("Name");
						if (nameNav != null)
						{
							Name = nameNav.Value;
						}
						// Version
						XPathNavigator versionNav = toolsetNav.SelectSingleNode("Version");
						if (versionNav != null)
						{
							Version = versionNav.Value;
						}
						// Revision
						XPathNavigator revNav = toolsetNav.SelectSingleNode("Revision");
						if (revNav != null)
						{
							Revision = revNav.Value;
						}

						// Components (required)
						foreach (XPathNavigator componentNav in toolsetNav.Select("Components/Component"))
						{
                            // A fresh keyword set is built for each component. It depends on
                            // DirectoryPath, which must already be set by LoadFrom.
                            Dictionary<string, string> keywords = MakeKeywords();
							ToolsetComponent actualComponent = ToolsetComponent.FromXml(componentNav, keywords);
							if (actualComponent != null)
							{
								if (actualComponent.IsDefault)
								{
									_defaultComponents.Add(actualComponent);
								}
								else
								{
									_optionalComponents.Add(actualComponent);
								}
							}
						}

						//Tools
						foreach (XPathNavigator toolNav in toolsetNav.Select("Tools/Tool"))
						{
							ToolsetTool tool = ToolsetTool.FromXml(toolNav);
							if (tool != null)
							{
								_tools.Add(tool);
							}
						}
						ScanForIncludePath();
					}
				}
			}
			catch
			{
				_toolsetMetaData = null;
				returnValue = false;
			}
			return returnValue;
		}

		/// <summary>
		/// Need to createa dictionary of '{' '}' delimited strings that will be replaced by install instructions
		/// </summary>
        private Dictionary<string, string> MakeKeywords()
		{
            Dictionary<string, string> keywords = new Dictionary<string, string>();

			keywords.Add("{TOOLSETDIR}", this.DirectoryPath);

			// Build the path to the .NET framework assemblies based on this PC
			string runtimeRootDirectory = RuntimeEnvironment.GetRuntimeDirectory();
			string[] splitRuntimeRootDirectory = runtimeRootDirectory.Split('\\');
			string frameworkDirRelativePath = "";
			foreach (string s in splitRuntimeRootDirectory)
			{
				if (!s.Equals(""))
				{
					//This is done to fix a problem when the Win8 64 bit
					//test machines stop working.
					if (s.Equals("Framework64"))
					{
						frameworkDirRelativePath = 
							frameworkDirRelativePath + "Framework\\";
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

		/// <summary>
		/// Scans the Toolset directory for all the dirs with an inc directory and adds that
		/// directory to the list of include directories
		/// </summary>
		private void ScanForIncludePath()
		{
			if (System.IO.Directory.Exists(this.ToolsetDirectory))
			{
				string[] dirs = System.IO.Directory.GetDirectories(this.ToolsetDirectory);

				foreach (string dir in dirs)
				{
					if (System.IO.Directory.Exists(dir + @"\inc"))
					{
						string currPath = FileSystem.MakePathRelative(this.ToolsetDirectory, dir);
						// Entries are relative to ToolsetDirectory with a leading backslash, for
						// example "\foo\inc".
						this.IncludePath.Add(@"\" + currPath + @"\inc");
					}
				}
			}
		}

		/// <summary>
		/// Sets this Toolset as the default.  This will set the appropriate environment 
		/// variabls and run an default install instructions.
		/// </summary>
		public void MakeDefault()
		{
			// The variable is set before the components install. If a component throws, the
			// toolset is still recorded as the default.
			System.Environment.SetEnvironmentVariable("BREWMP_TOOLSET", DirectoryPath, EnvironmentVariableTarget.Machine);
			foreach (var c in _defaultComponents)
			{
				c.Install();
			}
		}

		/// <summary>
		/// Undo the installation of default and optional components.
		/// </summary>
		public void Disable()
		{
			// Run the uninstall install instructions on optional components first
			// Don't uninstall them if they are not installed or if they cannot be uninstalled
			foreach (ToolsetComponent c in _optionalComponents)
			{
				// Optional components are uninstalled first, and only those reported as installed
				// and uninstallable. Default components are always uninstalled, and BREWMP_TOOLSET
				// is cleared last when this toolset is the default.
				if (c.IsInstalled == true && c.CanUninstall)
				{
					c.UnInstall();
				}
			}
			// Run the uninstall install instrucitons on default components
			foreach(var c in _defaultComponents)
			{
				c.UnInstall();
			}

			// Remove environment variables, only when they belong to this toolset
			if (IsDefault)
			{
				System.Environment.SetEnvironmentVariable("BREWMP_TOOLSET", null, EnvironmentVariableTarget.Machine);
			}
		}

		/// <summary>
		/// Delete this Toolset from disk.
		/// </summary>
		public void Remove()
		{
			// Disable runs unconditionally; it clears BREWMP_TOOLSET only when this toolset is the default.
			Disable();
			string removePath = System.IO.Path.Combine(DirectoryPath, @"RemoveThisToolset.exe" );
			if (File.Exists(removePath))
			{
				System.Diagnostics.ProcessStartInfo psi = new ProcessStartInfo(removePath);
				psi.Arguments = @"/S";
				using (Process uninstallProcess = Process.Start(psi))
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

		public override bool Equals(object obj)
		{
			if (obj is Toolset)
			{
				Toolset other = obj as Toolset;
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
					Console.Write("Can't find XPath exception: " + x.Message);
				}
			}

			System.Console.WriteLine("Invalid XPath Query");
			return -1;
		}

		#endregion // Methods
	}
}
