using System;

namespace Crawler
{
	/// <summary>
	/// Abstract base class for data providers.
	/// </summary>
	/// <remarks>
	/// Properties can only be defined in the abstract class and used in derived classes.
	/// </remarks>
	public abstract class GenericProvider : GenericBase
	{
		/// <summary>
		/// Symbolic connection identifier.
		/// </summary>
		public abstract string ConnectionString
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Autodisposing provider. Does not create an external resource.
	/// </summary>
	public class AutoDisposingProvider : GenericProvider
	{
		/// <summary>
		/// Always null; only null may be assigned (assumes that no external resource is obtained).
		/// </summary>
		public override string ConnectionString
		{
			get
			{
				return null;
			}
			set
			{
				// Only null is accepted, so configuration cannot attach an external resource to
				// this provider.
				if (value != null)
				{
					throw new Exception("An auto-disposing data provider does not reserve external unmanaged resources.");
				}
			}
		}

		/// <summary>
		/// Empty dispose function (assumes that no external resource is obtained).
		/// </summary>
		public override void Dispose()
		{
		}
	}
}
