/*
 * Produces the current local time after sleeping Interval milliseconds on each Produce call, so
 * outputs are spaced at least that far apart. Interval has its own lock. It is copied into and out
 * of a serializable TimerProperties sheet by FillProperties and SetProperties, each calling the
 * base class first so its entries are handled too.
 */
using System;
using System.ComponentModel;
using System.Threading;

namespace Crawler {
	[OutputProducer( typeof( DateTime ) )]
	class TimerComponent : SimpleProducer<DateTime> {
		private object propertyLock = new object();
		private int interval = 1000;

		public int Interval { get { lock( propertyLock ) { return this.interval; } } set { lock( propertyLock ) { this.interval = value; } } }

		protected override PropertySheet CreateProperties() {
			return new TimerProperties();
		}

		protected override void FillProperties( PropertySheet propertySheet ) {
			base.FillProperties( propertySheet );

			// The cast assumes the sheet was made by CreateProperties.
			TimerProperties properties = (TimerProperties)propertySheet;
			properties.Interval = this.Interval;
		}

		protected override void SetProperties( PropertySheet propertySheet ) {
			base.SetProperties( propertySheet );

			TimerProperties properties = (TimerProperties)propertySheet;
			this.Interval = properties.Interval;
		}

		protected override DateTime Produce() {
			// Interval is read once per call, so a change takes effect from the next Produce; the
			// default is 1000 ms.
			Thread.Sleep( Interval );
			return DateTime.Now;
		}
	}

	[Serializable]
	class TimerProperties : ComponentPropertySheet {
		int interval;

		[Description( "Timer interval in milliseconds." )]
		public int Interval { get { return this.interval; } set { this.interval = value; } }
	}
}
