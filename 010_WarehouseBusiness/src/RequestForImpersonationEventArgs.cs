using System;
using Warehouse.Business.Entities;

namespace Warehouse.Business
{
	/// <summary>
	/// A price rule asks for a user with more rights to confirm it: a handler identifies the user
	/// and tells whether one was found.
	/// </summary>
	public class RequestForImpersonationEventArgs : EventArgs
	{
		public User SelectedUser { get; set; }

		public bool Success { get; set; }
	}
}
