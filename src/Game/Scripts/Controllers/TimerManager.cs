/*
 * Keeps one shared instance holding remote-time values and a dirty flag that callers mark or
 * clear, and lets listeners subscribe to an event reporting whether a time update succeeded.
 */
using System;

namespace Game.Scripts.Controllers
{
	public class TimerManager
	{
		private static TimerManager _instance;

		public event TimeUpdatedResponse TimeUpdatedResponse;

		public double RemoteLastUpdatedTime { get; private set; }

		public DateTime RemoteLastUpdatedLocalTime { get; private set; }

		public double RemoteLocalTimeDelta { get; private set; }

		/// <summary>
		/// Starts true, so IsRemoteTimeDirty reports dirty until MarkRemoteTimeClear is first
		/// called.
		/// </summary>
		public bool remoteTimerDirtyFlag = true;

		public static TimerManager Instance
		{
			get
			{
				if (TimerManager._instance == null)
				{
					TimerManager._instance = new TimerManager();
				}
				return TimerManager._instance;
			}
		}

		public bool IsRemoteTimeDirty()
		{
			return this.remoteTimerDirtyFlag;
		}

		public void MarkRemoteTimeDirty()
		{
			this.remoteTimerDirtyFlag = true;
		}

		public void MarkRemoteTimeClear()
		{
			this.remoteTimerDirtyFlag = false;
		}

		protected virtual void OnTimeUpdatedResponse(bool success)
		{
			// The event is copied to a local first, so the null check and the call see the same
			// handler list.
			TimeUpdatedResponse timeUpdatedResponse = this.TimeUpdatedResponse;
			if (timeUpdatedResponse != null)
			{
				timeUpdatedResponse(success);
			}
		}
	}
}
