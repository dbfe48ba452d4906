/*
 * Plain data for one hand move: target column, top and bottom bead changes, resulting bottom
 * count, side, reset flag and source step.
 */
namespace AR
{
    public class HandAction
    {
        public AbacusStep abacusStep;
        public int bottom;
        public int column;
        public int currentNumber;
        public HandType handType;
        public bool isRight;
        public int newBottomNumber;
        public int top;
        public bool reset;
    }
}
