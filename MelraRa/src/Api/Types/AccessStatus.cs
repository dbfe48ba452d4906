/*
 * Stores a status flag, a topic code and a digit count, and converts between short topic codes and
 * integer topic ids. GetOldTopic reads a code's letter prefix and numeric suffix, TopicIdToNew
 * searches the example keys for a code with the wanted id, and OldMultTopicToNormal maps an id
 * from the "M" range back to a position in multTopics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Saves;
using UnityEngine;

namespace Api.Types
{
    public class AccessStatus
    {
        public bool status;
        public string game_topic;
        public int digits;

        private static List<int> multTopics = new List<int> { 2, 11, 12, 5, 6, 7, 9, 8, 4, 3 };

        // Возвращает ID старой темы, основываясь на новом формате
        // Пример: "S6" -> 4
        public static int GetOldTopic(string topic)
        {
            int level;
            int oldTopicId = 0;

            // FB is tested before F and B, so "FB3" gives 15 + 3 = 18 instead of reaching the F
            // branch, where the suffix "B3" would fail to parse.
            if (topic.StartsWith("FB"))
            {
                level = GetLevel(topic, "FB");
                oldTopicId = 15 + level;
            }
            else if (topic.StartsWith("S"))
            {
                level = GetLevel(topic, "S");
                oldTopicId = level - 2;
            }
            else if (topic.StartsWith("F"))
            {
                // Stripping "B" removes one character, the same as "F" would, so "F7" gives 21 - 7
                // = 14.
                level = GetLevel(topic, "B");
                oldTopicId = 21 - level;
            }
            else if (topic.StartsWith("B"))
            {
                level = GetLevel(topic, "B");
                oldTopicId = 12 - level;
            }
            else if (topic.StartsWith("M"))
            {
                level = GetLevel(topic, "M");
                // For example "M5": 5 sits at index 3, giving 56; a number not in the list gives
                // index -1 and so 52.
                var index = multTopics.IndexOf(level);
                oldTopicId = 53 + index;
            }

            // Negative results, such as "S1" giving -1, come back as 0, as do codes with no known
            // prefix; a suffix that is not a number makes Int32.Parse throw.
            if (oldTopicId >= 0)
            {
                return oldTopicId;
            }

            return 0;
        }

        // Конвертирует id множ. движения в id из формата ТМ
        public static int OldMultTopicToNormal(int maxTopicId)
        {
            var num = maxTopicId - 53;
            if (num < 0)
            {
                num = 0;
            }

            // Ids below 61 look up num + 2 and later ones num + 3, so 56 gives num 3, finds 5 at
            // index 3 and returns 3; when the lookup misses, num is returned unchanged.
            var move = multTopics.IndexOf(num + (num >= 8 ? 3 : 2));
            if (move >= 0)
            {
                num = move;
            }

            return num;
        }

        public static string OldTopicToNew(GameType type, Topic topic)
        {
            SorobanUtility.GetTopicShortName(type, topic.data, out var res);
            return res;
        }

        public static string TopicIdToNew(int topicId)
        {
            // The first key is skipped; with no match the last remaining key is returned, and Last
            // throws if none remain.
            var topics = SorobanUtility.allowedExamples.Keys.Skip(1);
            foreach (var topic in topics)
            {
                if (GetOldTopic(topic) == topicId)
                {
                    return topic;
                }
            }

            return topics.Last();
        }

        public int GetOldTopic()
        {
            return GetOldTopic(this.game_topic);
        }

        private static int GetLevel(string topic, string topicLevel)
        {
            return Int32.Parse(topic.Substring(topicLevel.Length));
        }
    }
}
