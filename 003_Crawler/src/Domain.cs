/*
 * Represents a DNS domain as its labels stored general to specific, so host x.y.org is held as
 * org, y, x, and checks the top-level label against the static TopLevelDomains list. Host names
 * and URIs are split and reversed; the XML text is already in stored order, so serialization
 * round-trips without reversal. SecondaryDomain cuts a name down to its registrable suffix.
 */
using System;
using System.Xml.Serialization;
using System.Net;

namespace Crawler
{
    [Serializable]
    public class Domain
    {
        static String[] domains = null;

        /// <summary>
        /// Must hold an array sorted under the default string comparer before any domain other than
        /// localhost or * is built, because lookups use binary search.
        /// </summary>
        [XmlIgnore]
        public static String[] TopLevelDomains
        {
            get { return domains; }
            set { domains = value; }
        }

        String[] components;

        [XmlText]
        public string DomainString
        {
            get { return ToString(); }
            set { GeneralToSpecificInitialize(value); }
        }

        [XmlIgnore]
        public String[] Components
        {
            get { return components; }
        }

        public Domain() { }

        /// <summary>
        /// Takes the labels as given, already general to specific, with no check.
        /// </summary>
        public Domain(String[] components)
        {
            this.components = components;
        }

        public Domain(Uri uri)
        {
            SpecificToGeneralInitialize(uri.DnsSafeHost);
        }

        public Domain(String host)
        {
            SpecificToGeneralInitialize(host);
        }

        /// <remarks>
        /// Cases:
        ///     host is an IP
        ///     incorrect number of components
        /// </remarks>
        private void SplitHostName(String host)
        {
            IPAddress ip;
            // Text that parses as an IP address throws IPAsDomainException instead of being split.
            if (IPAddress.TryParse(host, out ip)) throw new IPAsDomainException("Host name may not be an IP address, inverse DNS resolution required.");
            components = host.Split('.');
            // A single label passes only as localhost or the wildcard *; any other one-label host
            // throws.
            if (components.Length < 2)
            {
                if ((components.Length < 1) || ((components[0] != "localhost") && (components[0] != "*")))
                    throw new InvalidDomainNameException("A minimum of 2 domain name components are required for non-loopback or non-pattern matching host names.");
            }
        }

        private void VerifyTopLevelDomain()
        {
            if ((components[0] != "*") && (components[0] != "localhost"))
            {
                if (Array.BinarySearch<String>(domains, components[0]) < 0)
                    throw new InvalidDomainNameException("Top-level domain is not registered with IANA.");
            }
        }

        /// <summary>
        /// Initializes a <see cref="Domain"/> instance from a host name specified in ``specific to general'' format.
        /// </summary>
        private void SpecificToGeneralInitialize(String host)
        {
            SplitHostName(host);
            // Reversing first makes components[0] the host's last label, the top-level domain that
            // is checked.
            Array.Reverse(components);
            VerifyTopLevelDomain();
        }

        private void GeneralToSpecificInitialize(String host)
        {
            // XML text is already general to specific, so it is not reversed.
            SplitHostName(host);
            VerifyTopLevelDomain();
        }

        [XmlIgnore]
        public Domain SecondaryDomain
        {
            get
            {
                if (components.Length < 2)
                    throw new InvalidDomainNameException(String.Format("The domain {0} has no secondary domain.", components[0]));
                // A second label that is itself in the list joins the suffix: for org, co, y, x
                // with co listed, the result is org.co.y; with co absent, org.co.
                if ((components.Length > 2) && (Array.BinarySearch(domains, components[1]) >= 0))
                {
                    // This domain has a top-level and a secondary domain.
                    String[] a = new String[3];
                    Array.Copy(components, a, 3);
                    return new Domain(a);
                }
                else
                {
                    // This domain has a top-level domain.
                    String[] a = new String[2];
                    Array.Copy(components, a, 2);
                    return new Domain(a);
                }
            }
        }

        public override string ToString()
        {
            if (components != null)
            {
                // Labels are joined in stored order, so a Domain built from host x.y.org prints
                // org.y.x.
                return String.Join(".", components);
            }
            else return "";
        }
    }

    public class InvalidDomainNameException : Exception
    {
        public InvalidDomainNameException(String message) : base(message) { }
    }

    public class IPAsDomainException : Exception
    {
        public IPAsDomainException(String message) : base(message) { }
    }
}
