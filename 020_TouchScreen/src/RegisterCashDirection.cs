using System;

/// <summary>Whether a register cash button puts cash into the drawer, takes it out, or offers both.</summary>
[Flags]
public enum RegisterCashDirection
{
	Deposit = 1,
	Withdrawal = 2
}
