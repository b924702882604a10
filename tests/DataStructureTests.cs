/*
 * Unit tests for the DataStructures types: red-black tree, heaps, bounded dictionary, loading
 * cache and set. They check ordering, duplicate handling, eviction order and how often the cache
 * loads, with counts traced step by step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataStructures;
using Xunit;

namespace Crawler.Tests
{
	public class DataStructureTests
	{
		[Fact]
		public void RedBlackTreeValidationMatchesTheSortedList()
		{
			// Run prints to the console, so output is captured and the original writer is restored
			// even if Run throws.
			TextWriter output = Console.Out;
			StringWriter writer = new StringWriter();
			Console.SetOut(writer);
			try
			{
				RedBlackTreeValidation.Run();
			}
			finally
			{
				Console.SetOut(output);
			}
			Assert.EndsWith("Identical results with generic List class in ascending order." + Environment.NewLine, writer.ToString());
		}

		[Fact]
		public void RedBlackTreeRejectsDuplicatesAndEmptyLookups()
		{
			// An empty tree has no minimum. Adding a key twice throws, unless the third argument
			// allows replacing its value.
			RedBlackTree<int, string> tree = new RedBlackTree<int, string>();
			Assert.Throws<RedBlackException>(() => tree.GetMinimumKey());
			tree.Add(2, "two");
			tree.Add(1, "one");
			Assert.Throws<RedBlackException>(() => tree.Add(2, "again"));
			tree.Add(2, "replaced", true);
			Assert.Equal("replaced", tree.GetValue(2));
			Assert.Equal(1, tree.GetMinimumKey());
			Assert.Equal("replaced", tree.GetMaximumKeyData());
			tree.Validate();

			tree.Add(3, "three");
			RedBlackNode<int, string> root;
			Assert.True(tree.Find(2, out root));
			List<int> descending = new List<int>();
			// Descending traversal from the node found for key 2 yields every key, largest first:
			// 3, 2, 1.
			foreach (RedBlackNode<int, string> node in new RedBlackTree<int, string>.DescendingTraversal<int, string>(root))
				descending.Add(node.Key);
			Assert.Equal(new[] { 3, 2, 1 }, descending);
		}

		[Fact]
		public void HeapsPopLowestPriorityFirstAndSearchableHeapReprioritizes()
		{
			BinaryHeap<int, string> heap = new BinaryHeap<int, string>();
			// Pushed as 5, 1, 4, 2, 3, the items pop in rising priority: p1 to p5.
			foreach (int priority in new[] { 5, 1, 4, 2, 3 })
				heap.Push(priority, "p" + priority);
			Assert.Equal(new[] { "p1", "p2", "p3", "p4", "p5" }, Enumerable.Range(0, 5).Select(i => heap.Pop().Second));
			Assert.True(heap.IsEmpty);

			SearchableBinaryHeap<int, string> searchable = new SearchableBinaryHeap<int, string>();
			searchable.Push(3, "a");
			searchable.Push(2, "b");
			searchable.Push(1, "c");
			// Lowering "a" to 0 puts it ahead of "b" at 2, and "c" is removed, so a pops, then b.
			searchable["a"] = 0;
			searchable.Remove("c");
			Assert.Equal(2, searchable["b"]);
			Assert.Equal("a", searchable.Pop().Second);
			Assert.Equal("b", searchable.Pop().Second);
			Assert.Equal(0, searchable.Count);
		}

		[Fact]
		public void FiniteDictionaryEvictsTheLeastRecentlyUsed()
		{
			// Capacity two. Reading "a" makes it recent, so adding "c" evicts "b". Adding "a"
			// again returns false, and the keys end as a, c.
			FiniteDictionary<string, int> dictionary = new FiniteDictionary<string, int>(2);
			Assert.True(dictionary.Add("a", 1));
			Assert.True(dictionary.Add("b", 2));
			int value;
			Assert.True(dictionary.TryGetValue("a", out value));
			Assert.True(dictionary.Add("c", 3));
			Assert.False(dictionary.ContainsKey("b"));
			Assert.False(dictionary.Add("a", 10));
			Assert.Equal(new[] { "a", "c" }, dictionary.Keys);
		}

		[Fact]
		public void HashCacheLoadsMissesAndKeepsReferencedEntries()
		{
			int loads = 0;
			HashCache<int, string> cache = new HashCache<int, string>();
			// Loads trace: 1 and 2 load (2), 1 hits. 3 evicts 2 (3), 1 hits, and 2 reloads (4).
			// "v9" is not cacheable, so both reads of 9 load (6).
			cache.Capacity = 2;
			cache.DataSource = key => { loads++; return "v" + key; };
			cache.Cacheable = value => value != "v9";
			Assert.Equal("v1", cache[1]);
			Assert.Equal("v2", cache[2]);
			Assert.Equal("v1", cache[1]);
			Assert.Equal(2, loads);
			cache[3].ToString();      // full: evicts 2, which was not read since
			cache[1].ToString();
			Assert.Equal(3, loads);
			cache[2].ToString();
			Assert.Equal(4, loads);
			cache[9].ToString();
			cache[9].ToString();
			Assert.Equal(6, loads);
		}

		[Fact]
		public void SetRejectsDuplicates()
		{
			Set<string> set = new Set<string>();
			set.Add("a");
			// Adding an element that is already present throws rather than being ignored.
			Assert.Throws<ArgumentException>(() => set.Add("a"));
			Assert.True(set.Contains("a"));
			Assert.True(set.Remove("a"));
			Assert.Empty(set);
		}
	}
}
