using System;

namespace Battlepaths.Util
{
    /// <summary>
    /// The game's one source of random numbers.
    /// </summary>
    public static class BpRandom
    {
        private static Random random_ = new Random();

        public static bool FlipCoin()
        {
            return random_.Next(2) == 0;
        }

        /// <summary>
        /// A number from 0 (inclusive) to 1 (exclusive).
        /// </summary>
        public static double GetRandomDouble()
        {
            return random_.NextDouble();
        }

        /// <summary>
        /// A number from min (inclusive) to max (exclusive).
        /// </summary>
        public static double GetRandomDouble(double min, double max)
        {
            return min + random_.NextDouble() * (max - min);
        }

        /// <summary>
        /// A whole number from min to max, both included; callers pass Count - 1 as max to pick an
        /// index.
        /// </summary>
        public static int GetRandomInteger(int min, int max)
        {
            return random_.Next(min, max + 1);
        }

        /// <summary>
        /// Picks an index of the list; each index is picked with a chance of its weight divided by
        /// the sum of all weights. Example: weights {3, 1} give index 0 three times in four.
        /// </summary>
        public static int PickFromWeightedList(int[] weights)
        {
            int total = 0;
            foreach (int weight in weights)
            {
                total += weight;
            }

            int pick = random_.Next(total);
            for (int i = 0; i < weights.Length; i++)
            {
                if (pick < weights[i])
                {
                    return i;
                }
                pick -= weights[i];
            }

            return weights.Length - 1;
        }
    }
}
