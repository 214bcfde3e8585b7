/*
 * Supplies random integers and coin tosses from one shared Random instance.
 */
using System;

namespace TelraNix.Bastille
{
    public static class RNG
    {
        static Random rnd = new Random();

        public static int RandomNumber(int min, int max)
        {
            // Random.Next excludes its upper bound, so adding one makes max inclusive.
            return rnd.Next(min, max + 1);
        }

        public static int RandomMax(int max)
        {
            return RandomNumber(0, max);
        }

        public static bool RandomCoinToss()
        {
            return RandomNumber(0, 1) == 0;
        }
    }
}
