using System;
using System.Collections.Generic;

using Warehouse.Data;

namespace Warehouse.Business.Hr;

/// <summary>
/// An employee's PIN — the second factor of the kiosk badge. A badge code is resolved first and
/// only then are the digits checked. The hash is PBKDF2-SHA256 with a per-PIN random salt;
/// the plaintext is never stored.
/// </summary>
public static class EmployeePin
{
	/// <summary>
	/// The iteration count is written into each hash, so changing it leaves PINs already stored
	/// verifiable.
	/// </summary>
	private const int Iterations = 100_000;

	private const int SaltSize = 16;
	private const int HashSize = 32;

	/// <summary>Enrolls the PIN for an employee; null or empty clears it.</summary>
	public static void Set(long employeeId, string? pin)
	{
		// Null clears the PIN, and the employee then fails every Verify.
		BusinessDomain.DataAccessProvider.SetHrEmployeePinHash(employeeId, string.IsNullOrEmpty(pin) ? null : Hash(pin));
	}

	/// <summary>The employee ids holding a PIN.</summary>
	public static List<long> GetEmployeeIdsWithPin()
	{
		return BusinessDomain.DataAccessProvider.GetHrEmployeeIdsWithPin();
	}

	/// <summary>
	/// Resolves a badge code and checks its PIN. True, with the employee's id and full name, only
	/// when the code maps to an employee who holds a PIN and the digits match; every other case
	/// is the same false.
	/// </summary>
	public static bool Verify(string code, string pin, out long employeeId, out string? fullName)
	{
		employeeId = 0;
		fullName = null;
		// Leading and trailing blanks in the code are ignored; the PIN is taken as typed.
		if (string.IsNullOrWhiteSpace(code) || string.IsNullOrEmpty(pin))
		{
			return false;
		}

		ObjectsContainer<long, string, string, string?>? found = BusinessDomain.DataAccessProvider.GetHrEmployeePinDataByCode(code.Trim());
		// An employee without a PIN fails the same way as an unknown code.
		if (found is null || string.IsNullOrEmpty(found.Value4))
		{
			return false;
		}
		if (!VerifyHash(pin, found.Value4))
		{
			return false;
		}

		employeeId = found.Value1;
		// Trim removes the separator when either name part is empty.
		fullName = string.Join(" ", found.Value2, found.Value3).Trim(); // "firstName lastName"
		return true;
	}

	/// <summary>iterations.saltBase64.hashBase64</summary>
	private static string Hash(string pin)
	{
		byte[] salt = CryptoCompat.RandomBytes(SaltSize);
		byte[] hash = CryptoCompat.Pbkdf2Sha256(pin, salt, Iterations, HashSize);
		return string.Join(".", Iterations.ToString(), Convert.ToBase64String(salt), Convert.ToBase64String(hash));
	}

	private static bool VerifyHash(string pin, string stored)
	{
		// The parts follow the format Hash writes: iterations, salt and hash.
		string[] parts = stored.Split('.');
		if (parts.Length != 3 || !int.TryParse(parts[0], out int iterations))
		{
			return false;
		}
		byte[] salt;
		byte[] expected;
		try
		{
			salt = Convert.FromBase64String(parts[1]);
			expected = Convert.FromBase64String(parts[2]);
		}
		catch (FormatException)
		{
			return false;
		}
		// The derived length follows the stored hash, and the comparison takes the same time
		// whichever bytes differ.
		return CryptoCompat.FixedTimeEquals(CryptoCompat.Pbkdf2Sha256(pin, salt, iterations, expected.Length), expected);
	}
}
