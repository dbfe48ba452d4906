/*
 * One queued move: the amount added to the value, the hand that plays it, whether the other hand
 * may move alongside, and whether it is a clearing reset.
 */
namespace AR
{
    public class AbacusStep
    {
        public int number;
        public bool useTwoHands;
        public bool rightHand;
        public bool reset;

        public AbacusStep(int number, bool rightHand = true, bool useTwoHands = false, bool reset = false)
        {
            this.number = number;
            this.rightHand = rightHand;
            this.useTwoHands = useTwoHands;
            this.reset = reset;
        }
    }
}
