using System;
using System.Globalization;
using System.Security.Cryptography;
using UnityEngine;

namespace MelraRa.WebSocketHelper
{
	/// <summary>
	/// Device-generated token that identifies the current class session.
	///
	/// The token is persisted per-device with a 4-hour idle timeout: a restart
	/// within that window reuses the same token; a longer gap forces a fresh
	/// session. Token 0 is never generated here.
	/// </summary>
	internal static class ClassSessionToken
	{
		/// <summary>
		/// Idle timeout in minutes. A gap longer than this generates a new token.
		/// </summary>
		internal const int ClassSessionIdleTimeoutMinutes = 240;

		/// <summary>
		/// The stored format is "v1:{token}:{ticks}"; a value in any other shape is treated as
		/// absent.
		/// </summary>
		private const string PrefsKey = "ES_ClassSession";
		/// <summary>
		/// Limits PlayerPrefs writes during frequent activity to about one per minute.
		/// </summary>
		private const float PersistThrottleSec = 60f;

		private static uint _token;
		private static bool _loaded;
		private static float _lastPersistRt;

		/// <summary>
		/// Returns the current session token, generating one if absent or expired.
		/// </summary>
		internal static uint Value
		{
			get
			{
				EnsureLoaded();
				return _token;
			}
		}

		/// <summary>
		/// Refreshes the last-activity timestamp. Throttled to at most one PlayerPrefs
		/// write per <see cref="PersistThrottleSec"/> seconds.
		/// </summary>
		internal static void TouchActivity()
		{
			// Activity before the first Value read is ignored, so that a stale token is not
			// refreshed without being checked.
			if (!_loaded)
			{
				return;
			}
			if (Time.realtimeSinceStartup - _lastPersistRt < PersistThrottleSec)
			{
				return;
			}
			Persist();
		}

		private static void EnsureLoaded()
		{
			if (_loaded)
			{
				return;
			}

			// Format: "v1:{token}:{lastActivityUtcTicks}"
			var raw = PlayerPrefs.GetString(PrefsKey, string.Empty).Split(':');
			// A zero token, a negative number or a sign fails the parse and forces a new token.
			if (raw.Length == 3 && raw[0] == "v1"
				&& uint.TryParse(raw[1], NumberStyles.None, CultureInfo.InvariantCulture, out var prev)
				&& prev != 0
				&& long.TryParse(raw[2], NumberStyles.None, CultureInfo.InvariantCulture, out var ticks))
			{
				// A stored time in the future clamps to zero elapsed, so the session is kept. For
				// example, a gap of 3 hours (180 min) keeps the token, while 5 hours (300 min)
				// replaces it.
				var elapsed = TimeSpan.FromTicks(Math.Max(0, UtcNowTicksProvider() - ticks));
				if (elapsed.TotalMinutes <= ClassSessionIdleTimeoutMinutes)
				{
					_token = prev;
					_loaded = true;
					// Reusing a token also resets the idle timer right away.
					Persist();
					return;
				}
			}

			_token = TokenSource();
			_loaded = true;
			Persist();
		}

		private static void Persist()
		{
			PlayerPrefs.SetString(PrefsKey,
				"v1:" + _token.ToString(CultureInfo.InvariantCulture) + ":" +
				UtcNowTicksProvider().ToString(CultureInfo.InvariantCulture));
			PlayerPrefs.Save();
			_lastPersistRt = Time.realtimeSinceStartup;
		}

		private static uint NewToken()
		{
			using (var rng = RandomNumberGenerator.Create())
			{
				var buf = new byte[4];
				uint t;
				do
				{
					rng.GetBytes(buf);
					t = BitConverter.ToUInt32(buf, 0);
				} while (t == 0);
				return t;
			}
		}

		/// <summary>
		/// Clears in-memory state; for tests only.
		/// </summary>
		internal static void ResetForTests()
		{
			_loaded = false;
			_token = 0;
			_lastPersistRt = 0f;
		}

		internal static Func<long> UtcNowTicksProvider = () => DateTime.UtcNow.Ticks;

		/// <summary>
		/// Indirected for tests; production uses <see cref="NewToken"/>.
		/// </summary>
		internal static Func<uint> TokenSource = NewToken;
	}
}
