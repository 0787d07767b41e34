using System;

/// <summary>A request to an outside service that failed; the loyalty sync throws it to end its pass and try again later.</summary>
internal class CommandExceptionBase : Exception
{
	public CommandExceptionBase(string message) : base(message)
	{
	}
}
