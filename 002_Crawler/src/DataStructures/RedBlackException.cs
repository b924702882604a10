using System;

namespace DataStructures
{
	/// <summary>
	/// Raised when a red-black tree operation or validation fails.
	/// </summary>
	[Serializable]
	public class RedBlackException : Exception
	{
		public RedBlackException(string message) : base(message) { }
	}
}
