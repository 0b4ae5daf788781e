/*
 * Carries the UTC time passed to its constructor; SystemFreezeListener passes the moment it
 * noticed the gap.
 */
using System;

namespace AlphaControlAgent.Classes.SystemFreezeEvents
{
    public class DefrostEventArgs : EventArgs
	{
		public DateTime UtcDefrostTime { get; }
		
		public DefrostEventArgs(DateTime defrostTime)
		{
			UtcDefrostTime = defrostTime;
        }
	}
}
