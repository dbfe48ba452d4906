/*
 * Keeps a lazily loaded GameTypesSaves for the current user, adds single or multiplayer statistics
 * to it and saves after each write, and answers per-game-type queries. Every public call passes
 * through InitSave, which loads the save on first use and prunes entries older than a week. Reset
 * drops the cached save, so the next call loads it again using the SaveManager names current at
 * that time.
 */
using System;
using Saves;
using UnityEngine;

namespace Utils
{
    public static class StatManager
    {
        static GameTypesSaves _stat;

        public static void WriteStat(StatisticsRequest statReq)
        {
            InitSave();
            _stat.Add(statReq, null);
            if (!_stat.Save())
            {
                DebugEx.LogWarning("Failed to save stats");
            }
        }

        public static void WriteStat(MultStatisticsRequest statReq)
        {
            InitSave();
            _stat.Add(null, statReq);
            if (!_stat.Save())
            {
                DebugEx.LogWarning("Failed to save mult stats");
            }
        }

        public static StatResponse GetStat(GameType gameType)
        {
            InitSave();
            return _stat.GetStat(gameType);
        }

        public static void Reset()
        {
            _stat = null;
        }

        static void InitSave()
        {
            if (_stat == null)
            {
                var saveFileName = "Games_" + SaveManager.UserName;
                // The save key is built from SaveName and the file name from UserName; the third
                // argument is the inverse of DevConfig.TestSaves.
                _stat = SaveManager.CreateSave<GameTypesSaves>("Games_" + SaveManager.SaveName, saveFileName, !DevConfig.TestSaves);

                CleanSaves();
            }
        }

        /// <summary>
        /// The cutoff is now minus 7 days in Unix milliseconds. Each entry's second string holds
        /// its timestamp in the same unit, and entries before the cutoff are removed. Pruning runs
        /// only when the save is first loaded.
        /// </summary>
        static void CleanSaves()
        {
            long ms;
            {
                var now = DateTime.UtcNow;
                now = now.AddDays(-7);

                ms = (long)now.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds;
            }

            if (_stat.stat == null)
            {
                return;
            }

            foreach (var gameType in _stat.stat)
            {
                // Walks backwards so that RemoveAt cannot shift entries not yet visited and cause
                // one to be skipped.
                for (int i = gameType.Value.Count-1; i >= 0; i--)
                {
                    var item = gameType.Value[i];
                    double timeStamp = double.Parse(item[1]);
                    if (ms > timeStamp)
                    {
                        gameType.Value.RemoveAt(i);
                    }
                }
            }
        }
    }
}
