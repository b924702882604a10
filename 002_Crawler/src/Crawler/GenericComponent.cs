/*
 * GenericComponent keeps a component's input and output connectors in two dictionaries keyed by
 * role, and exposes them through three enumerable wrappers created once in the constructor.
 * Binding a connector goes through RegisterConnector, which uses reflection to call an optional
 * public BindConnector overload and to set a property that FindMethodForRole picks by attribute
 * and role. Only after that is the connector stored under its canonicalized role. Remote
 * connectors skip the dictionaries and only set such a property to a Uri. The property sheet
 * reports the two connector counts.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Crawler
{
    public abstract class GenericComponent : GenericBase
    {
        /// <summary>
        /// A live view of the parent's input dictionary, not a copy, so connectors bound after
        /// construction show up in later enumerations. Changing the dictionary while an enumeration
        /// is in progress makes the Dictionary enumerator throw.
        /// </summary>
        public class InputConnectorEnumerator : IEnumerable<IInputConnector>, IEnumerable
        {
            private GenericComponent parent;

            public InputConnectorEnumerator(GenericComponent parent)
            {
                this.parent = parent;
            }

            IEnumerator<IInputConnector> IEnumerable<IInputConnector>.GetEnumerator()
            {
                return parent.inputConnectors.Values.GetEnumerator();
            }

            public IEnumerator GetEnumerator()
            {
                return parent.inputConnectors.Values.GetEnumerator();
            }
        }

        private InputConnectorEnumerator inputEnumerable;

        public class OutputConnectorEnumerator : IEnumerable<IOutputConnector>, IEnumerable
        {
            private GenericComponent parent;

            public OutputConnectorEnumerator(GenericComponent parent)
            {
                this.parent = parent;
            }

            IEnumerator<IOutputConnector> IEnumerable<IOutputConnector>.GetEnumerator()
            {
                return parent.outputConnectors.Values.GetEnumerator();
            }

            public IEnumerator GetEnumerator()
            {
                return parent.outputConnectors.Values.GetEnumerator();
            }
        }

        private OutputConnectorEnumerator outputEnumerable;

        /// <summary>
        /// Yields every input connector first, then every output connector, each in its
        /// dictionary's own enumeration order.
        /// </summary>
        public class ConnectorEnumerator : IEnumerable<IConnectorBase>, IEnumerable
        {
            private GenericComponent parent;

            public ConnectorEnumerator(GenericComponent parent)
            {
                this.parent = parent;
            }

            IEnumerator<IConnectorBase> IEnumerable<IConnectorBase>.GetEnumerator()
            {
                foreach (KeyValuePair<string, IInputConnector> kvp in parent.inputConnectors)
                {
                    yield return kvp.Value;
                }
                foreach (KeyValuePair<string, IOutputConnector> kvp in parent.outputConnectors)
                {
                    yield return kvp.Value;
                }
            }

            public IEnumerator GetEnumerator()
            {
                foreach (KeyValuePair<string, IInputConnector> kvp in parent.inputConnectors)
                {
                    yield return kvp.Value;
                }
                foreach (KeyValuePair<string, IOutputConnector> kvp in parent.outputConnectors)
                {
                    yield return kvp.Value;
                }
            }
        }

        private ConnectorEnumerator connectorEnumerable;


        /// <summary>
        /// Keys come from GenericBase.CanonicalizeRole in BindInputConnector and
        /// BindOutputConnector. Dictionary.Add throws on a key that is already present, so each
        /// canonical role can hold at most one connector per direction.
        /// </summary>
        protected IDictionary<string, IInputConnector> inputConnectors = new Dictionary<string, IInputConnector> ();
        protected IDictionary<string, IOutputConnector> outputConnectors = new Dictionary<string, IOutputConnector> ();
        private IList<GenericComponent> embeddedComponents = new List<GenericComponent>();

        /// <summary>
        /// The wrappers keep a reference to this instance, so they stay valid for its whole
        /// lifetime.
        /// </summary>
        public GenericComponent ()
        {
            connectorEnumerable = new ConnectorEnumerator (this);
            inputEnumerable = new InputConnectorEnumerator (this);
            outputEnumerable = new OutputConnectorEnumerator (this);
        }

        protected override PropertySheet CreateProperties ()
        {
            return new ComponentPropertySheet ();
        }

        /// <summary>
        /// The cast throws if the sheet is not a ComponentPropertySheet; CreateProperties supplies
        /// that type.
        /// </summary>
        protected override void FillProperties (PropertySheet propertySheet)
        {
            ComponentPropertySheet properties = (ComponentPropertySheet) propertySheet;
            base.FillProperties (properties);
            properties.InputConnectorCount = inputConnectors.Count;
            properties.OutputConnectorCount = outputConnectors.Count;
        }

        protected override void SetProperties (PropertySheet propertySheet)
        {
            ComponentPropertySheet properties = (ComponentPropertySheet) propertySheet;
            base.SetProperties (properties);
        }

        /// <summary>
        /// Start and Suspend are no-op hooks here; subclasses override them.
        /// </summary>
        public virtual void Start ()
        {
            
        }

        public virtual void Suspend ()
        {
            
        }

        public IList<GenericComponent> EmbeddedComponents => embeddedComponents;

        /// <summary>
        /// Looks the role up exactly as given, returning null when it is absent. The keys were
        /// stored after CanonicalizeRole, so pass a role in its canonical form to get a match.
        /// </summary>
        public IInputConnector GetInputConnectorForRole (string role)
        {
            return inputConnectors.TryGetValue (role, out IInputConnector connector) ? connector : null;
        }

        public IOutputConnector GetOutputConnectorForRole (string role)
        {
            return outputConnectors.TryGetValue (role, out IOutputConnector connector) ? connector : null;
        }

        private void RegisterConnector (System.Type classAttributeType, System.Type methodAttributeType, string connectorRole, System.Type nonGenericConnectorType, IConnectorBase connector)
        {
            // GetMethod matches only a public method named BindConnector whose parameters are
            // exactly string and the non-generic connector interface. A component without such an
            // overload is skipped silently.
            MethodInfo bindConnectorMethod = GetType ().GetMethod ("BindConnector", new System.Type[] { typeof (string), nonGenericConnectorType });
            if (bindConnectorMethod != null)
            {
                bindConnectorMethod.Invoke (this, new object[] { connectorRole, connector });
            }

            // If no property is found for the role, the method returns without error, and the
            // caller still adds the connector to its dictionary.
            bool success = FindMethodForRole (classAttributeType, methodAttributeType, connectorRole, out PropertyInfo binder, out System.Type parameterType);
            if (!success)
            {
                return;
            }

            // The connector must be assignable to the property's parameter type. For example, a
            // property typed for a narrower connector class rejects any other IConnectorBase
            // implementation with a CrawlerException.
            if (!parameterType.IsInstanceOfType (connector))
            {
                throw new CrawlerException (string.Format ("The binding property for role {0} associated with this {1} instance has parameters of inappropriate type. Parameter types must match those used in the {2} attribute; {3} required, {4} passed.",
                    connectorRole,
                    GetType (),
                    classAttributeType,
                    parameterType,
                    connector.GetType ()
                ));
            }

            // The null argument means the property has no index parameters.
            binder.SetValue (this, connector, null);
        }

        public void BindInputConnector (IInputConnector connector, string connectorRole)
        {
            // RegisterConnector runs before Add. If the role is a duplicate, the BindConnector
            // call and the property assignment have already happened by the time Add throws.
            RegisterConnector (typeof(InputConsumerAttribute), typeof (InputConnectorBindingPropertyAttribute), connectorRole, typeof (IInputConnector), connector);
            inputConnectors.Add (GenericBase.CanonicalizeRole (connectorRole), connector);
        }

        public void BindOutputConnector (IOutputConnector connector, string connectorRole)
        {
            RegisterConnector (typeof(OutputProducerAttribute), typeof (OutputConnectorBindingPropertyAttribute), connectorRole, typeof (IOutputConnector), connector);
            outputConnectors.Add (GenericBase.CanonicalizeRole (connectorRole), connector);
        }

        /// <summary>
        /// Unlike RegisterConnector, a missing property is an error here, because the Uri has
        /// nowhere else to go.
        /// </summary>
        private void RegisterRemoteConnector (System.Type classAttributeType, System.Type methodAttributeType, string role, System.Uri locator)
        {
            bool success = FindMethodForRole (classAttributeType, methodAttributeType, role, out PropertyInfo binder, out System.Type parameterType);
            if (!success)
            {
                throw new CrawlerException (string.Format ("The {0} component does not support remote connectors as its lacks a remote connector binder property annotated with {1} for its respective {2} attribute.",
                    GetType (),
                    methodAttributeType,
                    classAttributeType
                ));
            }

            // This is an exact type comparison. A property declared as a Uri subclass or as object
            // fails this check even though it could hold the value.
            success = parameterType == typeof (System.Uri);
            if (!success)
            {
                throw new CrawlerException (string.Format ("Remote connector binder properties annotated with {0} expect a(n) {1}.",
                    methodAttributeType,
                    typeof (System.Uri)
                ));
            }

            binder.SetValue (this, locator, null);
        }

        public void RegisterRemoteInputConnector (ExternalUri locator, string role)
        {
            // Only the Url of the ExternalUri reaches the binding property. Nothing is added to
            // inputConnectors, so remote connectors do not appear in the enumerations or counts.
            RegisterRemoteConnector (typeof(InputConsumerAttribute), typeof (InputConnectorBindingPropertyAttribute), role, locator.Url);
        }

        public void RegisterRemoteOutputConnector (ExternalUri locator, string role)
        {
            RegisterRemoteConnector (typeof(OutputProducerAttribute), typeof (OutputConnectorBindingPropertyAttribute), role, locator.Url);
        }

        /*
        * These functions allow us to enumerate connectors without copying the dictionary everytime we access
        * this member variable. The enumerator members are instantiated once in the constructor, minimizing
        * unnecessary recopying.
        *
        **/

        public IEnumerable<IInputConnector> GetInputConnectors ()
        {
            // Always returns the same wrapper instance, which reads the dictionary each time it is
            // enumerated.
            return inputEnumerable;
        }

        public IEnumerable<IOutputConnector> GetOutputConnectors ()
        {
            return outputEnumerable;
        }

        public IEnumerable<IConnectorBase> GetConnectors ()
        {
            // Its non-generic enumeration yields the same sequence, inputs followed by outputs.
            return connectorEnumerable;
        }
    }
}
