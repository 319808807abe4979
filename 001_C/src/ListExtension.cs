/*
 * Shuffles a list in place by making the given number of swaps between two random indices, which
 * may be equal. Each call creates its own Random, and an empty list throws once any swap is
 * attempted.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Element
{
    public static class ListExtension
    {
        public static void Shuffle<T>(this List<T> lst, int times)
        {
            Random random = new Random();
            int x;
            T swap;
            for (x = 0; x < times; x++)
            {
                int i = random.Next(lst.Count);
                int j = random.Next(lst.Count);
                swap = lst[i];
                lst[i] = lst[j];
                lst[j] = swap;
      
            }
        }
    }
}
