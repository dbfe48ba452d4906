/*
 * Runs a group of field checkers together and reports whether every one of them passed.
 */
using UnityEngine;

namespace Utils.InputValidation
{
    public class InputValidator : MonoBehaviour
    {
        public InputChecker[] inputCheckers;

        public void Reset()
        {
            foreach (var checker in inputCheckers)
            {
                checker.Reset();
            }
        }

        public bool Validate()
        {
            var result = true;
            foreach (var checker in inputCheckers)
            {
                // There is no early exit, so every checker runs and shows or hides its own
                // warning.
                if (!checker.Validate()) result = false;
            }
            return result;
        }
    }
}
