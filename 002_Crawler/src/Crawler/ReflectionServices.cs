using System;
using System.Reflection;

namespace Crawler
{
	/// <summary>
	/// Various utilities for reflection. (In .NET, some utilities are available as
	/// instance methods of the Type class or indirectly, such as via the FieldInfo class
	/// objects.) This class contains mostly static methods that resemble these oddly 
	/// dissimilar functions in a more consistent way; it also contains a number of helper
	/// functions for common tasks.
	/// </summary>
	public static class ReflectionServices
	{
		/// <summary>
		/// A useful variant of Type.GetType() that also searches for types in the referenced assemblies.
		/// </summary>
		/// <param name="typeName">Full type name.</param>
		/// <returns>A type.</returns>
		public static Type GetType(string typeName)
		{
			// debugging can cause problems in one case: if the requesting assembly is compiled with debugging and
			// the requested assembly is not, the runtime may return the debuggable version of the requested type.
			// note that this does not occur for leaf components (the entry assembly does not compiled with debugging)

			Type foundType = Type.GetType(typeName, false);
			// First try the normal lookup, which covers the calling assembly and mscorlib or an
			// assembly-qualified name.
			if (foundType != null)
			{
				return foundType;
			}

			// Then the entry assembly, then each assembly it references directly; assemblies
			// referenced only indirectly are not searched. Without an entry assembly, as under a
			// test runner, the type is reported missing.
			Assembly entryAssembly = Assembly.GetEntryAssembly();
			if (entryAssembly == null)
			{
				throw new CrawlerException(string.Format("Unable to load type {0}.", typeName));
			}
			foundType = GetTypeFromAssembly(typeName, entryAssembly.GetName());
			if (foundType != null)
			{
				return foundType;
			}

			foreach (AssemblyName assemblyName in entryAssembly.GetReferencedAssemblies())
			{
				foundType = GetTypeFromAssembly(typeName, assemblyName);
				if (foundType != null)
				{
					return foundType;
				}
			}

			// Never returns null; a type that cannot be found throws.
			throw new CrawlerException(string.Format("Unable to load type {0}.", typeName));
		}

		/// <summary>
		/// Gets a type from a specific assembly.
		/// </summary>
		/// <param name="typeName">Full type name.</param>
		/// <param name="assemblyName">Assembly name.</param>
		/// <returns>Type.</returns>
		private static Type GetTypeFromAssembly(string typeName, AssemblyName assemblyName)
		{
			string qualifiedName = Assembly.CreateQualifiedName(assemblyName.FullName, typeName);
			return Type.GetType(qualifiedName, false);
		}

		//
		// property related methods
		//

		/// <summary>
		/// Finds all properties with a specific custom attribute.
		/// </summary>
		/// <param name="self">Object instance.</param>
		/// <param name="attributeType">Custom attribute type.</param>
		/// <returns>Property info objects with the specified attribute.</returns>
		public static PropertyInfo[] GetPropertiesWithAttribute(object self, Type attributeType)
		{
			// A plain object has no members worth searching, so an empty array is returned instead
			// of calling FindMembers.
			if (self.GetType() != typeof(object))
			{
				MemberInfo[] unsortedMembers = self.GetType().FindMembers(MemberTypes.Property,
					BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance,
					new MemberFilter(MemberCustomAttributeFilter), attributeType);

				PropertyInfo[] properties = new PropertyInfo[unsortedMembers.Length];
				// FindMembers returns MemberInfo[]; the copy casts each element, which is valid
				// because only properties were requested.
				Array.Copy(unsortedMembers, properties, properties.Length);
				return properties;
			}

			return new PropertyInfo[0];
		}

		/// <summary>
		/// Finds a property with a custom attribute. Ensures that only one property with this attribute exists.
		/// </summary>
		/// <param name="self">Object instance.</param>
		/// <param name="attributeType">Custom attribute type</param>
		/// <returns>First property info object with the custom attribute.</returns>
		public static PropertyInfo GetPropertyWithAttribute(object self, Type attributeType)
		{
			// Zero matches gives null, more than one throws, so callers can rely on uniqueness.
			PropertyInfo[] properties = GetPropertiesWithAttribute(self, attributeType);
			switch (properties.Length)
			{
				case 0:
					return null;
				case 1:
					return properties[0];
				default:
					throw new AmbiguousMatchException(
						string.Format("Multiple properties exist marked with the attribute {0}.", attributeType));
			}
		}

		//
		// method related methods
		//

		/// <summary>
		/// Finds all methods with a specific custom attribute.
		/// </summary>
		/// <param name="self">Object instance.</param>
		/// <param name="attributeType">Custom attribute type.</param>
		/// <returns>Method info objects with the specified attribute.</returns>
		public static MethodInfo[] GetMethodsWithAttribute(object self, Type attributeType)
		{
			if (self.GetType() != typeof(object))
			{
				MemberInfo[] unsortedMembers = self.GetType().FindMembers(MemberTypes.Method,
					BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance,
					new MemberFilter(MemberCustomAttributeFilter), attributeType);

				MethodInfo[] methods = new MethodInfo[unsortedMembers.Length];
				Array.Copy(unsortedMembers, methods, methods.Length);
				return methods;
			}

			return new MethodInfo[0];
		}

