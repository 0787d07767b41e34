using System;

namespace Warehouse.Business
{
	/// <summary>
	/// The buttons a message dialog shows; the named combinations are the sets the callers ask for.
	/// </summary>
	[Flags]
	public enum MessageButtons
	{
		None = 0,
		OK = 1,
		Ok = OK,
		Cancel = 2,
		Yes = 4,
		No = 8,
		Retry = 16,
		Ignore = 32,
		Abort = 64,
		Apply = 128,
		Close = 256,
		Help = 512,
		Copy = 1024,
		Delete = 2048,
		Reset = 4096,
		Restart = 8192,
		YesAndChoose = 16384,
		NoAndChoose = 32768,
		/// <summary>Not a button: a check box asking to remember the answer.</summary>
		Remember = 65536,
		DontAskAgain = Remember,
		OKCancel = OK | Cancel,
		OkCancel = OKCancel,
		OkCancelWarning = OKCancel,
		ConfirmCancel = OKCancel,
		YesNo = Yes | No,
		NoYes = YesNo,
		YesOrNo = YesNo,
		YesNoWarningDefaultYes = YesNo,
		YesNoCancel = Yes | No | Cancel,
		RetryCancel = Retry | Cancel,
		IgnoreCancel = Ignore | Cancel,
		CancelDelete = Cancel | Delete,
		CancelAndChoose = Cancel | YesAndChoose | NoAndChoose,
		/// <summary>The answers to a device error.</summary>
		Standard = Retry | Cancel,
		Criticals = Retry | Cancel,
		All = Retry | Ignore | Cancel,
		Any = All
	}
}
