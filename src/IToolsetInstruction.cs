using System;
using System.Collections.Generic;

namespace KitManagement.Core
{
	/// <summary>
	/// One instruction of a toolset component's Install, Uninstall or Check section.
	/// </summary>
	public interface IToolsetInstruction
	{
		string Name { get; }

		/// <summary>
		/// Runs the instruction with the given '{' '}' delimited keywords replaced.
		/// </summary>
		void Execute(Dictionary<string, string> keywords);
	}
}
