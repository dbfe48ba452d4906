/*
 * Holds standalone helpers for device communication. They cover Unix-epoch time in milliseconds
 * and seconds, mapping response flags to a ConnectionStatus, random and hash-based uint values,
 * splicing a counter's digits into a device value, MAC, Bluetooth and Wi-Fi name checks, and a
 * running-difference string for game steps. The time helpers all measure from the UTC epoch
 * through GetDiff.
 */
using System;
using System.Globalization;
using System.Linq;
using AR.Utils;
using MelraRa.TestGame;
using MelraRa.WebSocketHelper;
using MelraRa.WebSocketHelper.Types;
using UnityEngine;
using UnityEngine.Android;
using UnityEngine.UI;
using Utils;

namespace MelraRa.Utils
{
    public static class ESUtils
    {
        public static DateTime UnixTimeStampToDateTime(this ulong unixTime)
        {
            // Unix timestamp is in milliseconds
            var dateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            dateTime = dateTime.AddMilliseconds(unixTime);
            return dateTime;
        }

        public static ulong GetUnixTime(this DateTime dateTime)
        {
            // DateTime subtraction ignores Kind, so callers should pass a UTC value. The cast
            // drops fractional milliseconds.
            var timeSpan = GetDiff(dateTime);
            return (ulong)timeSpan.TotalMilliseconds;
        }

        private static TimeSpan GetDiff(DateTime dateTime)
        {
            return dateTime - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        }

        public static ulong GetNowUnixTime()
        {
            return DateTime.UtcNow.GetUnixTime();
        }

        public static ulong GetNowUnixTimeSeconds()
        {
            // The cast truncates, so 1.9 s after the epoch gives 1.
            return (ulong)GetDiff(DateTime.UtcNow).TotalSeconds;
        }

        /// <summary>
        /// The checks run in priority order: powering off comes first, then missing moto hours,
        /// then the test task, then assignment.
        /// </summary>
        public static ConnectionStatus FlagsToConnectionStatus(TorleLixBaseResponse message)
        {
            if (message.poweringOff)
            {
                return ConnectionStatus.PoweringOff;
            }

            if (!message.motoHours)
            {
                // Необходимо внести состояние оплаты
                return ConnectionStatus.MotoHoursExpired;
            }

            if (message.testClass)
            {
                // Занят на тестировании учеником
                return ConnectionStatus.TestTask;
            }

            if (message.assigned)
            {
                // Если тестирует учитель, то статус - "Ожидает тестирование", иначе "Занят др.учителем"
                if (message.isMaster)
                {
                    return ConnectionStatus.WaitingTest;
                }

                return ConnectionStatus.OwnedByOther;
            }

            return ConnectionStatus.Unassigned;
        }

        public static uint GetHash()
        {
            // Hashes the current millisecond timestamp with a fixed suffix and keeps the first 8
            // hex digits, which are the digest's first 32 bits as a uint.
            var hashString = SecurePlayerPrefs.GenerateMD5($"{GetNowUnixTime()}_{1}");
            var hashUint = uint.Parse(hashString.Substring(0, 8), NumberStyles.HexNumber);
            return hashUint;
        }

        internal static void WaitSeconds(Action action, float time)
        {
            Api.ApiHelper.helper.Invoke(action, time);
        }

        public static uint GetRandomUInt()
        {
            var value = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
            // Adding int.MaxValue in long arithmetic shifts the signed draw toward the unsigned
            // range; a draw of 0 becomes 2147483647.
            return (uint)(value + 2147483647L);
        }

        /// <summary>
        /// входящие данные имеют shortNumber в диапазоне меньшем или равном shortNumber в esValue и в таком случае итоговое число будет корректное
        /// </summary>
        /// <param name="number"></param>
        /// <param name="esValue"></param>
        /// <returns></returns>
        public static uint GetWithoutHigh(uint number, uint esValue)
        {
            // Counts decimal digits: 34 gives 2, and 0 gives 1.
            var shortNumberLength = (uint)number.ToString().Length;

            // обрезает лишние разряды в esValue,
            // например 100000, 2034 и 0 - обрезает 2034 оставляя 0 - связь состоит в том что 0 меньше чем 2034;
            return esValue % (uint)Math.Pow(10, shortNumberLength);
        }

        public static uint GetWithHigh(uint number, uint esValue)
        {
            // Replaces the low digits of esValue with number. For number 34 and esValue 12345,
            // GetWithoutHigh gives 45, so the result is 12345 - 45 + 34 = 12334.
            return (esValue - GetWithoutHigh(number, esValue)) + number;
        }

        public static float GetCorrectedTimeout(int step, float timeout, float hint, float endTime)
        {
            // Only step, timeout and hint are used; step 3, timeout 2 and hint 0.5 give 7.5.
            return (step * (timeout + hint));
        }

        public static string GetInMindMistakesString(this System.Collections.Generic.List<GameStep> steps)
        {
            var mistakesString = new System.Text.StringBuilder();
            int? last;
            var numbers = steps.SelectMany(s => s.numbers).ToList();
            $"GetInMindMistakesString: {string.Join(", ", numbers)}".AddColorTag(Colors.DimGray).Log();
            if (numbers?.Count > 0)
            {
                // Writes the signed change from each number to the next, starting from 0 and
                // skipping zero changes, so 3, 3, 5, 2 gives "+3+2-3".
                last = 0;
                foreach (var number in numbers)
                {
                    var diff = number - last.Value;
                    if (diff != 0)
                    {
                        mistakesString.Append(diff > 0 ? "+" : string.Empty);
                        mistakesString.Append(diff);
                    }

                    last = number;
                }
            }

            var result = mistakesString.ToString();
            $"GetInMindMistakesString: {result}".AddColorTag(Colors.DimGray).Log();
            return result;
        }

        public static bool CheckWiFiName(string ssid)
        {
            return ssid.StartsWith("e-soroban");
        }

        internal static bool CheckMac(string mac, string bluetoothName)
        {
            // Drops the first three characters of the name and requires the dash-free MAC to end
            // with the rest, case-sensitively. "xyz112233" matches a MAC ending "11-22-33", and a
            // name shorter than three characters throws.
            var name = string.Concat("" + bluetoothName.Substring(3));
            var replace = mac.Replace("-", string.Empty);
            return replace.EndsWith(name);
        }

        /// <summary>
        /// Return clear lower case BT name without 'es' word.
        /// </summary>
        internal static string GetBluetoothNameFromMac(string mac)
        {
            // Lowercases, strips dashes and keeps the last six characters, so a MAC ending
            // "A1-B2-C3" gives "a1b2c3".
            return mac.ToLower().Replace("-", string.Empty).TakeLast(6).JoinToString(string.Empty);
        }

        internal static bool CheckForOtherNetworkSaved(System.Collections.Generic.List<ReadSSID> ssidList, string currentSsid)
        {
            // An empty list gives false. Blank SSID entries never count.
            return ssidList.Any(wifi => !string.IsNullOrEmpty(wifi.readSsid) && wifi.readSsid != currentSsid);
        }

        public static string JoinToString<T>(this System.Collections.Generic.IEnumerable<T> source, string separator)
        {
            return string.Join(separator, source);
        }
    }
}
