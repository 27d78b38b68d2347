// Replacement of the maker's framework (SagoDebug.DevUI), written from the game's callers.
using System.Collections.Generic;
using UnityEngine;

namespace SagoDebug {
    // Keeps the developer pages the game adds; a page goes when its owner is destroyed.
    public static class DevUI {
        public class DevUIPage {
            public DevUIPage(string title, Object owner, System.Action<DevUIPage> onGUI, DevUIPage parent) {
                Title = title;
                Owner = owner;
                OnGUI = onGUI;
                Parent = parent;
            }

            // Title
            public string Title { get; private set; }

            // Owner: the page goes when it is destroyed.
            public Object Owner { get; private set; }

            // OnGUI: draws the page.
            public System.Action<DevUIPage> OnGUI { get; private set; }

            // Parent
            public DevUIPage Parent { get; private set; }
        }

        private static readonly List<DevUIPage> s_Pages = new List<DevUIPage>();

        // AddPage
        public static DevUIPage AddPage(string title, Object owner, System.Action<DevUIPage> onGUI, DevUIPage parent = null) {
            s_Pages.RemoveAll(page => !page.Owner);
            var added = new DevUIPage(title, owner, onGUI, parent);
            s_Pages.Add(added);
            return added;
        }

        // AddDebugOnGUI
        public static DevUIPage AddDebugOnGUI(string title, Object owner, System.Action onGUI) {
            return AddPage(title, owner, page => onGUI());
        }
    }
}
