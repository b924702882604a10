/*
 * Exercises the red-black tree with 100 random insertions and the removal of keys 0 to 99, calling
 * Validate before each step, printing the contents after each phase, and then checks the surviving
 * keys against a list kept alongside.
 */
using System;
using System.Collections.Generic;
using DataStructures;

namespace DataStructures
{
    public static class RedBlackTreeValidation
    {
        public static void Run()
        {
            int size = 100;
            Random rnd = new Random();
            RedBlackTree<int, int> tree = new RedBlackTree<int, int>();
            List<int> expectedResults = new List<int>();
            // test addition

            for (int i = 0; i < size; i++)
            {
                tree.Validate();
                // Keys fall in 0 to 199, so duplicates are likely; expectedResults records each
                // distinct key once.
                int value = rnd.Next(2 * size);
                tree.Add(value, i, true);
                if (!(expectedResults.Contains(value)))
                {
                    expectedResults.Add(value);
                }
            }  
            Console.WriteLine("After addition contents:");

            foreach (RedBlackNode<int, int> node in tree)
            {
                Console.WriteLine("key: {0,6}  value: {1,6}", node.Key, node.Data);
            }

            // test deletion

            for (int i = 0; i < size; i++)
            {
                tree.Validate();
                tree.Remove(i);
                // After this loop only keys from 100 to 199 can remain; List.Remove returns false
                // and changes nothing for keys never added.
                expectedResults.Remove(i);
            }
            Console.WriteLine("After deletion contents...");
            foreach (RedBlackNode<int, int> node in tree)
            {
                Console.WriteLine("key: {0,6}  value: {1,6}", node.Key, node.Data);
            }

            expectedResults.Sort();
            expectedResults.Reverse();   // reverse sort for descending order
            bool resultsMatch = true;

            // Walks the expected keys from largest down, taking and removing the tree maximum each
            // time; a mismatch stops the walk and nothing is printed.
            foreach (int i in expectedResults)
            {
                int k = tree.GetMaximumKey();
                if (i != k)
                {
                    resultsMatch = false;
                    break;
                }
                tree.RemoveMaximumKeyNode();
            }

            if (resultsMatch)
            {
                Console.WriteLine("Identical results with generic List class in ascending order.");
            }
        }
    }
}
