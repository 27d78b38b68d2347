/*
 * Plays through the title, the world and the activities to check visiting a friend, the order in
 * which activities are offered, leaving an activity with Escape, and going back to the title.
 * There is no constructor, and the log is static and shared across tests, so each test clears it
 * before starting and Loads filters it to the load lines in order. OnTheStreetAsJack taps past the
 * title and picks jack from the sky.
 */
using System.IO;
using System.Linq;
using Friends.Example;
using UnityEngine;
using Xunit;

namespace Friends.Tests {
    // Visiting a friend: jack chosen from the sky lands at x -400; robin's door is at screen 806,298 after the fall.
    public class VisitTests {
        static readonly StringWriter Log = new StringWriter();

        static void OnTheStreetAsJack() {
            // Clears the shared log so that Loads holds only this test's loads.
            Log.GetStringBuilder().Clear();
            Host.Start("Title", Log);
            Host.Tap(512f, 384f);
            Host.Wait(3f);
            // Picks jack from the sky at screen point 112,384.
            Host.Tap(112f, 384f);
            Host.Wait(3f);
        }

        /// <summary>
        /// Splits the log into lines and keeps, in order, those that start with "load ".
        /// </summary>
        static string[] Loads { get { return Log.ToString().Split('\n').Where(l => l.StartsWith("load ")).ToArray(); } }

        [Fact]
        public void TapOnAHouseWalksToTheDoorWhereTheHostWavesThenTheCurtainLeadsIntoTheActivity() {
            OnTheStreetAsJack();
            Host.Tap(806f, 298f);
            Host.Wait(0.5f);

            var door = GameObject.Find("World/Slot_robin/House/Door").GetComponent<HouseDoorAnimatorController>();
            // Half a second after the tap, the door plays the host waving and the walking hero
            // ignores input.
            Assert.Equal("robin_host_waving", door.GetComponent<SagoEngine.MeshAnimator>().Animation.name);
            Assert.True(WalkingHeroBehaviour.Current.ignoreInput);
            Host.Wait(1f);
            Assert.Equal("transition_orange_door_in", Object.FindObjectOfType<DoorTransitionAnimatorController>().GetComponent<SagoEngine.MeshAnimator>().Animation.name);
            Host.Wait(1.5f);

            Assert.Equal("load Balloon", Loads.Last());
            // Entering robin's house makes robin the host and jack the guest, and the activity
            // places each under Hosts and Guests.
            Assert.Equal(("robin", "jack"), (HostGuestActivities.hostName, HostGuestActivities.guestName));
            Assert.NotNull(GameObject.Find("Balloon/Hosts/robin"));
            Assert.NotNull(GameObject.Find("Balloon/Guests/jack"));
            Assert.Null(GameObject.Find("Balloon/Hosts/jack"));
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void EachHostHandsOutItsActivitiesInTurnSoThatEveryActivityIsReached() {
            var heroes = new[] { "jack", "jinja", "robin", "rosy", "harvey" };
            // Two calls per hero make ten offers in all; sorted, they must equal the ten activity
            // names, each exactly once.
            var offered = heroes.SelectMany(h => new[] { HostGuestActivities.NextActivity(h), HostGuestActivities.NextActivity(h) }).ToArray();

            Assert.Equal(new[] { "Balloon", "Bath", "Birdhouse", "Bubble", "Dishwasher", "Dressup", "Gift", "Nap", "Plant", "Train" }, offered.OrderBy(a => a).ToArray());
            Assert.Equal(offered[0], HostGuestActivities.NextActivity("Jack"));
        }

        [Fact]
        public void EscapeInAnActivityBringsTheGuestBackAtTheHostsHouseWithItsOwnHouseHidden() {
            Log.GetStringBuilder().Clear();
            // Starts straight in the balloon activity, with robin as host and jack as guest.
            Host.Start("Balloon", Log, null, "robin", "jack");
            Host.Wait(1f);
            EngineHost.PressKey(KeyCode.Escape);
            Host.Wait(4f);

            Assert.Equal("load WorldScene", Loads.Last());
            var hero = WalkingHeroBehaviour.Current;
            Assert.Equal("jack", hero.heroName);
            Assert.True(hero.IsVisible());
            // Jack is back at world x 100 with his own house hidden and robin's still shown; the
            // host name reads "host" while the guest stays "jack".
            Assert.Equal(100f, hero.transform.position.x, 0);
            Assert.Null(GameObject.Find("World/Slot_jack/House"));
            Assert.NotNull(GameObject.Find("World/Slot_robin/House"));
            Assert.Equal(("host", "jack"), (HostGuestActivities.hostName, HostGuestActivities.guestName));
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void TheWorldsHomeButtonLeadsBackToTheTitleWhereEscapeQuits() {
            OnTheStreetAsJack();
            // Taps the world's home button in the lower left.
            Host.Tap(72f, 684f);
            Host.Wait(1f);

            Assert.Equal("load Title", Loads.Last());
            // Back at the title, the names read "host" and "guest" again, and the world and
            // curtain are gone.
            Assert.Equal(("host", "guest"), (HostGuestActivities.hostName, HostGuestActivities.guestName));
            Assert.Null(GameObject.Find("World"));
            Assert.Null(Object.FindObjectOfType<CurtainCallToScene>());
            EngineHost.PressKey(KeyCode.Escape);
            // One step lets the Escape press take effect before HasQuit is checked.
            EngineHost.Step();
            Assert.True(EngineHost.HasQuit);
        }
    }
}
