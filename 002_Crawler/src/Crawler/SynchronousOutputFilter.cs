using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Crawler
{
	/// <summary>
	/// Base of the filters that exchange items through fields and properties marked
	/// [InputProperty] and [OutputProperty], public or not, keyed by their role.
	/// </summary>
	public abstract class SynchronousOutputFilter : GenericThreadedComponent
	{
		protected IDictionary<string, MemberInfo> inputProperties = new Dictionary<string, MemberInfo>();
		protected IDictionary<string, MemberInfo> outputProperties = new Dictionary<string, MemberInfo>();

		public SynchronousOutputFilter()
		{
			FindProperties(typeof(InputPropertyAttribute), inputProperties);
			FindProperties(typeof(OutputPropertyAttribute), outputProperties);
		}

		private void FindProperties(System.Type attributeType, IDictionary<string, MemberInfo> properties)
		{
			foreach (MemberInfo member in ReflectionServices.GetMembersWithAttribute(this, attributeType))
			{
				IRoleBasedAttribute attribute = (IRoleBasedAttribute)ReflectionServices.GetCustomAttribute(member, attributeType);
				properties[CanonicalizeRole(attribute.Role)] = member;
			}
		}

		protected abstract void Filter();

		/// <summary>
		/// Produces every output property to the connector of its role.
		/// </summary>
		protected void GetOutputProperties()
		{
			foreach (string role in outputProperties.Keys)
			{
				GetOutputProperty(role);
			}
		}

		/// <summary>
		/// A list's items are produced one by one and the list is cleared; any other value that is
		/// not null is produced as it is. An unbound role drops the value.
		/// </summary>
		protected void GetOutputProperty(string role)
		{
			object value = outputProperties[role].GetFieldOrPropertyValue(this);
			IOutputConnector connector = GetOutputConnectorForRole(role);
			IList list = value as IList;
			if (list != null)
			{
				if (connector != null)
				{
					foreach (object item in list)
					{
						connector.ProduceObject(item);
					}
				}
				list.Clear();
			}
			else if (value != null && connector != null)
			{
				connector.ProduceObject(value);
			}
		}
	}
}