		/// <summary>
		/// Finds a method with a custom attribute. Ensures that only one method with this attribute exists.
		/// </summary>
		/// <param name="self">Object instance.</param>
		/// <param name="attributeType">Custom attribute type</param>
		/// <returns>First method info object with the custom attribute.</returns>
		public static MethodInfo GetMethodWithAttribute(object self, Type attributeType)
		{
			MethodInfo[] methods = GetMethodsWithAttribute(self, attributeType);
			switch (methods.Length)
			{
				case 0:
					return null;
				case 1:
					return methods[0];
				default:
					throw new AmbiguousMatchException(
						string.Format("Multiple methods exist marked with the attribute {0}.", attributeType));
			}
		}

		//
		// member related methods
		//

		/// <summary>
		/// Finds all properties and fields with a specific custom attribute.
		/// </summary>
		/// <param name="self">Object instance.</param>
		/// <param name="attributeType">Custom attribute type.</param>
		/// <returns>Property and field info objects with the specified attribute.</returns>
		public static MemberInfo[] GetMembersWithAttribute(object self, Type attributeType)
		{
			if (self.GetType() != typeof(object))
			{
				MemberInfo[] members = self.GetType().FindMembers(MemberTypes.Field | MemberTypes.Property,
					BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance,
					new MemberFilter(MemberCustomAttributeFilter), attributeType);
				return members;
			}

			return new MemberInfo[0];
		}

		//
		// custom attribute related methods
		//

		/// <summary>
		/// Member custom attribute filter (FindMembers sub-routine).
		/// </summary>
		/// <param name="memberInfo">Member for which the filter callback routine is invoked.</param>
		/// <param name="filterCriterion">Filter criterion.</param>
		/// <returns>True if the member or a matching base member carries the attribute.</returns>
		private static bool MemberCustomAttributeFilter(MemberInfo memberInfo, object filterCriterion)
		{
			Type attributeType = (Type)filterCriterion;
			// Attributes are checked with inherit set to false; inheritance is handled by walking
			// base types below.
			if (memberInfo.IsDefined(attributeType, false))
			{
				return true;
			}

			Type baseType = memberInfo.DeclaringType;
			// Members declared on object have no base declaration to inspect.
			if (baseType == typeof(object))
			{
				return false;
			}
			// Walks from the declaring type itself up to, but not including, object, using the
			// first member with the same name and signature at each level.
			do
			{
				MemberInfo[] baseMembers = baseType.FindMembers(MemberTypes.Field | MemberTypes.Property,
					BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance,
					new MemberFilter(MemberSignatureFilter), memberInfo);
				if (baseMembers.Length > 0)
				{
					MemberInfo baseMemberInfo = baseMembers[0];
					if (baseMemberInfo.IsDefined(attributeType, false))
					{
						return true;
					}
				}
				baseType = baseType.BaseType;
			}
			while (baseType != typeof(object));
			return false;
		}

