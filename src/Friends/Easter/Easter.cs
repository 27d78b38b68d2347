/*
 * Reads the app's theme preference to decide whether Easter content shows, and describes a date
 * window around a special day.
 */
using UnityEngine;

namespace Friends.Easter
{
	public static class Easter
	{
		public static bool IsEasterNow
		{
			get { return IsEaster( System.DateTime.Now ); }
		}
		
		/// <summary>
		/// checkTime is not read. The answer comes only from the "appTheme" preference: true for
		/// "easter", and false for "default", any other value or a missing key.
		/// </summary>
		public static bool IsEaster(System.DateTime checkTime)
		{
			string pref = PlayerPrefs.GetString("appTheme", "default");

			if (pref == "default")
			{
				return false;
			}

			if (pref == "easter")
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Logs the date in green when IsEaster matches expected and in red otherwise, and returns
		/// whether it matched.
		/// </summary>
		public static bool TestInSeason(int year, int month, int day, bool expected)
		{
			System.DateTime date = new System.DateTime(year, month, day);

			bool outcome = IsEaster(date);

			bool result = outcome == expected;

			if (outcome)
			{
				Debug.Log(string.Format("<color="+ (result ? "green" : "red") +">{0} is in Easter season</color>", date));
			}
			else
			{
				Debug.Log(string.Format("<color="+ (result ? "green" : "red") +">{0} is not in Easter season</color>", date));
			}

			return result;
		}
	}

	public struct Season
	{
        public System.DateTime  SpecialDay;
        
        public System.TimeSpan  PreTime;
        public System.TimeSpan  PostTime;

        public Season(int year, int month, int day, int leadUpDays = 14, int postDays = 3)
        {
            SpecialDay      = new System.DateTime(year, month, day);

            PreTime         = new System.TimeSpan(-leadUpDays, 0, 0, 0);
            PostTime        = new System.TimeSpan(postDays, 0, 0, 0);
        }

        /// <summary>
        /// Returns -1 before the special day minus the lead-up days, 1 after the special day plus
        /// PostTime, and otherwise 0, with both ends inclusive. With the defaults, a check at 10:00
        /// three days after the special day returns 1, because the window ends at midnight.
        /// </summary>
        public int InSeason(System.DateTime checkDate)
        {
            if (checkDate.CompareTo(SpecialDay.Add(PreTime)) < 0)
            {
                return -1;
            }

            if (checkDate.CompareTo(SpecialDay.Add(PostTime)) > 0)
            {
                return 1;
            }

            return 0;
        }
    }
}
