using System;

namespace KitManagement.Core
{
	/// <summary>
	/// A platform on disk, known by its root directory.
	/// </summary>
	public class Platform
	{
		#region Properties
		/// <summary>
		/// Root directory on disk for the platform
		/// </summary>
		public string DirectoryPath { get; set; }
		#endregion // Properties
	}
}
