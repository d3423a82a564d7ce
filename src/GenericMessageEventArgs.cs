/*
 * Carries one optional text message to event handlers, set through either the constructor or the
 * property.
 */
using System;

namespace KitManagement.Core
{
	public class GenericMessageEventArgs : EventArgs
	{
		#region Properties
		public string Message
		{
			get;
			set;
		}
		#endregion

		#region Constructor
		public GenericMessageEventArgs()
		{
		}
		public GenericMessageEventArgs(string message)
		{
			this.Message = message;
		}
		#endregion // Constructor
	}
}
