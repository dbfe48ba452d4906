/*
 * Records one test-game step: its target number, time value, position in a lesson, the numbers
 * entered, and the timestamps that give the correct-answer time. GetCorrectTime turns the start
 * and last-correct stamps into an elapsed value capped by correctTime, and GetCorrect counts any
 * positive result as a correct step.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MelraRa.TestGame
{
    [System.Serializable]
    public class GameStep
    {
        /// <summary>
        /// Filled by AddNumber in call order; duplicates are kept.
        /// </summary>
        internal List<int> numbers = new List<int>();

        public uint tgtNumber;
        public ushort time;
        public int lessonStateIndex;
        public int inLessonIndex;
        public bool isFirstStep;
        public bool isLastStep;

        internal int forceStep = 0;
        internal bool correct;
            
        internal ulong correctMatchTime;
        public int correctTime;
        internal int answerTime;
        internal int changedCount;
        internal ulong startStepTime;
        internal ulong lastCorrectTime;
        internal bool afterAllowedHints = true;

        /// <summary>
        /// Elapsed time from step start to last correct answer, capped by a positive correctTime:
        /// start 1000 and last 4500 give 3500, or 3000 when correctTime is 3000. If either stamp is
        /// 0 or last is not after start, correctTime is returned unchanged.
        /// </summary>
        public float GetCorrectTime()
        {
            if (lastCorrectTime > 0
                && startStepTime > 0
                && lastCorrectTime > startStepTime)
            {
                float time = (float)(lastCorrectTime - startStepTime);
                if (correctTime > 0 && time > correctTime)
                {
                    return correctTime;
                }
                return time;
            }
            return correctTime;
        }

        /// <summary>
        /// True only for a positive time, so a step with no stamps and correctTime 0 counts as
        /// wrong.
        /// </summary>
        public bool GetCorrect()
        {
            return GetCorrectTime() > 0;
        }

        public GameStep()
        {

        }

        public GameStep(uint tgtNumber, ushort time)
        {
            this.tgtNumber = tgtNumber;
            this.time = time;
        }

        /// <summary>
        /// The int casts are not range-checked in C#'s default unchecked context, so a time of
        /// 70000 would be stored as 4464.
        /// </summary>
        public GameStep(int tgtNumber, int time, int lessonStateIndex, int inLessonIndex, bool isStart, bool isEnd)
            : this((uint)tgtNumber, (ushort)time)
        {
            this.lessonStateIndex = lessonStateIndex;
            this.inLessonIndex = inLessonIndex;
            this.isFirstStep = isStart;
            this.isLastStep = isEnd;
        }
        internal void AddNumber(int number)
        {
            numbers.Add(number);
        }
    }
}
