/*
 * Data classes for custom sequence commands that WSApi.SequenceCmd wraps into a
 * "generate_sequance_custom" request. SeqCmdBase holds the timing and game fields both subclasses
 * share, and maps a GameType to its integer game code. GenSeqCustomCmd carries a fixed list of
 * sequence strings. GenSeqCustomCmdMult carries a multiplication topic mask plus two operands
 * taken from an operation list.
 */
using System;
using System.Collections.Generic;
using MelraRa.WebSocketHelper;
using System.Linq;

namespace Api
{
    public class GenSeqCustomCmd : SeqCmdBase
    {
        public string[] sequence;
        public bool teachServer = true;
    }

    public class GenSeqCustomCmdMult : SeqCmdBase
    {
        public int[] topic;
        public int abacus;
        public int factor;

        /// <summary>
        /// Sets the game code and builds a 10-slot mask: slot i is 1 when factors contains
        /// target[i]. For example, factors {3, 11} gives topic[1] = 1 and topic[8] = 1, and every
        /// other slot 0.
        /// </summary>
        internal void SetTopic(GameType gameType, int[] factors)
        {
            game = GetGameInt(gameType);
            topic = new int[10];
            var target = new int[] { 2, 3, 4, 5, 6, 7, 8, 9, 11, 12 };
            for (int i = 0; i < topic.Length; ++i)
                topic[i] = factors.Contains(target[i]) ? 1 : 0;
        }

        /// <summary>
        /// Expects at least two operations; the first becomes abacus and the second factor, and a
        /// shorter list throws.
        /// </summary>
        internal void Update(List<Types.Operation> multOperations)
        {
            abacus = multOperations[0].GetNumber();
            factor = multOperations[1].GetNumber();
        }
    }

    public class SeqCmdBase
    {
        public float time_hint;
        public float speed;
        public int game;
        public int count_type;

        /// <summary>
        /// Master, Ded and any type not listed map to 0, Flash to 1, FlashMinus to 2 and Mult to 3.
        /// </summary>
        public static int GetGameInt(GameType gameType)
        {
            switch (gameType)
            {
                case GameType.Master:
                    return 0;
                case GameType.Ded:
                    return 0;
                case GameType.Flash:
                    return 1;
                case GameType.FlashMinus:
                    return 2;
                case GameType.Mult:
                    return 3;
                default:
                    return 0;
            }
        }
    }
}
