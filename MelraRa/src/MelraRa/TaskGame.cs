/*
 * Holds the settings for one game task: its sequence, timing, mode and test fields. The sequence
 * is either a ready GameSequence or is built from the string array and speed. startDelay is kept
 * in milliseconds and added to the current unix time by GetStartTime.
 */
using System.Collections.Generic;
using Api.Types;
using MelraRa.Utils;
using MelraRa.WebSocketHelper;

#nullable enable

namespace MelraRa
{
	public class TaskGame
	{
		public readonly          GameSequence rawSequence;
		public                   string[]?    sequence;
		public                   ushort       timeoutCheck;
		public                   int[]        timeoutsMultipliers;
		public                   ushort       timeoutHint;
		public                   bool         inString;
		public                   bool         inMind;
		public                   uint         testHash;
		public                   GameType     gameType;
		public                   int          abacus;
		public                   int          factor;
		public                   int          speed;
		public                   ulong        startDelay;
		internal                   TestTaskOptions options;

		public bool multiply => gameType == GameType.Mult;
		
		
		
		public TaskGame(GameSequence sequence, float startDelay) : this(startDelay)
		{
			rawSequence = sequence;
		}

		public TaskGame(float startDelay)
		{
			// Converts seconds to milliseconds, truncating: 1.5 gives 1500.
			this.startDelay = (ulong)(startDelay * 1000);
		}

		public TaskGame()
		{
		}

		public ulong GetStartTime()
		{
			return ESUtils.GetNowUnixTime() + startDelay;
		}

		public GameSequence GetSequence()
		{
			// A raw sequence given to the constructor wins over the string array.
			return rawSequence ?? new GameSequence(sequence, speed);
		}

		public List<string> GetSequenceStrings(int multIndex = -1)
		{
			var ls = GetSequence().GetSequenceStrings(inString);

			// A non-negative index returns only that entry; an index past the end throws
			// ArgumentOutOfRangeException.
			if (multIndex >= 0)
				return new List<string> { ls[multIndex] };

			return ls;
		}
	}
}
