/*
 * Event data carrying a message, its ErrorSeverity and an OnMainThread flag, all fixed at
 * construction because the setters are private.
 */
using System;
using Warehouse.Data;
namespace Warehouse.Business.Operations
{ 
	public class MessageEventArgs: EventArgs
	{
		public string Message { get; private set; }
		public ErrorSeverity ErrorSeverity { get; private set; }
		public bool OnMainThread { get; private set; }

		/// <summary>
		/// Chains to the three-argument constructor with onMainThread set to true.
		/// </summary>
		public MessageEventArgs (string message, ErrorSeverity errorSeverity) : this (message, errorSeverity, true)
		{
		}

        public MessageEventArgs(string message, ErrorSeverity errorSeverity, bool onMainThread)
        {
            Message = message;
            ErrorSeverity = errorSeverity;
            OnMainThread = onMainThread;
        }
	}
}
