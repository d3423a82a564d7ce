using System;
using System.IO;

namespace KitManagement.Core.Tests
{
	/// <summary>
	/// A folder of a test's own under the temp folder, deleted with what it holds on Dispose.
	/// </summary>
	public sealed class TempFolder : IDisposable
	{
		public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "kmtest-" + Guid.NewGuid().ToString("N"));

		public TempFolder()
		{
			Directory.CreateDirectory(Path);
		}

		/// <summary>
		/// Writes a file below the folder, creating the folders it needs, and returns its path.
		/// </summary>
		public string Write(string relativePath, string text)
		{
			string file = System.IO.Path.Combine(Path, relativePath);
			Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
			File.WriteAllText(file, text);
			return file;
		}

		public void Dispose()
		{
			if (Directory.Exists(Path))
			{
				Directory.Delete(Path, true);
			}
		}
	}
}
