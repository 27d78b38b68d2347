/*
 * Cycles the gift items. All child GiftItems start in a queue and the first is revealed as
 * Current. Each gift that leaves the screen is stashed and appended to the queue, and one second
 * later the queue's head is revealed in its place.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Friends.Gift {
    public class GiftItemController : ActivityItemController {

        //
        // Properties
        //

        public GiftItem Current { get; set;  }
        public List<GiftItem> Queue { get; set; }

        //
        // Methods
        //

        void Start()
        {
            Queue = new List<GiftItem>(GetComponentsInChildren<GiftItem>(true));
            Current = Dequeue();
        }

        public override void OnItemExitScreen(ActivityItem item)
        {
            base.OnItemExitScreen(item);
            Enqueue(item as GiftItem);
            // Restarting the named coroutine cancels any pending spawn, so several exits within
            // one second produce a single new gift.
            StopCoroutine("Spawn");
            StartCoroutine("Spawn");
        }

        private GiftItem Dequeue()
        {
            GiftItem gift = null;

            // An empty queue leaves Current null. Otherwise the revealed gift is placed at (0, 2,
            // -1) and a sound plays after 0.5 s.
            if (Queue.Count > 0)
            {
                gift = Queue[0];
                gift.transform.position = new Vector3(0.0f, 2.0f, -1.0f);
                gift.Reveal();
                GetComponent<AudioSource>().PlayDelayed(0.5f);
                Queue.RemoveAt(0);
            }

            return gift;
        }

        private void Enqueue(GiftItem gift)
        {
            if (gift != null)
            {
                gift.Stash();
                Queue.Add(gift);
            }
        }

        IEnumerator Spawn()
        {
            Current = null;
            yield return new WaitForSeconds(1.0f);
            Current = Dequeue();
        }
    }

}
