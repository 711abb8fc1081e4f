/*
 * Measures how far a component's clock is from the local UTC clock by timing a single call to the
 * clock reader the caller supplies, then logs the offset, or logs the failure and rethrows it.
 */
using System;
using System.Reflection;
using Solrovia.Diagnostics;
using Solrovia.Emcs.MessageBus;

namespace Solrovia.ComponentState
{
	public static class ComponentStateTools
	{
		private static readonly SolroviaLogger log = SolroviaLogger.GetLogger(MethodBase.GetCurrentMethod().DeclaringType, null);
		public static int GetComponentTimeDelta(Func<DateTime> sync, BaseLogicalAddress component)
		{
			int timeDelta = 0;
			try
			{
				var before = DateTime.UtcNow;
				DateTime componentDateTime = sync();
				// The two offsets are averaged, which equals the offset from the midpoint of the
				// call. For example, with before at 0 ms, after at 100 ms and the component at 350
				// ms, the result is (350+250)/2 = 300; the value is positive when the component
				// runs ahead.
				var after = DateTime.UtcNow;
				// to help millisecond resolution
				timeDelta = (int)(((componentDateTime - before).TotalMilliseconds + (componentDateTime - after).TotalMilliseconds) / 2.0);
				log.InfoFormat("Log delta={0} for component={1}", timeDelta, component);
			}
			catch (Exception ex)
			{
				log.Error(string.Format("Error syncing component={0} - assuming there is no time delta", component), ex);
				throw;
			}
			return timeDelta;
		}
	}	
}
