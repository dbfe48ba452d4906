/*
 * Pairs the animated step list with an optional list of integer arrays; AbacusAnimator reads only
 * abacusSteps.
 */
using System.Collections.Generic;

namespace AR
{
    public class AbacusResult
    {
        public List<int[]> steps;
        public List<AbacusStep> abacusSteps;

        public AbacusResult(List<AbacusStep> abacusSteps, List<int[]> steps = null)
        {
            this.abacusSteps = abacusSteps;
            this.steps = steps;
        }
    }
}
