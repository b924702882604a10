using System;
using System.Collections.Generic;
using System.Threading;
using System.Timers;

namespace Crawler {
///////////////////////////////////////////////////////////////////////////
/// GenericEventQueue<SubjectType>
///<summary>Delayed queue with delayed event</summary>
///<remarks>
/// If its input is a subject and a delay time then after the time elapsed the subject
/// is sent to output
///</remarks>
///////////////////////////////////////////////////////////////////////////
internal class GenericEventQueue<SubjectType>: SimpleConsumer<Pair<TimeSpan,SubjectType>> {
	/// <summary>
	/// Input is a delay and a subject. A delay of zero or more schedules the subject; a negative
	/// delay withdraws it.
	/// </summary>
	[OutputConnectorBindingProperty]
	public IOutputConnector<SubjectType> OutboundConnector {
		set {
			queue_out=value;
		}
	}
	private IOutputConnector<SubjectType> queue_out;
	private ISearchablePriorityQueue<DateTime,SubjectType> eventQueue;
	private SubjectType nextEventSubject;
	private System.Timers.Timer timer;

	public GenericEventQueue(): base() {
		eventQueue=new SearchableBinaryHeap<DateTime,SubjectType>();
		timer = new System.Timers.Timer();
		timer.Enabled=false;
		timer.Elapsed+=new ElapsedEventHandler(OnTimer);
	}

	private void OnTimer(object source, ElapsedEventArgs e) {
		lock (this) {
			// Disabled first so the repeating timer cannot fire again while the queue is
			// re-examined.
			timer.Enabled=false;
			// SetTimer sends the subject that is due and re-arms for the next one.
			SetTimer();
		}
	}

	private void SetTimer() {
		lock(this) {
			while(!eventQueue.IsEmpty) {
				Pair<DateTime,SubjectType> entry=eventQueue.Peek();
				// Overdue or due-now entries are emitted in this loop instead of arming the timer
				// with a zero or negative interval.
				TimeSpan elapseTime=entry.First-DateTime.Now;
				if(elapseTime<=TimeSpan.Zero) {
					eventQueue.Pop();
					// Produce runs while the lock is held.
					queue_out.Produce(entry.Second);
				}
				else {
					nextEventSubject=entry.Second;
					// elapseTime is positive here, which Timer.Interval requires.
					timer.Interval=elapseTime.TotalMilliseconds;
					timer.Enabled=true;
					return;
				}
			}
			// An empty queue leaves the timer off.
			timer.Enabled=false;
		}
	}

	protected override void Consume(Pair<TimeSpan,SubjectType> newEvent) {
		lock(this) {
			if(newEvent.First>=TimeSpan.Zero) {
				eventQueue.Push(DateTime.Now+newEvent.First,newEvent.Second);
			}
			else {
				// Withdrawing a subject that is not queued is ignored.
				try { eventQueue.Remove(newEvent.Second); }
				catch(KeyNotFoundException) {}
			}
		}
		// Re-arms the timer, because the new entry may now be the earliest.
		SetTimer();
	}
}
}//namespace Crawler
