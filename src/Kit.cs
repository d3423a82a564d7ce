using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using System.IO;

using Common.FileSystemUtilities;

namespace KitManagement.Core
{
	/// <summary>
	/// A kit on disk, described by manifest.xml and made the default through the machine-level
	/// BREWMP_KIT variable.
	/// </summary>
	public class Kit
	{
		#region Fields
		private XPathDocument _kitMetaData;
		#endregion // Fields

		#region Properties
		/// <summary>
		/// Root directory on disk for the kit
		/// </summary>
		public string DirectoryPath
		{
			get;
			private set;
		}
		/// <summary>
		/// Name of the kit
		/// </summary>
		public string Name
		{
			get;
			private set;
		}
		/// <summary>
		/// Version of this kit.
		/// </summary>
		public string Version
		{
			get;
			private set;
		}
		/// <summary>
		/// Revision for the Version of this kit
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
		/// An XPath Navigator for the Kit Data
		/// </summary>
		public XPathNavigator XPathNavigator
		{
			get
			{
				if (_kitMetaData != null)
				{
					return _kitMetaData.CreateNavigator();
				}
				return null;
			}
		}
		/// <summary>
		/// The directory path on disk that is setup as BREWMP_KIT
		/// </summary>
		public string KitDirectory
		{
			get
			{
                // A BREWMP_KIT entry is a template with {KIT} replaced by DirectoryPath. Otherwise
                // the directory is the "kit" subfolder.
                if (EnvironmentVariables.Count > 0 && EnvironmentVariables.ContainsKey("BREWMP_KIT"))
                {
                    return EnvironmentVariables["BREWMP_KIT"].Replace("{KIT}", this.DirectoryPath);
                }
                else
                {
                    return System.IO.Path.Combine(this.DirectoryPath, "kit");
				} 
			}
		}

		/// <summary>
		/// A value indicating if this is the default kit.
		/// </summary>
		public bool IsDefault()
		{
			// Figure out the current kit
			string kitDir = System.Environment.GetEnvironmentVariable("BREWMP_KIT", EnvironmentVariableTarget.Machine);
			if (String.IsNullOrEmpty(kitDir))
			{
				return false;
			}
			try
			{
				DirectoryInfo currKitDir = new DirectoryInfo(kitDir);
				DirectoryInfo myKitDir = new DirectoryInfo(this.KitDirectory);
				if (currKitDir.FullName != myKitDir.FullName)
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

		#endregion // Properties


		#region Constructor
		public Kit()
		{
		}
		#endregion // Constructor

		#region Methods
		/// <summary>
		/// Load the kit from the given directory.
		/// </summary>
		/// <param name="path">Root directory on disk for the kit</param>
		/// <returns>The kit at the given path - or null if the path is not valid</returns>
		public static Kit LoadFrom(string path)
		{
			Kit returnValue = new Kit();

			if (!System.IO.Directory.Exists(path))
			{
				// Can't include what doesn't exist
				return null;
			}
			returnValue.DirectoryPath = FileSystem.ResolvePath(path);
			System.IO.DirectoryInfo currDirInfo = new System.IO.DirectoryInfo(path);
			returnValue.Name = currDirInfo.Name;
			returnValue.EnvironmentVariables = new Dictionary<string, string>();
			returnValue.IncludePath = new List<string>();
			if (!returnValue.LoadMetaData(Path.Combine(path, "manifest.xml")))
			{
				returnValue = null;
			}

			return returnValue;
		}

		private bool LoadMetaData(string path)
		{
			bool returnValue = false;

			try
			{
				// A missing Kit root element, or any exception, makes the load fail.
				_kitMetaData = new XPathDocument(path);
				XPathNavigator kitNav = _kitMetaData.CreateNavigator().SelectSingleNode("Kit");
				if (kitNav != null)
				{
					returnValue = true;

					XPathNavigator nameNav = kitNav.SelectSingleNode("Name");
					if (nameNav != null)
					{
						Name = nameNav.Value;
					}
					XPathNavigator versionNav = kitNav.SelectSingleNode("Version");
					if (versionNav != null)
					{
						Version = versionNav.Value;
					}
					XPathNavigator revNav = kitNav.SelectSingleNode("Revision");
					if (revNav != null)
					{
						Revision = revNav.Value;
					}
					ScanForIncludePath();
				}
			}
			catch
			{
				_kitMetaData = null;
				returnValue = false;
			}
			return returnValue;
		}

		/// <summary>
		/// Scans the kit directory for all the dirs with an inc directory and adds that directory
		/// to the list of include directories
		/// </summary>
		private void ScanForIncludePath()
		{
			if (System.IO.Directory.Exists(this.KitDirectory))
			{
				string[] dirs = System.IO.Directory.GetDirectories(this.KitDirectory);

				foreach (string dir in dirs)
				{
					if (System.IO.Directory.Exists(dir + @"\inc"))
					{
						string currPath = FileSystem.MakePathRelative(this.KitDirectory, dir);
						// Entries are relative to KitDirectory with a leading backslash, for
						// example "\foo\inc".
						this.IncludePath.Add(@"\" + currPath + @"\inc");
					}
				}
			}
		}

		public void MakeDefault()
		{
			System.Environment.SetEnvironmentVariable("BREWMP_KIT", this.KitDirectory, EnvironmentVariableTarget.Machine);
		}

		/// <summary>
		/// Clears BREWMP_KIT only when this kit is the default, then deletes the directory,
		/// ignoring any deletion error.
		/// </summary>
		public void Remove()
		{
			if (IsDefault())
			{
				System.Environment.SetEnvironmentVariable("BREWMP_KIT", null, EnvironmentVariableTarget.Machine);
			}
			try
			{
				FileSystem.DeleteDirectory(DirectoryPath);
			}
			catch { }
		}

		/// <summary>
		/// Equality holds against a Kit, Toolset, Platform or Testset with the same
		/// case-insensitive DirectoryPath.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is Kit)
			{
				Kit other = obj as Kit;
				string otherPath = other.DirectoryPath.ToLower();
				string thispath = this.DirectoryPath.ToLower();
				return otherPath.Equals(thispath);
			}
			else if (obj is Toolset)
			{
				Toolset other = obj as Toolset;
                string otherPath = other.DirectoryPath.ToLower();
                string thispath = this.DirectoryPath.ToLower();
                return otherPath.Equals(thispath);
            }
            else if (obj is Platform)
            {
                Platform other = obj as Platform;
                string otherPath = other.DirectoryPath.ToLower();
                string thispath = this.DirectoryPath.ToLower();
                return otherPath.Equals(thispath);
            }
            else if (obj is Testset)
            {
                Testset other = obj as Testset;
				string otherPath = other.DirectoryPath.ToLower();
				string thispath = this.DirectoryPath.ToLower();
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
