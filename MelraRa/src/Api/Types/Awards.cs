/*
 * Plain holder of four integer award counters, with no logic of its own.
 */
using Newtonsoft.Json;

namespace Api.Types
{
    internal class Awards
    {
        public int cycles_over_50;
        public int bracelet_count;
        public int olympic_wins;
        public int correct_actions;
    }
}
