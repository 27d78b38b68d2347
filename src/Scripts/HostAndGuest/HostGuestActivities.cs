/*
 * Chooses the activity for a host's visit by cycling through that host's list with a per-host
 * visit count, unless the debug menu forces one.
 */
using System.Collections.Generic;

public static class HostGuestActivities
{
		public static string hostName = "host";
		public static string guestName = "guest";

		// the activities each host offers, handed out in turn
		private static Dictionary<string, string[]> activities = new Dictionary<string, string[]>()
		{
				{ "jack", new string[] { "Bath", "Nap" } },
				{ "jinja", new string[] { "Bubble", "Gift" } },
				{ "robin", new string[] { "Balloon", "Birdhouse" } },
				{ "rosy", new string[] { "Plant", "Dressup" } },
				{ "harvey", new string[] { "Train", "Dishwasher" } },
		};
		private static Dictionary<string, int> visits = new Dictionary<string, int>();


		public static string NextActivity( string host )
		{
				if( HostGuestActivitiesDebugMenu.Activity != null )
						return HostGuestActivitiesDebugMenu.Activity;

				host = host.ToLower();
				int visit;
				visits.TryGetValue( host, out visit );
				visits[host] = visit + 1;
				// The third call for "Jack" lowers the name to jack, finds visit 2, stores 3, and
				// 2 % 2 = 0 gives Bath. A forced debug activity leaves the counts alone, and a
				// host missing from the table throws here.
				return activities[host][visit % activities[host].Length];
		}
}
