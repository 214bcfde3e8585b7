using System;
using System.Collections.Generic;

namespace TelraNix.Bastille.Controls
{
    /// <summary>
    /// A header and a list of items.
    /// </summary>
    public class Menu
    {
        private readonly List<MenuItem> _items = new List<MenuItem>();

        public Menu()
        {
            Header = string.Empty;
        }

        public string Header { get; set; }

        /// <summary>
        /// Items come in the order added, which is the drawing order and the cursor's index order.
        /// </summary>
        public IEnumerable<MenuItem> Items
        {
            get { return _items; }
        }

        public int Length
        {
            get { return _items.Count; }
        }

        /// <summary>
        /// An index outside 0..Length-1 throws, as the underlying list does.
        /// </summary>
        public MenuItem this[int index]
        {
            get { return _items[index]; }
        }

        public void Add(MenuItem item)
        {
            _items.Add(item);
        }
    }

    /// <summary>
    /// A line of a menu; Selected is raised with the item as sender.
    /// </summary>
    public class MenuItem
    {
        public MenuItem(string text)
        {
            Text = text;
        }

        public event EventHandler Selected;

        public string Text { get; set; }

        public object Tag { get; set; }

        /// <summary>
        /// The menu stays open when this item is picked.
        /// </summary>
        public bool DoesNotCloseMenu { get; set; }

        /// <summary>
        /// With no handlers attached, picking the item does nothing.
        /// </summary>
        internal void Select()
        {
            if (Selected != null)
                Selected(this, EventArgs.Empty);
        }
    }
}
