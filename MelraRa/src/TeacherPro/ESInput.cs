using Api.Types;
using JetBrains.Annotations;
using MelraRa;
using MelraRa.Utils;

namespace TeacherPro
{
    /// <summary>
    /// Builds the task that the lesson sends to the abacuses from the teacher's settings.
    /// </summary>
    public class ESInput : Singleton<ESInput>
    {
        /// <summary>
        /// startDelay in seconds; speed and hint in milliseconds. A multiplication round brings its
        /// own sequence, any other game the server's strings ("+5", "-3", ...).
        /// </summary>
        public TaskGame CreateTask(GameType gameType, float startDelay, float speed, float hint, bool inString,
            bool inMind, [CanBeNull] SequenceResponse sequenceResponse, [CanBeNull] GameSequence multSequence)
        {
            var game = multSequence != null
                ? new TaskGame(multSequence, startDelay)
                : new TaskGame(startDelay) { sequence = sequenceResponse?.sequence };

            game.gameType = gameType;
            game.speed = (int) speed;
            game.timeoutCheck = (ushort) speed;
            game.timeoutHint = (ushort) hint;
            game.timeoutsMultipliers = new[] {1};
            game.inString = inString;
            game.inMind = inMind;
            // A new hash per task, so device replies to an earlier example fail LessonManager.CheckHash.
            game.testHash = ESUtils.GetHash();
            return game;
        }
    }
}
