/*
 * Tracks three things per host id: how many URLs are scheduled, how many documents are being
 * processed, and when the host becomes available again. Each dictionary is locked on itself, so
 * the two counters and the availability map are guarded separately and calls on one never wait for
 * the others. A host with no entry reads as zero, and the first increment creates its entry.
 */
using System;
using System.Collections.Generic;

namespace Crawler
{
	class DynamicHostProvider : AutoDisposingProvider, IScheduledUrlCounter, IProcessedDocumentCounter, IDelayableHost
	{
		Dictionary<int, int> scheduledUrlCount = new Dictionary<int, int>();
		Dictionary<int, int> processedDocuments = new Dictionary<int, int>();
		/// <summary>
		/// Holds, in local clock time, the moment each delayed host becomes available; a host that
		/// was never delayed has no entry.
		/// </summary>
		Dictionary<int, DateTime> hostAvailability = new Dictionary<int, DateTime>();

		#region IScheduledUrlCounter members

		public int GetScheduledUrlCount(int hostId)
		{
			lock (scheduledUrlCount)
			{
				try
				{
					return scheduledUrlCount[hostId];
				}
				catch (KeyNotFoundException)
				{
					return 0;
				}
			}
		}

		public int IncScheduledUrlCount(int hostId)
		{
			lock (scheduledUrlCount)
			{
				try
				{
					return ++scheduledUrlCount[hostId];
				}
				catch (KeyNotFoundException)
				{
					// Only reached when the indexer threw for a missing key, so the entry is
					// created at 1.
					return scheduledUrlCount[hostId] = 1;
				}
			}
		}

		public int IncScheduledUrlCount(int hostId, int count)
		{
			lock (scheduledUrlCount)
			{
				try
				{
					// Adds count and returns the new total, e.g. 2 + 3 returns 5; a host with no
					// entry starts at count itself.
					return scheduledUrlCount[hostId] += count;
				}
				catch (KeyNotFoundException)
				{
					return scheduledUrlCount[hostId] = count;
				}
			}
		}

		public int DecScheduledUrlCount(int hostId)
		{
			lock (scheduledUrlCount)
			{
				try
				{
					// Going below zero raises InvalidOperationException and leaves the count at zero,
					// and so does decrementing a host with no entry.
					if (scheduledUrlCount[hostId] <= 0) throw new KeyNotFoundException();

					return --scheduledUrlCount[hostId];
				}
				catch (KeyNotFoundException)
				{
					throw new InvalidOperationException(string.Format(
						"The number of concurrently allowed downloads on host {0} can't be negative", hostId));
				}
			}
		}

		#endregion

		#region IProcessedDocumentCounter members

		public int GetProcessedDocumentCount(int hostId)
		{
			lock (processedDocuments)
			{
				try
				{
					return processedDocuments[hostId];
				}
				catch (KeyNotFoundException)
				{
					return 0;
				}
			}
		}

		public int IncProcessedDocumentCount(int hostId)
		{
			lock (processedDocuments)
			{
				try
				{
					return ++processedDocuments[hostId];
				}
				catch (KeyNotFoundException)
				{
					return processedDocuments[hostId] = 1;
				}
			}
		}

		public int DecProcessedDocumentCount(int hostId)
		{
			lock (processedDocuments)
			{
				try
				{
					// Same guard as the scheduled counter: a zero or missing entry ends in
					// InvalidOperationException and nothing is changed.
					if (processedDocuments[hostId] <= 0) throw new KeyNotFoundException();

					return --processedDocuments[hostId];
				}
				catch (KeyNotFoundException)
				{
					throw new InvalidOperationException(string.Format(
						"The number of documents being parsed on host {0} can't be negative", hostId));
				}
			}
		}

		#endregion

		#region IDelayableHost members

		public TimeSpan AvailableIn(int hostId)
		{
			TimeSpan ts;

			lock (hostAvailability)
			{
				try
				{
					ts = hostAvailability[hostId] - DateTime.Now;
					// Clamped so a deadline that has passed reads as zero, e.g. a deadline two
					// seconds ago gives zero, not minus two seconds.
					return ts > TimeSpan.Zero ? ts : TimeSpan.Zero;
				}
				catch (KeyNotFoundException)
				{
					return TimeSpan.Zero;
				}
			}
		}

		public void Delay(int hostId, TimeSpan time)
		{
			lock (hostAvailability)
			{
				// Overwrites any earlier deadline, so a shorter delay set later replaces a longer
				// one still running.
				hostAvailability[hostId] = DateTime.Now + time;
			}
		}

		#endregion
	}
}
