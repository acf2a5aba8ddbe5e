using System;

namespace Garbera.Util.Threading
{
	/// <summary>
	/// Cancellation is cooperative. StopTask only sets the flag, and subclasses must poll Quit to
	/// stop their work.
	/// </summary>
	public abstract class CancelableTask
	{
		private string m_StatusMessage = "";
		private bool quit = false;

		#region virtual methods

		/// <summary>
		/// Can override this function - by default, it sets the quit
		/// variable to false
		/// </summary>
		public virtual void StartTask()
		{
			this.SetStatusMessage("Starting task...");
			this.quit = false;
		}

		/// <summary>
		/// Can override this function - by default, it sets the quit
		/// variable to true
		/// </summary>
		public virtual void StopTask()
		{
			this.SetStatusMessage("Stopping task...");
			this.quit = true;
		}
		#endregion

		#region quit
		protected bool Quit
		{
			get
			{
				return quit;
			}
			set
			{
				this.quit = value;
			}
		}
		#endregion

		#region status change event and message
		/// <summary>
		/// Handlers run synchronously on whichever thread calls SetStatusMessage.
		/// </summary>
		public event StatusChangedEvent StatusChanged;

		private void RaiseStatusChangedEvent(string message)
		{
			if (StatusChanged != null)
			{
				StatusChanged(this, new StatusChangedEventArgs(message));
			}
		}

		protected void SetStatusMessage(string message)
		{
			// The message is stored before the event fires, so handlers calling GetStatusMessage
			// see the new value.
			this.m_StatusMessage = message;
			this.RaiseStatusChangedEvent(message); 
		}

		public string GetStatusMessage()
		{
			return m_StatusMessage;
		}
		#endregion

		#region Task completion stuff
		public event TaskCompleteEvent TaskComplete;

		/// <summary>
		/// The quit flag is reset after the handlers run, so an earlier StopTask does not cancel a
		/// later run.
		/// </summary>
		protected void OnTaskComplete(object sender, EventArgs e)
		{
			if (TaskComplete != null)
			{
				TaskComplete(sender, e);
			}

			this.quit = false;
		}
		#endregion
	}
	#region helper classes for the status stuff
	/// <summary>
	/// event handler for status changed
	/// </summary>
	/// <param name="objEvent"></param>
	public delegate void StatusChangedEvent(object sender, StatusChangedEventArgs objEvent); // Declare event handler

	/// <summary>
	/// args for status changed event
	/// </summary>
	public class StatusChangedEventArgs : EventArgs
	{
		private string _strStatus;

		public string Status
		{
			get { return _strStatus; }
		}

		public StatusChangedEventArgs(string Status)
		{
			_strStatus = Status;
		}

	}

	#endregion
}
