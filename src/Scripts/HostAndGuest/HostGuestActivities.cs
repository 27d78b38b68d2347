public static class HostGuestActivities
{
		public static string hostName = "host";
		public static string guestName = "guest";
}
