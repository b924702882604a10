/*
 * Turns each incoming Uri into zero or one DesignatedUri tagged with its domain's job Guid. Filter
 * drops non-http links and recently seen ones. It resolves the host through DNS to a Domain and
 * checks that against the domain constraints. It then takes the Guid from MarshallDatabase, asking
 * it to assign one when none exists. The provider and the Constraints file path must both be set
 * before Filter runs, since Filter dereferences both.
 */
using System;
using System.Net;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Crawler {
    [DataConsumer(typeof(MarshallDatabase))]
    [InputConsumer(typeof(System.Uri))]
    [OutputProducer(typeof(DesignatedUri))]
    class PrincipalMarshaller : SimpleFilter<Uri, DesignatedUri> {
        private AcceleratorSet<Uri> recently_referenced = new AcceleratorSet<Uri>(2000);
        /// <summary>
        /// Maps a host name as written to its resolved Domain, so DNS is queried once per name
        /// while it stays in the map.
        /// </summary>
        private AcceleratorMap<string, Domain> hostAliases = new AcceleratorMap<string, Domain>(2000);

        private MarshallDatabase database;
        private DomainConstraints constraints;

        [ProviderBindingProperty]
        public MarshallDatabase Provider {
            set { database = value; }
        }

        public string Constraints {
            set {
                try {
                    XmlSerializer serializer = new XmlSerializer(typeof(DomainConstraints));
                    using (Stream input = new FileStream(value, FileMode.Open, FileAccess.Read))
                        constraints = serializer.Deserialize(input) as DomainConstraints;
                    // Builds the lookup trees from the deserialized lists; any failure here,
                    // including a missing file, is wrapped in a CrawlerException naming the path.
                    constraints.AddConstraints();
                } catch (Exception invalid) {
                    throw new CrawlerException(
                        string.Format("Unable to open and parse domain constraint file {0}.", value),
                        invalid);
                }
            }
        }

        protected override IList<DesignatedUri> Filter(Uri uri) {
            List<DesignatedUri> output = new List<DesignatedUri>();
            Domain domain;
            Guid guid;

            // The comparison is exact, so https and every other scheme yield an empty list.
            if (uri.Scheme != "http") return output;
            else if (!recently_referenced.TestAndAdd(uri) &&
                ExtractDomain(uri, out domain)) {
                    // A new domain gets its Guid from AssignJob; the next link of that domain asks
                    // the database again through the indexer, which then caches it.
                    guid = database[domain];
                    if (guid != Guid.Empty) output.Add(
                        new DesignatedUri(guid, uri));
                    else output.Add(
                        new DesignatedUri(database.AssignJob(domain), uri));
            }

            return output;
        }

        /// <summary>
        /// Returns true with the secondary domain of the host in domain, or false with domain null
        /// or unusable.
        /// </summary>
        private bool ExtractDomain(Uri uri, out Domain domain) {
            string hostname = uri.DnsSafeHost;
            IPHostEntry entry;
            IPAddress address;

            // Ignore localhost.
            if (hostname == "localhost" || hostname == "127.0.0.1") {
                domain = null;
                return false;
            }
            else if (!hostAliases.TryGetValue(hostname, out domain)) {
                // A literal address is resolved in reverse and a name forward; a failed lookup
                // rejects the link.
                switch (Uri.CheckHostName(hostname)) {
                    case UriHostNameType.IPv4:
                    case UriHostNameType.IPv6:
                        address = IPAddress.Parse(hostname);
                        try { entry = Dns.GetHostEntry(address); }
                        catch (System.Net.Sockets.SocketException) { return false; }
                        break;
                    case UriHostNameType.Dns:
                        try { entry = Dns.GetHostEntry(hostname); }
                        catch (System.Net.Sockets.SocketException) { return false; }
                        break;
                    default: return false;
                }

                // Only a host that is not a literal address becomes a Domain, built from the name
                // DNS returned, and is cached.
                if (!IPAddress.TryParse(hostname, out address)) {
                    domain = new Domain(entry.HostName);
                    hostAliases.Add(hostname, domain);
                }
                else return false;
            }

            // Cached hosts skip DNS but are checked against the constraints on every call, using
            // the full resolved domain.
            if (constraints.HostSatisfiesConstraints(domain)) {
                // The caller receives the secondary domain, so the Guid is shared by every host
                // under it.
                domain = domain.SecondaryDomain;
                return true;
            }
            else {
                domain = null;
                return false;
            }
        }
    }
}
