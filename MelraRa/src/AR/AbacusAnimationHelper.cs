/*
 * Turns abacus arithmetic into a sequence of single-column steps, then turns each step into a hand
 * action. GetSteps splits both operands into decimal digit lists. For addition and subtraction,
 * PlusNumber and MinusNumber change the left digit list in place, carrying or borrowing
 * recursively. Each column change is recorded as an AbacusStep whose number is the change in the
 * whole value. For multiplication, GetSteps builds arrays of addends for multipliers 2 to 12, and
 * ListToResult replays them as chained additions and subtractions starting from left.
 * GetHandAction converts one step, against the value currently shown, into a column and the
 * changes on either side of the five boundary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utils;

namespace AR
{
    /// <summary>
    /// Every member is static and works only on its arguments, so no state is shared between calls.
    /// </summary>
    public class AbacusAnimationHelper
    {
        /// <summary>
        /// The column is taken from the digit count of the step's number, so a step is expected to
        /// change one column, as steps from PlusNumber and MinusNumber do. Example: current 47 with
        /// step +30 gives column 1, digit 4 to 7, top 1 and bottom -2.
        /// </summary>
        public static HandAction GetHandAction(int current, AbacusStep abacusStep)
        {
            // Reset steps carry no column change, so the step is passed through with column 0.
            if (abacusStep.reset)
            {
                return new HandAction
                {
                    reset = true,
                    column = 0,
                    abacusStep = abacusStep
                };
            }

            var action = new HandAction();
            var currentString = current.ToString();
            // Digit count of the step's magnitude; both -50 and 50 give 2, which targets the tens
            // column.
            var step = Math.Abs(abacusStep.number).ToString().Length;
            int currentValue = 0;
            // Reads the digit of current that sits step places from the right. If current is
            // shorter, that column counts as 0. For 47 and step 2 this reads index 0, the 4.
            if (step <= currentString.Length)
                currentValue = int.Parse(currentString[currentString.Length - step].ToString());

            var digit = Math.Pow(10, step - 1);
            // Scales the step down to a one-column change and adds it to the digit: -50 over 10 is
            // -5, so 8 becomes 3.
            var newValue = (int)(currentValue + (abacusStep.number / digit));

            // A digit from 0 to 4 uses only the lower part. A digit from 5 to 9 counts the part
            // worth five and leaves the digit minus 5 below, so 7 splits into 5 + 2.
            var currentTop = currentValue <= 4;
            var currentBottomValue = currentTop ? currentValue : currentValue - 5;

            action.currentNumber = newValue;
            action.column = step - 1;
            var newTop = newValue <= 4;
            var newBottomValue = newTop ? newValue : newValue - 5;
            action.newBottomNumber = newBottomValue;
            // top is 1 when the digit rises from 0..4 into 5..9, -1 when it falls back, and 0 when
            // it stays on the same side.
            if (currentTop != newTop)
                action.top = currentTop ? 1 : -1;
            else
                action.top = 0;
            // Signed change of the lower part after any change of the five part: 4 to 7 gives 2 -
            // 4 = -2, and 8 to 3 gives 3 - 3 = 0.
            action.bottom = newBottomValue - currentBottomValue;
            action.isRight = abacusStep.rightHand;
            action.handType = abacusStep.rightHand ? HandType.Right : HandType.Left;
            action.abacusStep = abacusStep;
            return action;
        }

        /// <summary>
        /// Returns the steps for left combined with right, with zero-change steps removed. For
        /// Multiply it also returns the addend arrays it replayed.
        /// </summary>
        public static AbacusResult GetSteps(int left, int right, GameType gameType = GameType.Plus)
        {
            // Auto is handled exactly as Plus.
            if (gameType == GameType.Auto)
                gameType = GameType.Plus;
            var abacusSteps = new List<AbacusStep>();

            // Measures the string forms, so a minus sign counts as a character: -3 has length 2.
            var maxLength = UnityEngine.Mathf.Max(left.ToString().Length, right.ToString().Length);
            // Digits of the magnitude, most significant first. They are zero-padded so both lists
            // have equal length and index i names the same column in each; Multiply skips the
            // padding. Example: 95 and 7 give [9,5] and [0,7].
            var notNegativeLeftNumber =
                left.ToString().Trim('-').PadLeft(gameType == GameType.Multiply ? 0 : maxLength, '0')
                    .Select(c => int.Parse(c.ToString())).ToList();
            List<int> notNegativeRightNumber;
            try
            {
                notNegativeRightNumber =
                    right.ToString().Trim('-').PadLeft(gameType == GameType.Multiply ? 0 : maxLength, '0')
                        .Select(c => int.Parse(c.ToString()))
                        .ToList();
                // A negative right stays a list of magnitudes, with the sign moved onto its first
                // element.
                if (right < 0)
                    notNegativeRightNumber[0] *= -1;
            }
            catch (Exception e)
            {
                // A parse failure is logged and then rethrown unchanged.
                DebugEx.LogException(e);
                throw;
            }

            // Addend arrays for Multiply. It stays empty for Plus and Minus but is still returned.
            var multiplySteps = new List<int[]>();
            switch (gameType)
            {
                case GameType.Plus:
                    {
                        // Adds column by column from the most significant digit. Example 95 + 17:
                        // the tens give -90, then +100 in a new leading column; the units give -3,
                        // then +10, ending at 112.
                        for (var i = 0; i < notNegativeLeftNumber.Count; i++)
                        {
                            var count = notNegativeLeftNumber.Count;
                            var number = notNegativeRightNumber[i];
                            PlusNumber(notNegativeLeftNumber, notNegativeRightNumber, i, number, abacusSteps);

                            // A carry out of the leftmost column inserted a digit at the front of
                            // both lists, shifting the current column one index right. The extra
                            // increment keeps i on the next unprocessed column.
                            if (count != notNegativeLeftNumber.Count)
                                i++;
                        }
                    }
                    break;

                case GameType.Minus:
                    {
                        // Subtracts column by column, most significant first. Example 52 - 17: -10
                        // at the tens, then units 2 - 7 borrow, giving +3 and -10 and ending at
                        // 35.
                        for (var i = 0; i < notNegativeLeftNumber.Count; i++)
                        {
                            var number = notNegativeRightNumber[i];
                            MinusNumber(notNegativeLeftNumber, i, number, abacusSteps);
                        }
                        break;
                    }
                case GameType.Auto:
                    break;
                case GameType.Multiply:
                    {
                        // A zero operand returns no steps and a null addend list, not an empty
                        // one.
                        if (left == 0 || right == 0)
                            return new AbacusResult(abacusSteps, null);
                        // Each case lists addends to add in order to left, ending at left times
                        // right in the examples traced below. Pow(count - i - 1) is the place
                        // value of digit i, since digits are unpadded here. A multiplier without a
                        // case leaves the list empty, giving no steps.
                        switch (right)
                        {
                            case 2:
                                // Adds left once, one place-valued digit at a time: 34 gives 30
                                // and 4, so it becomes 68.
                                for (var i = 0; i < notNegativeLeftNumber.Count; i++)
                                {
                                    multiplySteps.Add(new[] { Pow(notNegativeLeftNumber.Count - i - 1) * notNegativeLeftNumber[i] });
                                }
                                break;
                            case 3:
                                {
                                    int number;
                                    if (notNegativeLeftNumber[0] >= 4)
                                        number = (Pow(notNegativeLeftNumber.Count) * (notNegativeLeftNumber[0]/2)) - Pow(notNegativeLeftNumber.Count)*2;
                                    else
                                        number = 0;
                                    multiplySteps.Add(new[] { number });

                                    // Example 34: addends 0, -30, 120, -100, 50, 20, -4, 12 total
                                    // 68, so 34 becomes 102.
                                    for (var i = 0; i < notNegativeLeftNumber.Count; i++)
                                    {
                                        var leftItem = notNegativeLeftNumber[i];
                                        if (i != notNegativeLeftNumber.Count -1)
                                        {
                                            var pow = Pow(notNegativeLeftNumber.Count - i - 1);
                                            // For each digit but the last: remove it, add twice
                                            // its nine's complement at its place, and for a first
                                            // digit of 3 or less subtract one unit of the next
                                            // higher place.
                                            multiplySteps.Add(new[] { -leftItem * pow, (9 * pow - leftItem * pow)*2, -(i == 0 && leftItem <= 3 ? pow * 10 : 0)});
                                            if (leftItem % 2 != 0)
                                            {
                                                if (i == 0 & leftItem == 1)
                                                {
                                                    multiplySteps.Add(new[] {-5 * pow});
                                                }
                                                else
                                                    multiplySteps.Add(new[] { 5 * pow });
                                            }
                                            // Adds half of the next digit, rounded down, at this
                                            // digit's place.
                                            multiplySteps.Add(new[] { pow * (notNegativeLeftNumber[i + 1] / 2) });
                                        }
                                        else
                                        {
                                            // The last digit uses the same pattern against 10. It
                                            // subtracts 10 only for a single-digit left below 4.
                                            // Left 1 gives -1, 18, -10 and then -5, totalling 2,
                                            // so 1 becomes 3.
                                            multiplySteps.Add(new[]
                                                {
                                                    -leftItem, (10 - leftItem) * 2,
                                                    -(notNegativeLeftNumber.Count <= 1 && leftItem < 4 ? 10 : 0)
                                                });
                                            // The parity of left equals the parity of its last
                                            // digit, matching the per-digit test in the other
                                            // cases.
                                            if (left % 2 != 0)
                                            {
                                                multiplySteps.Add(new[] { notNegativeLeftNumber.Count != 1 || leftItem != 1 ? 5 : -5 });
                                            }
                                        }
                                    }
                                    break;
                                }
                            case 4:
                                {
                                    int number;
                                    // Example 34: 0, -30, 60, 50, 20, -4, 6 total 102, so 34
                                    // becomes 136.
                                    if (notNegativeLeftNumber[0] <= 2)
                                        number = 0;
                                    else
                                        number = Pow(notNegativeLeftNumber.Count) * (notNegativeLeftNumber[0]/2) -
                                                 Pow(notNegativeLeftNumber.Count) * 1;
                                    multiplySteps.Add(new[] { number });
                                    
                                    for (var i = 0; i < notNegativeLeftNumber.Count; i++)
                                    {
                                        var firstLeftNumber = notNegativeLeftNumber[i];
                                        if (i != notNegativeLeftNumber.Count - 1)
                                        {
                                            var pow = Pow(notNegativeLeftNumber.Count - i - 1);
                                            multiplySteps.Add(new[]
                                            {
                                                -firstLeftNumber * pow,
                                                (9 * pow - firstLeftNumber * pow)
                                            });
                                            var number2 = firstLeftNumber % 2 == 0
                                                ? 0
                                                : 5 * pow;
                                            // With a leading digit of 0 or 1, an odd first digit
                                            // also takes away one unit of the place above the
                                            // number.
                                            if (notNegativeLeftNumber[0] <= 1 && i == 0)
                                            {
                                                number2 = firstLeftNumber % 2 == 0
                                                    ? 0
                                                    : 5 * pow - Pow(notNegativeLeftNumber.Count) * 1;
                                            }
                                            multiplySteps.Add(new[] { number2 });
                                            multiplySteps.Add(new[] { pow * (notNegativeLeftNumber[i + 1] / 2) });
                                        }
                                        else
                                        {
                                            multiplySteps.Add(new[] { -firstLeftNumber, (10 - firstLeftNumber) });
                                            if (firstLeftNumber % 2 != 0)
                                            {
                                                multiplySteps.Add(new[]{notNegativeLeftNumber.Count != 1 || firstLeftNumber != 1 ? 5 : -5});
                                            }
                                        }
                                    }
                                    break;

                                }
                            case 5:
                                {
                                    // Example 34: 100, 20, 20, -4 total 136, so 34 becomes 170.
                                    multiplySteps.Add(new[] { Pow(notNegativeLeftNumber.Count) * (notNegativeLeftNumber[0] / 2) });

                                    for (var i = 0; i < notNegativeLeftNumber.Count; i++)
                                    {
                                        var firstLeftNumber = notNegativeLeftNumber[i];
                                        var pow = Pow(notNegativeLeftNumber.Count - i - 1);
                                        multiplySteps.Add(new[] { -firstLeftNumber * pow + (firstLeftNumber % 2 == 0
                                                ? 0
                                                : pow * 5) });
                                        if (i != notNegativeLeftNumber.Count - 1)
                                        {
                                            multiplySteps.Add(new[] { pow * (notNegativeLeftNumber[i + 1] / 2) });
                                        }
                                    }
                                    break;
                                }
                            case 6:
                                {
                                    // Example 34: 100, 50, 20, 0 total 170, so 34 becomes 204.
                                    multiplySteps.Add(new[] { Pow(notNegativeLeftNumber.Count) * (notNegativeLeftNumber[0] / 2) });
                                    
                                    for (var i = 0; i < notNegativeLeftNumber.Count; i++)
                                    {
                                        var firstLeftNumber = notNegativeLeftNumber[i];
                                        var pow = Pow(notNegativeLeftNumber.Count - i - 1);
                                        multiplySteps.Add(new[] { firstLeftNumber % 2 == 0
                                                ? 0
                                                : pow * 5});
                                        if (i != notNegativeLeftNumber.Count - 1)
                                        {
                                            multiplySteps.Add(new[] {pow * (notNegativeLeftNumber[i + 1] / 2)});
                                        }
                                    }
                                }
                                break;
                            case 7:
                                {
                                    multiplySteps.Add(new[] { Pow(notNegativeLeftNumber.Count) * (notNegativeLeftNumber[0] / 2) });
                                    
                                    for (var i = 0; i < notNegativeLeftNumber.Count; i++)
                                    {
                                        var firstLeftNumber = notNegativeLeftNumber[i];
                                        var pow = Pow(notNegativeLeftNumber.Count - i - 1);
                                        // Same as the 6 case, plus the digit itself at its place.
                                        // 34 gives 100, 30, 50, 20, 4, 0, totalling 204, so it
                                        // becomes 238.
                                        multiplySteps.Add(new[] { pow * firstLeftNumber });
                                        multiplySteps.Add(new[] { firstLeftNumber % 2 == 0
                                                ? 0
                                                : pow * 5});
                                        if (i != notNegativeLeftNumber.Count - 1)
                                        {
                                            multiplySteps.Add(new[] { pow * (notNegativeLeftNumber[i + 1] / 2) });
                                        }
                                    }
                                    break;
                                }
                            case 8:
                                {
                                    // Example 34: 100, -30, 120, 40, -4, 12 total 238, so 34
                                    // becomes 272.
                                    var number = notNegativeLeftNumber[0] <= 1 ? 0 : Pow(notNegativeLeftNumber.Count) * (notNegativeLeftNumber[0]) -2 * Pow(notNegativeLeftNumber.Count);
                                    multiplySteps.Add(new[] {number});
                                    for (var i = 0; i < notNegativeLeftNumber.Count; i++)
                                    {
                                        var temp = notNegativeLeftNumber[i];
                                        if (i == notNegativeLeftNumber.Count - 1)
                                        {
                                            // Last digit: remove it and add twice its ten's
                                            // complement. A lone digit 1 also subtracts 10, so 1
                                            // gives -1, 18, -10 and becomes 8.
                                            multiplySteps.Add(new[] {-temp, (10 - temp)* 2, -(notNegativeLeftNumber.Count != 1 || temp != 1 ? 0 : 10)});
                                        }
                                        else
                                        {
                                            var pow = Pow(notNegativeLeftNumber.Count - i - 1);
                                            multiplySteps.Add(new[]
                                                {-pow*temp, (9 * pow - temp * pow) * 2, -( i==0 && notNegativeLeftNumber[0] < 2? Pow(notNegativeLeftNumber.Count)*1 : 0)});
                                            multiplySteps.Add(
                                                new[] { Pow(notNegativeLeftNumber.Count - i - 1) * notNegativeLeftNumber[i+1] });
                                        }
                                    }
                                    break;
                                }
                            case 9:
                                {
                                    // Example 34: 200, -30, 60, 40, -4, 6 total 272, so 34 becomes
                                    // 306.
                                    var number = Pow(notNegativeLeftNumber.Count) * notNegativeLeftNumber[0] - Pow(notNegativeLeftNumber.Count);
                                    multiplySteps.Add(new[] {number});
                                    for (var i = 0; i < notNegativeLeftNumber.Count; i++)
                                    {
                                        var temp = notNegativeLeftNumber[i];
                                        if (i == notNegativeLeftNumber.Count - 1)
                                        {
                                            multiplySteps.Add(new[] {-temp, 10 - temp});
                                        }
                                        else
                                        {
                                            multiplySteps.Add(new[]
                                            {
                                                -(Pow(notNegativeLeftNumber.Count - i - 1) * temp),
                                                Pow(notNegativeLeftNumber.Count - i - 1) * 9 -
                                                Pow(notNegativeLeftNumber.Count - i - 1) * temp
                                            });
                                            multiplySteps.Add(
                                                new[] { Pow(notNegativeLeftNumber.Count - i - 1) * notNegativeLeftNumber[i+1] });
                                        }
                                    }

                                    break;
                                }
                            // No addends, so multiplying by 10 yields no steps.
                            case 10:
                                {
                                    break;
                                }
                            case 11:
                                {
                                    // Adds each digit one place higher, which is ten times left:
                                    // 34 gives 300 and 40, becoming 374.
                                    for (var i = 0; i < notNegativeLeftNumber.Count; i++)
                                    {
                                        var temp = notNegativeLeftNumber[i];
                                        var number = Pow(notNegativeLeftNumber.Count - i) * temp;
                                        multiplySteps.Add(new[] { number });
                                    }

                                    break;
                                }
                            case 12:
                                {
                                    for (var i = 0; i < notNegativeLeftNumber.Count; i++)
                                    {
                                        var temp = notNegativeLeftNumber[i];
                                        var number = Pow(notNegativeLeftNumber.Count - i) * temp;
                                        multiplySteps.Add(new[] { number });
                                        // Also adds the digit at its own place, so left is added
                                        // eleven times: 34 gives 300, 30, 40, 4 and becomes 408.
                                        multiplySteps.Add(new[] { number / 10});

                                    }

                                    break;
                                }
                        }

                        // Replays the addends as additions and subtractions on a running value
                        // that starts at left.
                        abacusSteps = ListToResult(left, multiplySteps);
                    }
                    break;
            }
            // Drops zero-change steps, such as those for columns where the right digit is 0.
            return new AbacusResult(abacusSteps.Where(step => step.number != 0).ToList(), multiplySteps);
        }

        /// <summary>
        /// Runs GetSteps once per addend on the value reached so far, using Minus with the
        /// magnitude for negative addends, and joins the returned steps in order.
        /// </summary>
        public static List<AbacusStep> ListToResult(int leftNumber, List<int[]> multiplySteps)
        {
            var result = new List<AbacusStep>();
            // Flattens the addend arrays into one sequence. An empty multiplySteps, as for a right
            // value of 10 or one outside 2..12, gives no addends. Zeros are filtered from every
            // array except the first, and GetSteps removes the resulting zero steps afterwards.
            foreach (var temp in (multiplySteps.Count == 0 ? new int[0] : multiplySteps.Aggregate((numbers, numbers1) => numbers.ToList().Concat(numbers1.ToList().Where(i => i != 0)).ToArray())).ToList())
            {
                if (temp < 0)
                {
                    result = result.Concat(GetSteps(leftNumber, Math.Abs(temp), GameType.Minus).abacusSteps).ToList();
                }
                else
                {
                    result = result.Concat(GetSteps(leftNumber, temp, GameType.Plus).abacusSteps).ToList();
                }
                // Moves leftNumber to the value shown after this addend, so the next GetSteps call
                // starts from it.
                leftNumber += temp;
            }

            return result;
        }

        /// <summary>
        /// Reads both digit lists as decimal integers and returns the difference. Since one call
        /// changes one column, this is that column's change at its place value: [9,5] to [0,5]
        /// gives -90.
        /// </summary>
        private static int CompareNumbers(IEnumerable<int> oldNumbers, IEnumerable<int> newNumbers)
        {
            var oldNumberInt = int.Parse(string.Concat(oldNumbers.Select(i => i.ToString()).ToArray()));
            var newNumberInt = int.Parse(string.Concat(newNumbers.Select(i => i.ToString()).ToArray()));
            return newNumberInt - oldNumberInt;
        }

        /// <summary>
        /// Subtracts number from the digit at index in place and records the change in the whole
        /// value. When the digit would go below 0, it wraps by +10 and 1 is subtracted recursively
        /// from the column to its left.
        /// </summary>
        private static void MinusNumber(
            IList<int> leftNumbers,
            int index,
            int number,
            ICollection<AbacusStep> result
        )
        {
            var old = new List<int>(leftNumbers);
            // Reached only through a borrow past the leftmost column. It empties result,
            // discarding every step collected so far.
            if (index < 0)
            {
                result.Clear();
                return;
            }

            if (leftNumbers[index] - number >= 0)
            {
                leftNumbers[index] -= number;
                var num1 = CompareNumbers(old, leftNumbers);
                result.Add(new AbacusStep(num1, index == leftNumbers.Count - 1));
                return;
            }

            // Example: digit 2 minus 7 becomes 5, a +3 change here, and the column to the left
            // then pays the borrow.
            leftNumbers[index] = leftNumbers[index] + 10 - number;
            var num = CompareNumbers(old, leftNumbers);
            result.Add(new AbacusStep(num, true, true));
            MinusNumber(leftNumbers, index - 1, 1, result);
        }

        /// <summary>
        /// Adds number to the digit at index in place and records the change. A sum of 10 or more
        /// keeps the units digit and carries 1 into the column to the left.
        /// </summary>
        private static void PlusNumber(
            IList<int> leftNumbers,
            IList<int> rightNumbers,
            int index,
            int number,
            ICollection<AbacusStep> result
        )
        {
            var old = new List<int>(leftNumbers);
            if (leftNumbers[index] + number < 10)
            {
                leftNumbers[index] += number;
                var num = CompareNumbers(old, leftNumbers);
                result.Add(new AbacusStep(num, index == leftNumbers.Count - 1));
                return;
            }

            // Example: digit 9 plus 1 becomes 0, recorded as -9 times this place.
            leftNumbers[index] = leftNumbers[index] + number - 10;
            var num1 = CompareNumbers(old, leftNumbers);
            result.Add(new AbacusStep(num1, true, true));
            if (index > 0)
            {
                PlusNumber(leftNumbers, rightNumbers, index - 1, 1, result);
                return;
            }

            // Adds a leading zero to both lists so their indices stay aligned. Index 0 now names
            // the new column, which takes the carry. GetSteps detects the count change and skips
            // an index.
            leftNumbers.Insert(0, 0);
            rightNumbers.Insert(0, 0);

            PlusNumber(leftNumbers, rightNumbers, index, 1, result);
        }

        /// <summary>
        /// Ten to the power y as an int: the place value of a digit y places from the right.
        /// </summary>
        private static int Pow(int y)
        {
            return (int)Math.Pow(10, y);
        }
    }
}
