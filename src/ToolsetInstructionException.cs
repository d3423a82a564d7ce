using System;
using System.Collections.Generic;

namespace KitManagement.Core
{
	/// <summary>
	/// Thrown when a toolset instruction fails to run. Parameters names what the instruction
	/// worked on.
	/// </summary>
	public class ToolsetInstructionException : ApplicationException
	{
		#region Properties
		public Dictionary<string, string> Parameters { get; } = new Dictionary<string, string>();
		#endregion // Properties

		#region Constructor
		public ToolsetInstructionException(string message) : base(message)
		{
		}
		public ToolsetInstructionException(string message, Exception inner) : base(message, inner)
		{
		}
		#endregion // Constructor
	}
}
