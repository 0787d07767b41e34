using System;
using System.Collections.Generic;

namespace Warehouse.Business.Hr;

/// <summary>
/// The photo evidence of a punch, one per punch, kept for a limited number of days.
/// </summary>
public static class PunchPhoto
{
	/// <summary>The retention of a punch photo, in days.</summary>
	public const int RetentionDays = 45;

	/// <summary>The largest photo accepted, in bytes.</summary>
	public const int MaxBytes = 204800;

	/// <summary>
	/// Stores the photo for a punch and sweeps the ones past the retention window, both measured
	/// from the same server moment.
	/// </summary>
	public static void Save(long punchId, byte[] photo)
	{
		// The photo hangs off a stored punch, so it is saved only after Punch.Record has assigned
		// the id.
		if (punchId <= 0)
		{
			throw new InvalidOperationException("Punch photo without a punch id.");
		}
		// 204800 bytes is 200 KiB.
		if (photo is null || photo.Length == 0 || photo.Length > MaxBytes)
		{
			throw new InvalidOperationException("Punch photo empty or beyond the size cap.");
		}

		DateTime now = BusinessDomain.Now;
		// The cutoff is forty-five days before the same now that stamps the photo, so a new photo
		// never falls inside its own sweep.
		BusinessDomain.DataAccessProvider.AddHrPunchPhoto(punchId, photo, now, now.AddDays(-RetentionDays));
	}

	/// <summary>The photo for a punch, or null when there is none.</summary>
	public static byte[]? Get(long punchId)
	{
		return BusinessDomain.DataAccessProvider.GetHrPunchPhoto(punchId);
	}

	/// <summary>Punch ids in the inclusive range that still hold a photo.</summary>
	public static List<long> IdsWithPhoto(DateTime momentFrom, DateTime momentTo)
	{
		return BusinessDomain.DataAccessProvider.GetHrPunchIdsWithPhoto(momentFrom, momentTo);
	}
}
