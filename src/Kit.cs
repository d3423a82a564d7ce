using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using System.IO;

using Common.FileSystemUtilities;

namespace KitManagement.Core
{
	/// <summary>
	/// The kit type: LoadFrom returns an empty Kit, IsDefault is always false, and QueryXPath
	/// always returns -1.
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
			return false;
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
		/// <returns>A new kit</returns>
		public static Kit LoadFrom(string path)
		{
			Kit returnValue = new Kit();

			return returnValue;
		}

		private bool LoadMetaData(string path)
		{
			bool returnValue = false;

			_kitMetaData = new XPathDocument(path);
			return returnValue;
		}

		private void ScanForIncludePath()
		{
		}

		public void MakeDefault()
		{
		}

		public void Remove()
		{
		}

		/// <summary>
		/// Equality holds only against a Toolset, Platform or Testset with the same
		/// case-insensitive DirectoryPath, never against another Kit.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is Toolset)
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
			return DirectoryPath.GetHashCode();
		}

		public int QueryXPath(string xPath, ref string returnValue)
		{
			return -1;
		}
		#endregion // Methods
	}
}
