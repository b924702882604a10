/*
 * Maps domains to job Guids through stored procedures in a SQL Server database. Setting
 * ConnectionString connects at once. Connecting loads the top-level domain list into
 * Domain.TopLevelDomains and clears the Guid registry, so it must happen before any lookup. The
 * indexer checks a local cache and then the database. AssignJob has the database create a Guid for
 * a domain that has none. Each call opens the one shared connection and closes it in a finally
 * block, so the connection is open only during a call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Crawler {
    public class MarshallDatabase : GenericProvider {
        string connectionString;
        SqlConnection connection;

        /// <summary>
        /// Caches only Guids found by LookUpGuid; Guids from AssignJob are not added here.
        /// </summary>
        AcceleratorMap<Domain, Guid> domain_to_guid = new AcceleratorMap<Domain, Guid>(64);

        public override string ConnectionString {
            get { return connectionString; }
            set {
                connectionString = value;
                Connect();
            }
        }

        /// <summary>
        /// Returns Guid.Empty when the database has no Guid for the domain.
        /// </summary>
        public Guid this[Domain domain] {
            get {
                Guid guid;
                if (domain_to_guid.TryGetValue(domain, out guid)) return guid;

                guid = LookUpGuid(domain);
                // An empty result is not cached, so a domain assigned later is looked up again and
                // cached then.
                if (guid != Guid.Empty) domain_to_guid.Add(domain, guid);
                return guid;
            }
        }

        /// <summary>
        /// Replaces any earlier connection object without disposing it, each time the connection
        /// string is set.
        /// </summary>
        public void Connect() {
            connection = new SqlConnection(connectionString);
            try {
                List<string> topLevelDomains = new List<string>();
                connection.Open();

                using (SqlCommand retrieve_tlds = new SqlCommand("RetrieveTopLevelDomains", connection)) {
                    retrieve_tlds.CommandType = CommandType.StoredProcedure;
                    using (SqlDataReader reader = retrieve_tlds.ExecuteReader()) {
                        while (reader.Read())
                            topLevelDomains.Add(reader[0].ToString().Trim());

                        string[] tlds = topLevelDomains.ToArray();
                        // The list is sorted with the default string comparer before being
                        // published to the static Domain.TopLevelDomains.
                        Array.Sort(tlds);
                        Domain.TopLevelDomains = tlds;
                    }
                }

                // Runs only after the top-level domains load without error; a failure in either
                // step still closes the connection.
                using (SqlCommand clear_registry = new SqlCommand("ClearGuidRegistry", connection)) {
                    clear_registry.CommandType = CommandType.StoredProcedure;
                    clear_registry.ExecuteNonQuery();
                }
            }
            finally { connection.Close(); }
        }

        public Guid AssignJob(Domain domain) {
            Guid guid;
            try {
                connection.Open();
                using (SqlCommand assignGuid =
                    new SqlCommand("AssignGuidToDomain", connection)) {
                    assignGuid.Parameters.Add("@domain", SqlDbType.NVarChar, 60).Value = domain.ToString();
                    assignGuid.CommandType = CommandType.StoredProcedure;
                    // The scalar result is cast to string; a null result makes the Guid
                    // constructor throw, and the connection is still closed.
                    guid = new Guid((string)assignGuid.ExecuteScalar());
                }
            }
            finally { connection.Close(); }
            return guid;
        }

        public void RegisterGuid(Guid guid) {
            try {
                connection.Open();
                using (SqlCommand register = new SqlCommand("RegisterGuid", connection)) {
                    register.Parameters.Add("@guid", SqlDbType.UniqueIdentifier).Value = guid;
                    register.CommandType = CommandType.StoredProcedure;
                    register.ExecuteNonQuery();
                }
            }
            finally { connection.Close(); }
        }

        private Guid LookUpGuid(Domain domain) {
            Guid guid;
            try {
                connection.Open();
                using (SqlCommand retrieveGuid =
                    new SqlCommand("RetrieveGuidByDomain", connection)) {
                    retrieveGuid.Parameters.Add("@domain", SqlDbType.NVarChar, 60).Value = domain.ToString();
                    retrieveGuid.CommandType = CommandType.StoredProcedure;
                    // ExecuteScalar gives null when the procedure returns no rows, which becomes
                    // Guid.Empty.
                    string strGuid = (string)retrieveGuid.ExecuteScalar();
                    if (strGuid != null)
                        guid = new Guid(strGuid);
                    else guid = Guid.Empty;
                }
            }
            finally { connection.Close(); }
            return guid;
        }

        public override void Dispose() { connection.Dispose(); }
    }
}
