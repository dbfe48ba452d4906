/*
 * Holds a fixed table that pairs each lowercase language key with another key whose text it
 * shares.
 */
using System.Collections.Generic;

namespace Utils.Localization
{
    class TempLangDuplicateFixes
    {
        /// <summary>
        /// Pairs may point both ways, as with nextgameshowtime and show_time_text, and several keys
        /// may share one target, such as userreservedstring.
        /// </summary>
        public static Dictionary<string, string> duplicateKeyMap = new Dictionary<string, string> {
            {"hintmessagefromteachertext", "messagefromteachertext"},
            {"hinthomeworktext", "homeworktext"},
            {"statfordaytext", "correct_message"},
            {"nextgameshowtime", "show_time_text"},
            {"userarchivedstring", "userreservedstring"},
            {"useronvacationstring", "userreservedstring"},
            {"statheadercapacitytext", "nextgamecapacity"},
            {"olympictimerstringtext", "nextgamespeed"},
            {"show_time_text", "nextgameshowtime"},
            {"statheaderactionstext", "nextgameactions"},
            {"statheaderexamplestext", "nextgametasks"},
            {"statheaderthemetext", "nextgametopic"},
            {"exitoffbuttontext", "exitbuttontext"},
            {"statheaderspeedtext", "nextgamespeed"},
            {"startpagehint2", "wifistep1"}
        };
    }
}
