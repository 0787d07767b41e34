using System;
using System.Text;
using Warehouse.Business;
using Warehouse.Business.Entities;

namespace Warehouse.Business {
	/// <summary>
	/// Random-link auth for the journal helpdesk view. The token is a
	/// 128-bit random secret, lowercase hex (32 chars), stored as a
	/// global ConfigEntry under user code -1. Possession of the URL is
	/// the access, so there is no default token and no fallback. The
	/// compare is constant-time so the gate leaks nothing via timing.
	/// </summary>
	public static class JournalHelpdeskLink {
		const string ConfigKey = "JournalHelpdeskToken";

		// Sentinel user code under which the token is stored.
		const long ConfigUserId = -1L;

		// Random bytes behind the hex token (128 bits).
		const int TokenBytes = 16;

		/// <summary>The current token, or empty when none generated yet.
		/// Never null.</summary>
		public static string Current() {
			// User code -1 makes the entry global rather than tied to one user.
			var e = ConfigEntry.GetByName(ConfigKey, ConfigUserId);
			// A missing entry and a null value both come back as empty, which Matches always
			// rejects.
			return e == null ? string.Empty : e.Value ?? string.Empty;
		}

		/// <summary>Current token, generating+storing one on first use.</summary>
		public static string GetOrCreate() {
			var current = Current();
			// An empty stored value counts as no token, so a new one is minted.
			return !string.IsNullOrEmpty(current) ? current : Reset();
		}

		/// <summary>Mint a fresh token, store it globally, and return
		/// it. The old one stops matching immediately (IsValid re-reads
		/// the stored token on every call).</summary>
		public static string Reset() {
			// 16 random bytes become 32 hex characters, lowercased to match the documented stored
			// form.
			var next = CryptoCompat.HexUpper(CryptoCompat.RandomBytes(TokenBytes)).ToLowerInvariant();
			ConfigEntry.SaveValue(ConfigKey, next, ConfigUserId);
			return next;
		}

		/// <summary>Does <paramref name="token"/> match the current stored
		/// token? False when none exists or when the token is empty.</summary>
		public static bool IsValid(string token) {
			return Matches(Current(), token);
		}

		// Constant-time compare; empty values never match.
		public static bool Matches(string expected, string given) {
			// Without this check two empty values would compare equal and open the gate.
			if (string.IsNullOrEmpty(expected) || string.IsNullOrEmpty(given)) {
				return false;
			}
			// Non-ASCII characters encode as '?'. The stored token is hex, so such input cannot
			// match it.
			var a = Encoding.ASCII.GetBytes(expected);
			var b = Encoding.ASCII.GetBytes(given);
			return CryptoCompat.FixedTimeEquals(a, b);
		}
	}
}
