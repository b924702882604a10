/*
 * Looks up crawl URLs in the database through the bound ClientDataProvider, by id or by URL, and
 * wraps the row in a UrlNode whose referer id is -1; when no row is found the result is null.
 */
namespace Crawler
{
	using System;
	using System.Data;

	[DataConsumer(typeof(ClientDataProvider))]
	class SimpleUrlProvider : AutoDisposingProvider, IUrlProvider
	{
		private ClientDataProvider dataProvider = null;

		/// <summary>
		/// Must be bound before either indexer is used.
		/// </summary>
		[ProviderBindingProperty]
		public ClientDataProvider DataProvider
		{
			set
			{
				dataProvider = value;
			}
		}

		public UrlNode this[int id]
		{
			get
			{
				// Locks on the instance so concurrent lookups run one at a time.
				lock (this)
				{
					ParameterCollection parameters = new ParameterCollection();
					parameters["id"] = id;

					IDataReader reader = dataProvider.ExecuteReader("GetUrlById", parameters);

					UrlNode result;

					// A row whose url column is database null is also reported as not found.
					if (reader.Read() && reader["url"] != DBNull.Value)
						result = new UrlNode(id, -1, (int)reader["host_id"], (Priority)reader["priority"], new Uri((string)reader["url"]));
					else
						result = null;

					dataProvider.TerminateReader(reader);
					return result;
				}
			}
		}

		public UrlNode this[Uri url]
		{
			get
			{
				lock (this)
				{
					ParameterCollection parameters = new ParameterCollection();
					// The fragment is dropped before the lookup, so "page#top" and "page" find the
					// same row, and the returned node carries the URL without it.
					url = UrlTools.RemoveFragment(url);
					parameters["url"] = url.ToString();

					IDataReader reader = dataProvider.ExecuteReader("GetUrlId", parameters);

					UrlNode result;
					if (reader.Read())
						result = new UrlNode((int)reader["id"], -1, (int)reader["host_id"], (Priority)reader["priority"], url);
					else
						result = null;

					dataProvider.TerminateReader(reader);
					return result;
				}
			}
		}
	}
}
