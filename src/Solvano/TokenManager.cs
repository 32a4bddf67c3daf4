using System.Collections.Concurrent;
using System.Security.Cryptography;

namespace VALVAVO.Solvano
{
	/// <summary>
	/// Bearer tokens handed out by Login and RenewToken, kept in memory with their owner and expiry.
	/// </summary>
	static class TokenManager
	{
		private static readonly ConcurrentDictionary<string, (string owner, DateTime expires)> tokens = new();

		/// <summary>
		/// A new random token for owner, valid for Globals.GetTokenExpiration() minutes.
		/// </summary>
		public static string GenerateToken(string owner)
		{
			string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
			tokens[token] = (owner, DateTime.UtcNow.AddMinutes(Globals.GetTokenExpiration()));
			return token;
		}

		/// <summary>
		/// The owner of a valid token; null for an empty, unknown, revoked or expired one.
		/// </summary>
		public static string? ValidateToken(string token)
		{
			if (string.IsNullOrEmpty(token) || !tokens.TryGetValue(token, out var entry))
				return null;
			if (DateTime.UtcNow < entry.expires)
				return entry.owner;
			tokens.TryRemove(token, out _);
			return null;
		}

		public static void RevokeToken(string token)
		{
			tokens.TryRemove(token, out _);
		}
	}
}
