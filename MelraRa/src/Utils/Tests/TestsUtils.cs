/*
 * Test switches for developer test mode. BoolTest returns a chosen value for a set number of reads
 * and then its opposite. RandomBoolTest returns true by chance. Outside test mode, BoolTest
 * returns the opposite of its value and RandomBoolTest returns its default. FakeData holds shared
 * instances of these switches.
 */
using System;
using UnityEngine;

namespace Utils.Tests
{
    public class BoolTest
    {
        private readonly string _name;
        private readonly bool _value;
        private readonly int _targetCount;
        private bool _changed;
        private int _getCount;


        public BoolTest(string name, bool value, int count)
        {
            _name = name;
            _value = value;
            _targetCount = count;
        }

        /// <summary>
        /// If IsTestMode flag is true, returns the selected value for the target count of times, then the opposite value.
        /// Otherwise returns the opposite value.
        /// </summary>
        public bool Value {
            get {
                // Outside test mode, the result is always the opposite of the chosen value, and
                // reads are not counted.
                if (!DevConfig.IsTestMode) return !_value;
                // With value true and a count of 1, the reads return true, then false with a
                // single log line, then false from then on.
                if (_getCount >= _targetCount) {
                    if (_changed) return !_value;
                    DebugEx.Log($"{_name} changed to: {!_value}".AddColorTag(Colors.SaddleBrown));
                    _changed = true;
                    return !_value;
                }
                _getCount++;
                return _value;
            }
        }

        /// <summary>
        /// Just return value without test mode checking.
        /// </summary>
        public bool RandomValue => _value;

        public static implicit operator bool(BoolTest o)
        {
            // A null instance converts to false; otherwise the conversion reads Value, so it
            // counts as a read.
            return o is { Value: true };
        }
    }

    class FakeData
    {
        public static BoolTest OwnedByOther {
            // In test mode, the first read returns true and every later read returns false.
            get; } = new BoolTest(nameof(OwnedByOther), true, 1);
        public static BoolTest IgnoreFistScan { get; } = new BoolTest(nameof(IgnoreFistScan), true, 1);
        public static bool EmulateStatusError => false;
        public static bool EmulateTimeoutError => false;
        public static bool EmulateCrcError => false;
        static BoolTest _emulateWifiSendError = new(nameof(EmulateWifiSendError), true, 3);
        public static bool EmulateWifiSendError => false;
        static BoolTest _emulateStatusError = new(nameof(EmulateStatusError), true, 1);
        static readonly RandomBoolTest _emulateTimeoutError = new(nameof(EmulateTimeoutError), false, 10);
        static readonly RandomBoolTest _emulateCrcError = new(nameof(EmulateCrcError), false, 10);
        internal static bool EmulateOwnerByOther => false;
    }

    class RandomBoolTest
    {
        private readonly string _name;
        private readonly bool _defaultValue;
        private readonly int _randomLevel;

        public RandomBoolTest(string name, bool defaultValue, int randomLevel)
        {
            _name = name;
            _defaultValue = defaultValue;
            _randomLevel = randomLevel;
        }

        public bool RandomValue {
            get {
                if (!DevConfig.IsTestMode) return _defaultValue;
                // The upper bound of the integer Range is exclusive, so a level of 10 gives true
                // about once in 10 reads.
                var val = UnityEngine.Random.Range(0, _randomLevel) == 0;
                // Logs only the reads that differ from the default.
                if (val != _defaultValue) DebugEx.Log($"{_name}: {val}".AddColorTag(Color.red));
                return val;
            }
        }

        public static implicit operator bool(RandomBoolTest o)
        {
            return o is { RandomValue: true };
        }
    }
}
