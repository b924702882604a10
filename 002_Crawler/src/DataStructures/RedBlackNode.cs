/*
 * A red-black tree node with a key, value, color and links, plus a checker and ordered enumerators
 * that work on the subtree below a node. Leaves are sentinel nodes with no children rather than
 * nulls, so walks stop on IsSentinel and every real node needs two non-null children. Validate
 * checks the red rule and equal black heights recursively. The enumerators keep a stack of pending
 * ancestors to yield ascending or descending order without parent links.
 */
using System.Collections;
using System.Collections.Generic;

namespace DataStructures
{
	public class RedBlackNode<K, V>
	{
		private K key;
		public K Key { get { return key; } set { key = value; } }

		private V data;
		public V Data { get { return data; } set { data = value; } }

		private RedBlackNodeColor color;
		public RedBlackNodeColor Color { get { return color; } set { color = value; } }

		private RedBlackNode<K, V> left;
		public RedBlackNode<K, V> Left { get { return left; } set { left = value; } }

		private RedBlackNode<K, V> right;
		public RedBlackNode<K, V> Right { get { return right; } set { right = value; } }

		private RedBlackNode<K, V> parent;
		public RedBlackNode<K, V> Parent { get { return parent; } set { parent = value; } }
	
		/// <summary>
		/// A node with exactly one child is not a sentinel.
		/// </summary>
		public bool IsSentinel { get { return left == null && right == null; } }

		/// <summary>
		/// New nodes default to red.
		/// </summary>
		public RedBlackNode(): this(RedBlackNodeColor.Red) { }
		public RedBlackNode(RedBlackNodeColor color)
		{
			this.color = color;
		}

		public IEnumerator<RedBlackNode<K, V>> GetAscendingOrder()
		{
			return new RedBlackAscendingEnumerator<K, V>(this);
		}

		public IEnumerator<RedBlackNode<K, V>> GetDescendingOrder()
		{
			return new RedBlackDescendingEnumerator<K, V>(this);
		}

		public int Validate()
		{
			if (!IsSentinel)
			{
				if (color == RedBlackNodeColor.Red && (left.color != RedBlackNodeColor.Black || right.color != RedBlackNodeColor.Black))
					throw new RedBlackException("A red tree node can only have black children.");
		
				int leftBlackHeight = left.Validate();
				int rightBlackHeight = right.Validate();
				if (leftBlackHeight != rightBlackHeight)
					throw new RedBlackException("The number of black nodes along all paths from any given node to the corresponding leaves must be equal.");

				// Sentinels count as 1. A black node over two sentinels returns 2, and a red node
				// over them returns 1.
				return (color == RedBlackNodeColor.Black ? leftBlackHeight + 1 : leftBlackHeight);
			}

			if (color != RedBlackNodeColor.Black)
				throw new RedBlackException("Leaves can only be black.");

			return 1;
		}
	}

	public abstract class RedBlackEnumeratorBase<K, V>: IEnumerator<RedBlackNode<K, V>>
	{
		protected RedBlackNode<K, V> root;
		protected RedBlackNode<K, V> current;
		protected Stack<RedBlackNode<K, V>> stack = new Stack<RedBlackNode<K, V>>();

		public RedBlackEnumeratorBase(RedBlackNode<K, V> node)
		{
			root = node;
			// Reset runs inside the base constructor after root is set. The stack is already
			// created by its field initializer, so derived Reset methods can use both.
			Reset();
		}

		public abstract bool MoveNext();

		public abstract void Reset();

		public RedBlackNode<K, V> Current { get { return current; } }
		public void Dispose() { }
		object IEnumerator.Current { get { return current; } }
	}

	public class RedBlackAscendingEnumerator<K, V>: RedBlackEnumeratorBase<K, V>
	{
		public RedBlackAscendingEnumerator(RedBlackNode<K, V> node): base(node) { }

		public override bool MoveNext()
		{
			if (stack.Count > 0)
			{
				// Pops the smallest pending node, then pushes its right child's left spine so the
				// next smallest is on top. For root 2 with children 1 and 3, Reset pushes 2 and 1,
				// and the calls yield 1, then 2 (pushing 3), then 3.
				current = stack.Pop();

				for (RedBlackNode<K, V> node = current.Right; !node.IsSentinel; node = node.Left)
					stack.Push(node);

				return true;
			}
			else
				return false;

		}

		public override void Reset()
		{
			stack.Clear();

			// A sentinel root gives an empty enumeration.
			for (RedBlackNode<K, V> node = root; !node.IsSentinel; node = node.Left)
				stack.Push(node);
		}
	}

	public class RedBlackDescendingEnumerator<K, V>: RedBlackEnumeratorBase<K, V>
	{
		public RedBlackDescendingEnumerator(RedBlackNode<K, V> node): base(node) { }

		public override bool MoveNext()
		{
			if (stack.Count > 0)
			{
				current = stack.Pop();

				// Mirror of the ascending step: the left child's right spine is pushed, so the
				// next largest is on top.
				for (RedBlackNode<K, V> node = current.Left; !node.IsSentinel; node = node.Right)
					stack.Push(node);

				return true;
			}
			else
				return false;

		}

		public override void Reset()
		{
			stack.Clear();

			// Pushes the right spine, leaving the largest node on top.
			for (RedBlackNode<K, V> node = root; !node.IsSentinel; node = node.Right)
				stack.Push(node);
		}
	}
}
