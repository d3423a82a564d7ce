using System;
using KitManagement.Core;

namespace KitManagement.Example
{
	/// <summary>
	/// Loads the toolset in the folder given as the argument and shows it; makes it the default
	/// with its optional components installed, then disables it, showing its components each time.
	/// </summary>
	class Program
	{
		static int Main(string[] args)
		{
			string folder = args.Length > 0 ? args[0] : "";
			Toolset toolset = Toolset.LoadFrom(folder);
			if (toolset == null)
			{
				Console.WriteLine("No toolset in \"{0}\".", folder);
				return 1;
			}

			Console.WriteLine("Toolset {0}, version {1}, revision {2}", toolset.Name, toolset.Version, toolset.Revision);
			PrintComponents(toolset);
			foreach (ToolsetTool tool in toolset.Tools)
			{
				Console.WriteLine("  tool      {0}: {1}", tool.Name, tool.Path);
			}

			Console.WriteLine("Making it the default and installing its optional components:");
			toolset.MakeDefault();
			foreach (ToolsetComponent component in toolset.OptionalComponents)
			{
				component.Install();
			}
			PrintComponents(toolset);

			Console.WriteLine("Disabling it:");
			toolset.Disable();
			PrintComponents(toolset);
			return 0;
		}

		static void PrintComponents(Toolset toolset)
		{
			foreach (ToolsetComponent component in toolset.DefaultComponents)
			{
				Console.WriteLine("  default   {0}: installed {1}", component.Name, component.IsInstalled);
			}
			foreach (ToolsetComponent component in toolset.OptionalComponents)
			{
				Console.WriteLine("  optional  {0}: installed {1}", component.Name, component.IsInstalled);
			}
		}
	}
}
