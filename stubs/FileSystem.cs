// Stand-in for the Common.FileSystemUtilities library, which is not to be had here: a small
// working replacement with only the members that KitManagement.Core calls.
using System;
using System.IO;

namespace Common.FileSystemUtilities
{
	public static class FileSystem
	{
		/// <summary>
		/// The full path of the given path.
		/// </summary>
		public static string ResolvePath(string path)
		{
			return Path.GetFullPath(path);
		}

		/// <summary>
		/// The path of a file or folder below basePath, relative to it, with no leading separator.
		/// A path outside basePath is returned in full.
		/// </summary>
		public static string MakePathRelative(string basePath, string path)
		{
			string fullBase = ResolvePath(basePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string fullPath = ResolvePath(path);
			if (fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase))
			{
				return fullPath.Substring(fullBase.Length);
			}
			return fullPath;
		}

		/// <summary>
		/// Deletes the folder and all it holds.
		/// </summary>
		public static void DeleteDirectory(string path)
		{
			Directory.Delete(path, true);
		}
	}
}
