/*
 * Holds a globally readable activity string and a private open flag.
 */
using UnityEngine;

public class HostGuestActivitiesDebugMenu : MonoBehaviour
{
		public static string Activity { get; protected set; }
		private bool IsOpen { get; set; }
}
