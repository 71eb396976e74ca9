/*
 * Groups the drawing overlays of one image: a default overlay held on its own, plus named overlays
 * that the string indexer creates the first time a name is looked up. Change notification runs
 * through a timer that stops itself on its first tick and raises OverlaysChanged with the overlay
 * stored in ChangedOverlay, so the event reports whichever overlay that field holds when the 20 ms
 * interval elapses. CopyTo rebuilds this layout in another image's Overlays, recreating the named
 * overlays through the destination's indexer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using System.Drawing.Imaging;
using Emgu.CV.UI.Overlay;

namespace Emgu.CV.UI.Overlay
{
    [Serializable]
    public class Overlays
    {
        public delegate void OverlaysChangedEventHandler(Overlay sender);

        internal VisionImage Image;
        internal Overlay DefaultOverlay;
        internal List<Overlay> OverlayItems;
        [NonSerialized]
        internal Timer RefreshTimer;
        internal Overlay ChangedOverlay;

        private OverlaysChangedEventHandler _OverlaysChanged;

        public Overlays()
        {
            // The default overlay is kept outside OverlayItems, so the indexer never returns it,
            // even when asked for its name.
            DefaultOverlay = new Overlay("transitioneOverlay", this);

            OverlayItems = new List<Overlay>();

            RefreshTimer = new Timer();
            RefreshTimer.Interval = 20;
            RefreshTimer.Tick += new EventHandler(tmRefresh);
        }

        private void tmRefresh(object sender, EventArgs e)
        {
            // Stopping first means each start of the timer gives one notification, not one every
            // interval.
            RefreshTimer.Stop();
            RaiseOverlaysChanged(ChangedOverlay);
        }

        public Overlay Default
        {
            get
            {
                return DefaultOverlay;
            }
        }

        public Overlay this[string name]
        {
            get
            {
                // Lookup and creation share this getter, so reading the indexer with an unknown
                // name adds an overlay to OverlayItems. Later reads of that name return the same
                // instance.
                Overlay found = OverlayItems.Find(o => o.Name == name);

                if (found == null)
                {
                    OverlayItems.Add(new Overlay(name, this));
                    return OverlayItems[OverlayItems.Count - 1];
                }

                return found;
            }
        }

        /// <summary>
        /// The destination's overlays are emptied first, then refilled with the same item
        /// references, each in a destination overlay of the same name.
        /// </summary>
        public void CopyTo(VisionImage destination)
        {
            destination.Overlays.DefaultOverlay.Clear();
            destination.Overlays.OverlayItems.Clear();

            //copy the default
            if (DefaultOverlay.Items.Count > 0)
                destination.Overlays.DefaultOverlay.Items.AddRange(DefaultOverlay.Items.ToArray());

            foreach (Overlay overlay in OverlayItems)
                destination.Overlays[overlay.Name].Items.AddRange(overlay.Items.ToArray());
        }

        public event OverlaysChangedEventHandler OverlaysChanged
        {
            add
            {
                _OverlaysChanged += value;
            }
            remove
            {
                _OverlaysChanged -= value;
            }
        }

        internal void RaiseOverlaysChanged(Overlay overlay)
        {
            _OverlaysChanged?.Invoke(overlay);
        }
    }
}