		/// <summary>
		/// Tests if the parameter lists of two methods are identical (duh!).
		/// </summary>
		/// <param name="parameters">Associated parameter descriptors.</param>
		/// <param name="baseParameters">Base parameter descriptors.</param>
		/// <returns>True if the signatures match.</returns>
		private static bool AreParametersIdentical(ParameterInfo[] parameters, ParameterInfo[] baseParameters)
		{
			// Only parameter types are compared; names and modifiers are ignored.
			if (parameters.Length != baseParameters.Length)
			{
				return false;
			}
			for (int parameterIndex = 0; parameterIndex < parameters.Length; ++parameterIndex)
			{
				if (parameters[parameterIndex].ParameterType != baseParameters[parameterIndex].ParameterType)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Member signature filter (FindMembers sub-routine).
		/// </summary>
		/// <param name="memberInfo">Member for which the filter callback routine is invoked.</param>
		/// <param name="filterCriterion">Filter criterion.</param>
		/// <returns>True if the member signatures match.</returns>
		private static bool MemberSignatureFilter(MemberInfo memberInfo, object filterCriterion)
		{
			MemberInfo otherMemberInfo = (MemberInfo)filterCriterion;
			// Members of different kind or name never match, whatever their types.
			if (memberInfo.Name != otherMemberInfo.Name || memberInfo.MemberType != otherMemberInfo.MemberType)
			{
				return false;
			}

			if (memberInfo.MemberType == MemberTypes.Field)
			{
				FieldInfo fieldInfo = (FieldInfo)memberInfo;
				FieldInfo otherFieldInfo = (FieldInfo)otherMemberInfo;
				return fieldInfo.FieldType == otherFieldInfo.FieldType;
			}
			else if (memberInfo.MemberType == MemberTypes.Property)
			{
				PropertyInfo propertyInfo = (PropertyInfo)memberInfo;
				PropertyInfo otherPropertyInfo = (PropertyInfo)otherMemberInfo;
				if (propertyInfo.PropertyType != otherPropertyInfo.PropertyType)
				{
					return false;
				}

				// A readable property is decided by its getter alone; the setter is only compared
				// when the property is write-only.
				if (propertyInfo.CanRead)
				{
					MethodInfo methodInfo = otherPropertyInfo.GetGetMethod(true);
					if (methodInfo != null)
					{
						return AreParametersIdentical(propertyInfo.GetGetMethod(true).GetParameters(),
							methodInfo.GetParameters());
					}
					else
					{
						return false;
					}
				}
				if (propertyInfo.CanWrite)
				{
					MethodInfo methodInfo = otherPropertyInfo.GetSetMethod(true);
					if (methodInfo != null)
					{
						return AreParametersIdentical(propertyInfo.GetSetMethod(true).GetParameters(),
							methodInfo.GetParameters());
					}
					else
					{
						return false;
					}
				}

				// A property with neither accessor never matches.
				return false;
			}

			return false;
		}

		/// <summary>
		/// Gets custom attribute of the specified type, irrespective of the class in which it is defined, going
		/// up in the class inheritance hierarchy. Fails if multiple definitions (e.g., in more than one class)
		/// are found. Assumes that the attribute usage property AllowMultiple is false.
		/// Important: Assumes that custom attributes are not virtual! (In other words the CLR does not inspect
		/// the class inheritance hierarchy for custom attribute virtualization. The method does check to see
		/// if virtualization has been implemented in the region it searches.)
		/// </summary>
		/// <param name="memberInfo">Member info.</param>
		/// <param name="attributeType">Custom attribute type.</param>
		/// <returns>Custom attribute.</returns>
		public static Attribute GetCustomAttribute(MemberInfo memberInfo, Type attributeType)
		{
			// Only the first attribute is returned, which relies on AllowMultiple being false.
			Attribute[] attributes = (Attribute[])memberInfo.GetCustomAttributes(attributeType, false);
			if (attributes.Length > 0)
			{
				return attributes[0];
			}

			Type baseType = memberInfo.DeclaringType;
			// Starts above the declaring type and stops before object; if the declaring type's
			// base is already object, no base is searched.
			while (baseType.BaseType != typeof(object))
			{
				baseType = baseType.BaseType;
				MemberInfo[] baseMembers = baseType.FindMembers(MemberTypes.Field | MemberTypes.Property,
				BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance,
				new MemberFilter(MemberSignatureFilter), memberInfo);
				if (baseMembers.Length > 0)
				{
					MemberInfo baseMemberInfo = baseMembers[0];
					attributes = (Attribute[])baseMemberInfo.GetCustomAttributes(attributeType, false);
					if (attributes.Length > 0)
					{
						return attributes[0];
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Gets a property derived from a type or from one of its base classes.
		/// </summary>
		/// <param name="originalType">Type.</param>
		/// <param name="currentType">Type + base classes.</param>
		/// <param name="propertyName">Name.</param>
		/// <returns>Property info object.</returns>
		private static PropertyInfo GetProperty(Type originalType, Type currentType, string propertyName)
		{
			// NonPublic instance lookup at each level lets private properties of base classes be
			// found.
			PropertyInfo property = currentType.GetProperty(propertyName,
				BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
			if (property != null)
			{
				return property;
			}

			// Recurses one base type at a time; reaching object without a match throws instead of
			// returning null.
			if (currentType != typeof(object))
			{
				return GetProperty(originalType, currentType.BaseType, propertyName);
			}

			throw new MissingMemberException(
				string.Format("The property with the name {0} does not exist in class {1} or one of its base classes.",
				propertyName, originalType));
		}

		/// <summary>
		/// Assigns a value to a field or a property, public or not.
		/// </summary>
		/// <param name="memberInfo">Field or property info.</param>
		/// <param name="self">Object instance.</param>
		/// <param name="value">Value.</param>
		public static void SetFieldOrPropertyValue(this MemberInfo memberInfo, object self, object value)
		{
			if (memberInfo is FieldInfo)
			{
				((FieldInfo)memberInfo).SetValue(self, value);
			}
			else
			{
				((PropertyInfo)memberInfo).GetSetMethod(true).Invoke(self, new object[] { value });
			}
		}

		/// <summary>
		/// Reads the value of a field or a property, public or not.
		/// </summary>
		/// <param name="memberInfo">Field or property info.</param>
		/// <param name="self">Object instance.</param>
		/// <returns>Value.</returns>
		public static object GetFieldOrPropertyValue(this MemberInfo memberInfo, object self)
		{
			if (memberInfo is FieldInfo)
			{
				return ((FieldInfo)memberInfo).GetValue(self);
			}
			return ((PropertyInfo)memberInfo).GetGetMethod(true).Invoke(self, null);
		}

		/// <summary>
		/// Gets a property derived from a type or from one of its base classes.
		/// This method is probably not needed, as Property.GetProperty() allows
		/// retrieving private properties from the base class as of .NET Framework 2.0.
		/// </summary>
		/// <param name="type">Type.</param>
		/// <param name="propertyName">Name.</param>
		/// <returns>Property info object.</returns>
		public static PropertyInfo GetProperty(Type type, string propertyName)
		{
			return GetProperty(type, type, propertyName);
		}
	}
}
