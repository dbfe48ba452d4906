/*
 * String and sequence helpers for logs and UI text: rich-text wrappers (color, size, arbitrary
 * tags) and tag stripping, number formatting, padding, JSON and Base64 conversion, and separator
 * insertion. The color helpers can be limited to the editor, so player builds get plain text;
 * LogHelper uses AddColorTag and StripTags to mark editor log lines and to clean them before
 * writing to disk.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using MelraRa.Utils;
using UnityEngine;

namespace Utils
{
    public static class StringEx
    {
        public static string ToStringWithDecimalDigits(this float value, int number)
        {
            // Formats with fixed digits, then strips trailing zeros: 2.50 with 2 digits gives
            // "2.5", and 3.00 gives "3" with the dot removed too.
            string formatted = string.Format(string.Format("{{0:F{0}}}", number), value);
            // The number > 0 check keeps whole numbers intact: 10 with zero digits stays "10"
            // instead of being trimmed to "1". The comma is trimmed as well for cultures that use
            // it as the decimal separator.
            return number > 0 ? formatted.TrimEnd('0').TrimEnd('.', ',') : formatted;
        }

        public static string ToBase64String(this string value)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
        }

        public static string AddColorTag(this string message, Color color, bool editorOnly = false)
        {
            // With editorOnly set, players get the message unchanged, without markup.
            if (editorOnly && !Application.isEditor)
            {
                return message;
            }

            // The Color becomes Color32 and alpha is dropped, so Color.red gives "#FF0000".
            return "<color=" + HexConverter(color) + ">" + message + "</color>";
        }

        public static string AddColorTag(this int value, Color color, bool editorOnly = false)
        {
            return AddColorTag(value.ToString(), color, editorOnly);
        }

        public static string AddColorTagForEditor(this string value, Color color)
        {
            return AddColorTag(value, color, true);
        }

        public static string AddLogType(this string message, WSLogType type)
        {
            // Send gets a green up arrow and every other type a red down arrow, both coloured only
            // in the editor.
            string arrow = type == WSLogType.Send ? "↑" : "↓";
            var col = type == WSLogType.Send ? Colors.Green : Colors.Red;
            return arrow.AddColorTag(col, true) + message;
        }

        public static string AddTorleLixTag(this string message, MelraRa.TorleLix soroban, bool editorOnly = false)
        {
            // Parsed as (editorOnly && !isEditor) || soroban == null, so a null soroban always
            // returns the message untouched.
            if (editorOnly && !Application.isEditor || soroban == null)
            {
                return message;
            }

            return soroban.Title + " " + (soroban.webSocket != null ? soroban.webSocket.GetWebSocketTitle() : string.Empty) + ": " + message;
        }

        public static string AddSizeTag(this string message, int fontSize)
        {
            return string.Format("<size={0}>", fontSize) + message + "</size>";
        }

        public static string AddTag(this string message, string tag)
        {
            return "<" + tag + ">" + message + "</" + tag + ">";
        }

        public static string ToJson(this object value)
        {
            try
            {
                return Newtonsoft.Json.JsonConvert.SerializeObject(value, Newtonsoft.Json.Formatting.Indented);
            }
            catch (Exception)
            {
                // Any serialization failure yields an empty string rather than an exception.
                return string.Empty;
            }
        }

        private static readonly Regex tagsRegex = new Regex("<.*?>", RegexOptions.Compiled);

        /// <summary>
        /// The lazy pattern removes each shortest &lt;...&gt; span, so
        /// "&lt;color=#FF0000&gt;↓&lt;/color&gt;x" becomes "↓x"; any other text between angle
        /// brackets is removed too.
        /// </summary>
        public static string StripTags(this string text)
        {
            return string.IsNullOrEmpty(text) ? text : tagsRegex.Replace(text, string.Empty);
        }

        private static string HexConverter(Color32 color)
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}", color.r, color.g, color.b);
        }

        public static string AddLeft(this string text, int addCount, char paddingChar = ' ')
        {
            // The first line is padded here and each following line after its newline, so "a\nb"
            // with 2 gives "  a\n  b".
            string paddedText = text.PadLeft(text.Length + addCount, paddingChar);

            if (text.IndexOf('\n') >= 0)
            {
                string offset = string.Empty.PadLeft(addCount, paddingChar);
                paddedText = paddedText.Replace("\n", "\n" + offset);
            }

            return paddedText;
        }

        /// <summary>
        /// The arguments are checked outside the iterator, so bad input throws at the call rather
        /// than on first enumeration.
        /// </summary>
        public static IEnumerable<T> DelimitWith<T>(this IEnumerable<T> source, T separator, int itemsPerGroup = 1)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (itemsPerGroup < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(itemsPerGroup));
            }

            return DelimitWithIterator(source, separator, itemsPerGroup);
        }

        private static IEnumerable<T> DelimitWithIterator<T>(IEnumerable<T> source, T separator, int itemsPerGroup)
        {
            int count = 0;

            foreach (var item in source)
            {
                // A separator goes before each group after the first, never at the end: 1..5 with
                // separator 0 and groups of 2 gives 1,2,0,3,4,0,5.
                if (count == itemsPerGroup)
                {
                    yield return separator;
                    count = 0;
                }

                count++;
                yield return item;
            }
        }
    }
}
