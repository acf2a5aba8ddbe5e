using System;
using System.Reflection;
using System.Threading;
using log4net;

namespace Garbera.Util.Threading
{
	/// <summary>
	/// Base of the background workers. Each Start runs DoWork on a new background thread with
	/// stopThread cleared, so one worker object can be started again after it has finished.
	/// Cancellation is cooperative: Stop only sets stopThread, which DoWork loops poll.
	/// </summary>
	public abstract class ThreadWorker
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private Thread m_Thread;
		private volatile bool m_IsRunning;
		protected volatile bool stopThread;

		public event WorkCompleteEvent WorkCompleted;
		public event WorkStoppedEvent WorkStopped;
		public event StatusChangedEvent StatusChanged;

		/// <summary>
		/// True from Start until DoWork raises WorkCompleted or returns.
		/// </summary>
		public bool IsRunning
		{
			get { return m_IsRunning; }
		}

		public void Start()
		{
			Start(ThreadPriority.Normal);
		}

		public void Start(ThreadPriority priority)
		{
			stopThread = false;
			m_IsRunning = true;
			m_Thread = new Thread(new ThreadStart(Run));
			m_Thread.IsBackground = true;
			m_Thread.Priority = priority;
			m_Thread.Start();
		}

		/// <summary>
		/// An exception that ends DoWork is logged; it does not end the program.
		/// </summary>
		private void Run()
		{
			try
			{
				DoWork();
			}
			catch (Exception ex)
			{
				log.Error(GetType().Name + " work failed", ex);
			}
			finally
			{
				m_IsRunning = false;
			}
		}

		/// <summary>
		/// Asks DoWork to end and raises WorkStopped on the calling thread when a run was going.
		/// </summary>
		public virtual void Stop()
		{
			bool wasRunning = m_IsRunning;
			stopThread = true;
			if (wasRunning && WorkStopped != null)
			{
				WorkStopped(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Stops, lets BeforeStop end any child workers, then waits for the thread to end.
		/// </summary>
		public void StopAndJoin()
		{
			Stop();
			BeforeStop();
			Thread thread = m_Thread;
			if (thread != null && thread != Thread.CurrentThread)
			{
				thread.Join();
			}
		}

		protected abstract void DoWork();

		protected virtual void BeforeStop()
		{
		}

		/// <summary>
		/// The worker counts as finished before the handlers run, so a handler that asks
		/// IsRunning of this worker sees false.
		/// </summary>
		protected void RaiseWorkCompleted()
		{
			m_IsRunning = false;
			if (WorkCompleted != null)
			{
				WorkCompleted(this, EventArgs.Empty);
			}
		}

		protected void RaiseStatusChanged(string message)
		{
			if (StatusChanged != null)
			{
				StatusChanged(this, new StatusChangedEventArgs(message));
			}
		}
	}
}
