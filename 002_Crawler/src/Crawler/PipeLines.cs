using System;

namespace Crawler
{
    /// <summary>
    /// Marks a component type member as an embedded component.
    /// <remarks>
    /// Use cases:
    /// <list type="bullet">
    ///     <item><description>In a NexusProducer class, if you define a sub-component,
    ///     to do sub-tasks. The Initialize and Dispose method of the sub-objects are called by the owner
    ///     component's Initialize and Dispose methods.</description></item>
    /// </list>
    /// </remarks>
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EmbeddedComponentAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EmbeddedComponentAttribute"/> class.
        /// </summary>
        public EmbeddedComponentAttribute()
        { }
    }

    /// <summary>
    /// Defines an input connector, which can serve multiple input roles of a component,
    /// which can consume multiple types of object.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class InputConsumerAttribute : Attribute, IBindingAttribute, IRoleBasedAttribute
    {
        /// <summary>
        /// Since AllowMultiple is set, one class can carry this attribute several times, once per
        /// role or consumed type.
        /// </summary>
        private string role;
        private Type type;

        /// <summary>
        /// Returns the role of this connector.
        /// </summary>
        /// <returns>String specifying the role.</returns>
        public string Role
        {
            get { return role; }
            set { role = value; }
        }
        /// <summary>
        /// Type of the object this connector consumes.
        /// </summary>
        public Type Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InputConsumerAttribute"/> class.
        /// </summary>
        /// <param name="role">Specifies the role of the connector.</param>
        /// <param name="type">Type of the object the connector consumes.</param>
        public InputConsumerAttribute(string role, Type type)
        {
            this.role = role;
            this.type = type;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="InputConsumerAttribute"/> class.
        /// </summary>
        /// <param name="type">Type of the object the connector consumes.</param>
        public InputConsumerAttribute(Type type)
        {
            // Role stays null here unless it is set by name in the attribute usage through the
            // Role property.
            this.type = type;
        }
    }

        /// <summary>
    /// Defines an output connector, which can serve multiple output roles of a component,
    /// which can produce multiple types of object.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class OutputProducerAttribute : Attribute, IBindingAttribute, IRoleBasedAttribute
    {
        /// <summary>
        /// Since AllowMultiple is set, one class can declare several output connectors, once per
        /// role or produced type.
        /// </summary>
        private string role;
        private Type type;

        /// <summary>
        /// Returns the role of this connector.
        /// </summary>
        /// <returns>String specifying the role.</returns>
        public string Role
        {
            get { return role; }
            set { role = value; }
        }
        /// <summary>
        /// Type of the object this connector produces.
        /// </summary>
        public Type Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OutputProducerAttribute"/> class.
        /// </summary>
        /// <param name="role">Specifies the role of the connector.</param>
        /// <param name="type">Type of the object the connector produces.</param>
        public OutputProducerAttribute(string role, Type type)
        {
            this.role = role;
            this.type = type;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="OutputProducerAttribute"/> class.
        /// </summary>
        /// <param name="type">Type of the object the connector produces.</param>
        public OutputProducerAttribute(Type type)
        {
            // Role stays null here unless it is set by name through the Role property.
            this.type = type;
        }
    }

    /// <summary>
    /// Attribute to mark a ConsumerComponent that needs to be bound to a Data Providing component.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple=true)]
    public class DataConsumerAttribute : Attribute, IBindingAttribute, IRoleBasedAttribute
    {
        /// <summary>
        /// Role and Type below read and write these fields. Here Type is the providing component's
        /// type, not the data type as in the connector attributes.
        /// </summary>
        private string providerRole;
        private Type providerType;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataConsumerAttribute"/> class.
        /// </summary>
        /// <param name="role">Role of data that is consumed.</param>
        /// <param name="providerType">Type of the producing component that produces the data.</param>
        public DataConsumerAttribute(string role, Type providerType)
        {
            this.providerRole = role;
            this.providerType = providerType;
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="DataConsumerAttribute"/> class.
        /// </summary>
        /// <param name="providerType">Type of the producing component that produces the data.</param>
        public DataConsumerAttribute(Type providerType)
        {
            // Without a role, only the provider type identifies the binding, and Role stays null.
            this.providerType = providerType;
        }
        
        /// <summary>
        /// Role of data that is consumed.
        /// </summary>
        public string Role
        {
            get { return providerRole; }
            set { providerRole = value; }
        }

        /// <summary>
        /// Type of the producing component that produces the data.
        /// </summary>
        public Type Type
        {
            get { return providerType; }
            set { providerType = value; }
        }
    }

    /// <summary>
    /// Attribute to mark a generic data consumer that the marked property can be used to request data from
    /// a data providing component.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class InputPropertyAttribute : Attribute, IRoleBasedAttribute
    {
        /// <summary>
        /// AllowMultiple is false, so a property or field carries at most one input role. The
        /// parameterless constructor leaves the role null.
        /// </summary>
        private string role;

        /// <summary>
        /// Initializes a new instance of the <see cref="InputPropertyAttribute"/> class.
        /// </summary>
        public InputPropertyAttribute()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="InputPropertyAttribute"/> class.
        /// </summary>
        /// <param name="role">Role.</param>
        public InputPropertyAttribute(string role)
        {
            this.role = role;
        }

        /// <summary>
        /// Role
        /// </summary>
        public string Role
        {
            get { return role; }
            set { role = value; }
        }
    }

    /// <summary>
    /// Attribute to mark a generic data provider that the marked property can be used to provide data
    /// for data consuming components.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class OutputPropertyAttribute : Attribute, IRoleBasedAttribute
    {
        /// <summary>
        /// AllowMultiple is false, so a property or field carries at most one output role. The
        /// parameterless constructor leaves the role null.
        /// </summary>
        private string role;

        /// <summary>
        /// Initializes a new instance of the <see cref="OutputPropertyAttribute"/> class.
        /// </summary>
        public OutputPropertyAttribute()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="OutputPropertyAttribute"/> class.
        /// </summary>
        /// <param name="role">Role.</param>
        public OutputPropertyAttribute(string role)
        {
            this.role = role;
        }

        /// <summary>
        /// Role
        /// </summary>
        public string Role
        {
            get { return role; }
            set { role = value; }
        }
    }
    /// <summary>
    /// This attribute marks the appropriate C# property as to be set by the Framework.
    /// The attribute should be applied to a property that is of type IProvider.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class ProviderBindingPropertyAttribute : Attribute, IRoleBasedAttribute
    {
        /// <summary>
        /// Allowed only on properties, not fields, and at most once per property; the role is null
        /// unless given.
        /// </summary>
        private string role;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProviderBindingPropertyAttribute"/> class.
        /// </summary>
        public ProviderBindingPropertyAttribute()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProviderBindingPropertyAttribute"/> class.
        /// </summary>
        /// <param name="role">Role.</param>
        public ProviderBindingPropertyAttribute(string role)
        {
            this.role = role;
        }

        /// <summary>
        /// Role
        /// </summary>
        public string Role
        {
            get { return role; }
            set { role = value; }
        }
    }

    /// <summary>
    /// This attribute marks the appropriate C# property as to be set by the Framework.
    /// The attribute should be applied to a property that is of type IInputConnector.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class InputConnectorBindingPropertyAttribute : Attribute, IRoleBasedAttribute
    {
        /// <summary>
        /// Allowed only on properties, at most once each; the role is null unless given.
        /// </summary>
        private string role;

        /// <summary>
        /// Initializes a new instance of the <see cref="InputConnectorBindingPropertyAttribute"/> class.
        /// </summary>
        public InputConnectorBindingPropertyAttribute()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="InputConnectorBindingPropertyAttribute"/> class.
        /// </summary>
        /// <param name="role">Role.</param>
        public InputConnectorBindingPropertyAttribute(string role)
        {
            this.role = role;
        }

        /// <summary>
        /// Role
        /// </summary>
        public string Role
        {
            get { return role; }
            set { role = value; }
        }
    }
    
    /// <summary>
    /// This attribute marks the appropriate C# property as to be set by the Framework.
    /// The attribute should be applied to a property that is of type IOutputConnector.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class OutputConnectorBindingPropertyAttribute : Attribute, IRoleBasedAttribute
    {
        /// <summary>
        /// Allowed only on properties, at most once each; the role is null unless given.
        /// </summary>
        private string role;

        /// <summary>
        /// Initializes a new instance of the <see cref="OutputConnectorBindingPropertyAttribute"/> class.
        /// </summary>
        public OutputConnectorBindingPropertyAttribute()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="OutputConnectorBindingPropertyAttribute"/> class.
        /// </summary>
        /// <param name="role">Role.</param>
        public OutputConnectorBindingPropertyAttribute(string role)
        {
            this.role = role;
        }

        /// <summary>
        /// Role
        /// </summary>
        public string Role
        {
            get { return role; }
            set { role = value; }
        }
    }
}
