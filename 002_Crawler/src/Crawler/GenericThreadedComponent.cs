using System;
using System.Threading;
using System.Collections.Generic;

namespace Crawler
{
    public abstract class GenericThreadedComponent : GenericComponent
    {
        public delegate void ThreadNotificationDelegate (GenericComponent component);

        private Thread componentThread;
        protected List<Thread> threads = new List<Thread>();
        protected ComponentThreadState componentThreadState = ComponentThreadState.Unstarted;
        private ThreadNotificationDelegate startingDelegate;
        private ThreadNotificationDelegate endingDelegate;
        protected enum ComponentThreadState
        {
            Unstarted,
            Running,
            Stopped
        }
        protected abstract void Execute ();

        public event ThreadNotificationDelegate ThreadInitialization {
            add {
                startingDelegate += value;
            }
            remove {
                startingDelegate -= value;
            }
        }

        public event ThreadNotificationDelegate ThreadTermination {
            add {
                endingDelegate += value;
            }
            remove {
                endingDelegate -= value;
            }
        }

        /// <summary>
        /// Body of the main thread: start notification, Execute, end notification, then Dispose in
        /// all cases.
        /// </summary>
        private void Run ()
        {
            try
            {
                if (startingDelegate != null)
                {
                    startingDelegate (this);
                }
                try
                {
                    Execute ();
                }
                catch (ThreadAbortException)
                {
                    // The abort of RequestSuspend ends here, so the end notification and Dispose
                    // still run.
                    componentThread = null;
                    Thread.ResetAbort ();
                }

                // Reached after an abort too, since the abort is reset above; if a handler or
                // Execute throws anything else, only Dispose runs.
                if (endingDelegate != null)
                {
                    endingDelegate (this);
                }
            }
            finally
            {
                // We need this to run, even if the thread was aborted. It is guaranteed that it will be called at this point.
                Dispose ();
            }
        }

        public override void Start ()
        {
            base.Start ();

            if (componentThread != null)
            {
                throw new CrawlerException ("Component main thread cannot be restarted before it is suspended.");
            }
            // The thread name comes from Name, and helper threads derive their names from it.
            if (Name == null || Name.Length == 0)
            {
                throw new CrawlerException ("Cannot initiate unnamed threads. Each thread should be assigned a unique name.");
            }

            // Set before the thread starts so Execute sees Running from its first check.
            componentThreadState = ComponentThreadState.Running;

            componentThread = new Thread (Run);
            componentThread.Name = Name;
            componentThread.Start ();
        }

        public override void Suspend ()
        {
            base.Suspend ();
			if(componentThread == null) 
			{
				throw new CrawlerException ("Component main thread cannot be suspended before it is started.");
			}

            // Execute must poll componentThreadState and return, or Join blocks indefinitely.
            componentThreadState = ComponentThreadState.Stopped;
			componentThread.Join ();
            // Allow the thread to be restarted cleanly upon suspend.
            componentThread = null;
		}

        protected void RequestSuspend ()
        {
            /*
             * This method allows an executing thread of a component to gracefully
             * terminate itself. This way, the component terminates when and where
             * it wants, and users can immediately restart this component. The
             * alternative to this method is to use the Suspend method, which 
             * does not guarantee a safe termination of componentThread.
             */

            componentThreadState = ComponentThreadState.Stopped;
            // Abort raises ThreadAbortException on the current thread, which Run catches; calling
            // this off the main thread aborts that other thread instead.
            Thread.CurrentThread.Abort ();
        }

        private void RegisterThread (Thread thread, string role)
        {
            if (role != null && role.Length >= 1)
            {
                // Role "fetch" on component "Crawler" gives the thread name "Crawler_Fetch".
                thread.Name = Name + "_" + Char.ToUpper (role[0]) + role.Substring (1);
            }
            // Helper threads are only recorded; nothing here joins or stops them.
            threads.Add(thread);
        }

        protected void StartThread (ThreadStart method, string role)
        {
            Thread thread = new Thread (method);
            RegisterThread (thread, role);
            thread.Start ();
        }

        protected void StartThread (ParameterizedThreadStart method, string role, object parameter)
        {
            Thread thread = new Thread (method);
            RegisterThread (thread, role);
            thread.Start (parameter);
        }

        public override void Dispose ()
        {
        }
    }
}
