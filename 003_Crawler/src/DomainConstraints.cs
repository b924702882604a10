/*
 * Holds an allow list and a deny list of domains and decides whether a host passes them. Each list
 * is turned into a tree of nested Hashtables keyed by domain component. The XML serializer fills
 * the two lists through the get-only properties. AddConstraints must then be called to build the
 * trees and empty the lists; the two-array constructor builds the trees directly. A host passes
 * when it matches the affirmative tree and does not match the negative tree.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Crawler {
    [Serializable]
    public class DomainConstraints {
        [NonSerialized]
        Hashtable affirmativeRoot = new Hashtable();
        [NonSerialized]
        Hashtable negativeRoot = new Hashtable();
        List<Domain> affirmativeConstraints = new List<Domain>();
        List<Domain> negativeConstraints = new List<Domain>();

        [XmlElement("AffirmativeConstraint", typeof(Domain))]
        public List<Domain> AffirmativeConstraints {
            get { return affirmativeConstraints; }
        }

        [XmlElement("NegativeConstraint", typeof(Domain))]
        public List<Domain> NegativeConstraints {
            get { return negativeConstraints; }
        }

        public DomainConstraints() { }

        /// <summary>
        /// Builds the trees straight from the arrays, so the serializable lists stay empty.
        /// </summary>
        public DomainConstraints(Domain[] affirmativeConstraints, Domain[] negativeConstraints) {
            foreach (Domain constraint in affirmativeConstraints)
                AddConstraint(affirmativeRoot, constraint);
            foreach (Domain constraint in negativeConstraints)
                AddConstraint(negativeRoot, constraint);
        }

        /// <summary>
        /// Running this twice adds nothing new, because the lists are cleared after their first
        /// transfer into the trees.
        /// </summary>
        public void AddConstraints() {
            Logging.WriteInitBegin("Resolving domain name constraints...");
            foreach (Domain constraint in affirmativeConstraints) {
                AddConstraint(affirmativeRoot, constraint);
            }
            affirmativeConstraints.Clear();

            foreach (Domain constraint in negativeConstraints) {
                AddConstraint(negativeRoot, constraint);
            }
            negativeConstraints.Clear();

            Logging.WriteInitEnd(true);
        }

        /// <summary>
        /// Walks down from the root, creating a child table for each missing component, so
        /// constraints sharing a prefix share nodes and duplicates merge.
        /// </summary>
        private void AddConstraint(Hashtable root, Domain constraint) {
            Hashtable current = root;
            string component;
            string[] components = constraint.Components;
            for (int i = 0; i < components.Length; ++i) {
                component = components[i];
                if (!current.ContainsKey(component)) {
                    current.Add(component, new Hashtable());
                }
                current = (Hashtable)current[component];
            }
        }

        /// <summary>
        /// Matching needs a wildcard node on the path: a host that only reaches the empty last node
        /// of a plain constraint fails. For example, constraint [a, b, +] matches host [a, b, c] at
        /// the third step but not [a, b]; with "*" in place of "+" both match. An empty tree
        /// rejects every host.
        /// </summary>
        private bool HostSatisfiesConstraints(Hashtable root, Domain host) {
            Hashtable current = root;
            for (int i = 0; i < host.Components.Length; ++i) {
                string component = host.Components[i];
                // A wildcard at this node accepts any remaining components, before the next one is
                // even checked.
                if (current.ContainsKey("*") || current.ContainsKey("+"))
                    return true;
                if (current.ContainsKey(component))
                    current = (Hashtable)current[component];
                else return false;
            }

            // Once every component is used up, only "*" matches; "+" needs at least one more
            // component.
            if (current.ContainsKey("*")) return true;
            return false;
        }

        public bool HostSatisfiesConstraints(Domain host) {
            return HostSatisfiesConstraints(affirmativeRoot, host) &&
                !HostSatisfiesConstraints(negativeRoot, host);
        }
    }
}
