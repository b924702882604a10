/*
 * Serves as a base for named crawler components that can have data providers bound to them by
 * role, and that expose property sheets and metrics through overridable create-and-fill hooks.
 * BindProvider calls FindMethodForRole, which uses reflection to check that a class-level
 * attribute declares the role and that exactly one property is marked for it.
 * GetBinderPropertyParameter then checks that property's setter. The provider is then assigned to
 * that property and recorded in the providers table under its canonical role. GetProviders hands
 * out a live view of that table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Crawler
{
	public abstract class GenericBase : IDisposable
	{
		public const string DefaultRole = "default";

		/// <summary>
		/// Set only through InternalName or FrameworkInternalName; while it is null,
		/// LogStatusMessage prints an empty prefix such as "[] text".
		/// </summary>
		string name;

		/// <summary>
		/// Keys come from CanonicalizeRole, so a null role is stored as "default"; Add throws when
		/// the same role is bound twice.
		/// </summary>
		protected IDictionary<string, GenericProvider> providers = new Dictionary<string, GenericProvider>();

		private ProviderEnumerator providerEnumerable;

		public abstract void Dispose();

		public GenericBase()
		{
			// The enumerator holds this instance rather than a copy, so later bindings show up in
			// every enumeration.
			providerEnumerable = new ProviderEnumerator( this );
		}

		public IEnumerable<GenericProvider> GetProviders()
		{
			return providerEnumerable;
		}

		public string Name
		{
			get
			{
				return name;
			}
		}

		internal string FrameworkInternalName
		{
			get
			{
				return InternalName;
			}

			set
			{
				InternalName = value;
			}
		}

		protected string InternalName
		{
			get
			{
				return name;
			}

			set
			{
				name = value;
			}
		}

		protected void LogStatusMessage( string format, params object[] arguments )
		{
			// Formats twice: the caller's arguments first, then the name prefix, e.g. name
			// "fetch", format "got {0}", argument 3 gives "[fetch] got 3".
			string line = string.Format( "[{0}] {1}", name, string.Format( format, arguments ) );
			Logging.WriteRawStatus( line );
		}

		public virtual void Initialize()
		{}

		private Type GetBinderPropertyParameter( PropertyInfo propertyInfo, string role )
		{
			if ( !propertyInfo.CanWrite )
				throw new CrawlerException( string.Format( "The binder property for role {0} associated with this {1} instance lacks a set accessor.", role, this.GetType() ) );

			// An indexed property's setter takes the index as well as the value, so it lands in
			// the default case and is rejected.
			ParameterInfo[] parameters = propertyInfo.GetSetMethod().GetParameters();

			switch ( parameters.Length )
			{
				case 0:
					throw new CrawlerException( string.Format( "The set accessor of the binding property for role {0} associated with this {1} instance has no parameters but a single parameter is expected.", role, this.GetType() ) );

				case 1:
					return parameters[ 0 ].ParameterType;

				default:
					throw new CrawlerException( string.Format( "The set accessor of the binding property for role {0} associated with this {1} instance has more than one parameters. Use of properties with indexers is not permitted.", role, this.GetType() ) );
			}
		}

		protected bool FindMethodForRole( Type classAttributeType, Type memberAttributeType, string role, out PropertyInfo propertyInfo, out Type paramType )
		{
			propertyInfo = null;

			// On class level:

			IBindingAttribute[] classBindingAttributes = (IBindingAttribute[]) this.GetType().GetCustomAttributes( classAttributeType, true );

			// Only the first class attribute whose Role equals the role is examined, because every
			// branch of the inner switch returns or throws.
			foreach ( IBindingAttribute classBindingAttribute in classBindingAttributes )
			{
				if ( role != classBindingAttribute.Role )
					continue;

				// Now see whether we have such a property on instance level:

				PropertyInfo[] propertyInfos = ReflectionServices.GetPropertiesWithAttribute( this, memberAttributeType );
				List<PropertyInfo> matchingPropertyInfos = new List<PropertyInfo>();

				foreach ( PropertyInfo probePropertyInfo in propertyInfos )
				{
					object[] memberBindingAttributes = probePropertyInfo.GetCustomAttributes( memberAttributeType, false );

					// A property carrying two member attributes with the same role is added twice,
					// which reaches the multiple-marker exception.
					foreach ( IRoleBasedAttribute memberBindingAttribute in memberBindingAttributes )
					{
						if ( role != memberBindingAttribute.Role )
							continue;

						matchingPropertyInfos.Add( probePropertyInfo );
					}
				}

				switch ( matchingPropertyInfos.Count )
				{
					case 1:
						propertyInfo = matchingPropertyInfos[ 0 ];
						paramType = GetBinderPropertyParameter( propertyInfo, role );
						return true;

					// False is returned only when the class declares the role but no property is
					// marked for it.
					case 0:
						paramType = null;
						return false;

					default:
						throw new CrawlerException( string.Format( "The class {0} contains multiple {1} markers for the role {2} to perform a binding to this {0} instance.", this.GetType(), memberAttributeType, role ) );
				}
			}

			// Reached when no class attribute matches, including when the class has none at all.
			if ( role != null )
				throw new CrawlerException( string.Format( "The class {0} does not contain a(n) {1} for the role {2} to perform a binding to this {0} instance.", this.GetType(), classAttributeType, role ) );
			else
				throw new CrawlerException( string.Format( "The class {0} does not contain a(n) {1} for the default role to perform a binding to this {0} instance.", this.GetType(), classAttributeType ) );
		}

		protected static string CanonicalizeRole( string role )
		{
			return ( role != null ) ? role : DefaultRole;
		}

		public void BindProvider( GenericProvider provider, string role )
		{
			PropertyInfo propertyInfo;
			Type paramType;

			// On a false return paramType is null, so the type shown in this message is empty.
			if ( !FindMethodForRole( typeof( DataConsumerAttribute ), typeof( ProviderBindingPropertyAttribute ), role, out propertyInfo, out paramType ) )
				throw new CrawlerException( string.Format( "The class {0} does not support data providers as its lacks a provider binding property for type {1} associated with its {2} attribute.", this.GetType(), paramType, typeof( DataConsumerAttribute ) ) );

			// The property is set before the table entry is added, so a duplicate role leaves the
			// property holding the new provider even though Add then throws.
			propertyInfo.SetValue( this, provider, null );
			providers.Add( CanonicalizeRole( role ), provider );
		}

		public PropertySheet Properties
		{
			get
			{
				// Each read builds a fresh sheet, so edits to it take effect only when it is
				// assigned back through the setter, which the base SetProperties ignores.
				PropertySheet propertySheet = CreateProperties();
				FillProperties( propertySheet );
				return propertySheet;
			}

			set
			{
				SetProperties( value );
			}
		}

		protected virtual PropertySheet CreateProperties()
		{
			return new PropertySheet();
		}

		protected virtual void FillProperties( PropertySheet propertySheet )
		{
			propertySheet.Name = name;
		}

		protected virtual void SetProperties( PropertySheet propertySheet )
		{
		}

		public Metrics Metrics
		{
			get
			{
				// Built anew on every read; the base FillMetrics adds nothing, so an unextended
				// component reports an empty Metrics.
				Metrics metrics = CreateMetrics();
				FillMetrics( metrics );
				return metrics;
			}
		}

		protected virtual Metrics CreateMetrics()
		{
			return new Metrics();
		}

		protected virtual void FillMetrics( Metrics metrics )
		{}

		public class ProviderEnumerator : IEnumerable<GenericProvider>
		{
			private GenericBase parent;

			public ProviderEnumerator( GenericBase parent )
			{
				this.parent = parent;
			}

			IEnumerator<GenericProvider> IEnumerable<GenericProvider>.GetEnumerator()
			{
				// Returns the dictionary's own value enumerator, which is invalidated if a
				// provider is bound during enumeration.
				return parent.providers.Values.GetEnumerator();
			}

			public IEnumerator GetEnumerator()
			{
				return parent.providers.Values.GetEnumerator();
			}
		}
	}
}
