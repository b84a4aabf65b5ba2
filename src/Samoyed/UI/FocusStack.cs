using System.Collections.Generic;
using UnityEngine;

namespace Samoyed.UI
{
    /// <summary>
    /// The groups that hold the focus, the last pushed on top. Only the top group is interactable.
    /// The bottom group is the screen's base; anything over it, or a group pushed as a context
    /// (a popup) even alone, is a context. Destroyed groups (from an unloaded scene) drop out.
    /// </summary>
    public static class FocusStack
    {
        class Entry
        {
            public CanvasGroup Group;
            public bool Context;
        }

        static readonly List<Entry> Entries = new List<Entry>();

        static List<Entry> Alive
        {
            get
            {
                Entries.RemoveAll(e => !e.Group);
                return Entries;
            }
        }

        public static CanvasGroup Top
        {
            get { return Alive.Count > 0 ? Entries[Entries.Count - 1].Group : null; }
        }

        /// <summary>
        /// The top group when it is a context (a popup or a panel over the base), else null.
        /// </summary>
        public static CanvasGroup Context
        {
            get { return Alive.Count > 1 || (Entries.Count == 1 && Entries[0].Context) ? Top : null; }
        }

        /// <summary>
        /// Shows the group and gives it the focus; the group below stops taking input.
        /// </summary>
        public static void Push(CanvasGroup group, bool context = false)
        {
            var below = Top;
            if (below) below.interactable = false;
            Entries.Add(new Entry { Group = group, Context = context });
            group.gameObject.SetActive(true);
            group.interactable = true;
        }

        /// <summary>
        /// Removes the top group (hiding it unless told not to) and hands the input back to the one below.
        /// </summary>
        public static void Pop(bool deactivate = true)
        {
            if (Alive.Count == 0) return;
            var group = Entries[Entries.Count - 1].Group;
            Entries.RemoveAt(Entries.Count - 1);
            group.interactable = false;
            if (deactivate) group.gameObject.SetActive(false);
            var top = Top;
            if (top) top.interactable = true;
        }
    }
}
