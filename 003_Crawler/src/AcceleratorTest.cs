/*
 * Smoke test that fills a 100-slot map with 40 random integers keyed to their strings and prints
 * each stored entry in slot order.
 */
using System;

namespace Crawler
{
    class AcceleratorTest
    {
        AcceleratorMap<int, String> accelerator = new AcceleratorMap<int, String>(100);
        Random random = new Random();

        public AcceleratorTest()
        {
            // 40 stays under the cleanup threshold of 50 (size / 2), so no entry is evicted.
            for (int i = 0; i < 40; i++)
            {
                int a = random.Next();
                accelerator.Add(a, a.ToString());
            }

            foreach (AcceleratorMapEntry<int,String> element in accelerator)
            {
                Console.WriteLine("{0,12} {1,12} {2,12}", element.Key.GetHashCode() % accelerator.Capacity, element.Key, element.Value);
            }
        }

        static void Main(string[] args)
        {
            new AcceleratorTest();
        }
    }
}
