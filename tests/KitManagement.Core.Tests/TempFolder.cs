using System;
using System.Diagnostics;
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

		/// <summary>
		/// Writes a shell script below the folder that records its arguments in a file beside the
		/// folder, gives it its run bit, and returns the path of the record.
		/// </summary>
		public string WriteRecordingScript(string relativePath)
		{
			string record = Path + ".args";
			string script = Write(relativePath, "#!/bin/sh\necho \"$@\" > '" + record + "'\n");
			Process.Start("chmod", "+x " + script).WaitForExit();
			return record;
		}

		public void Dispose()
		{
			if (Directory.Exists(Path))
			{
				Directory.Delete(Path, true);
			}
			File.Delete(Path + ".args");
		}
	}
}
