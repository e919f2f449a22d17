/*
 * Base of the touch-strip displays: the connection, the dial's position, the items last sent and
 * the layout loaded on the device.
 */
using BarRaider.SdTools;

namespace DisplayController.Dial
{
    public abstract class Dial_DisplayObject : ICloneable
    {
        public ISDConnection Connection { get; set; }
        public string ButtonPosition { get; set; }

        /// <summary>
        /// The items as the device shows them, the baseline of the next diff.
        /// </summary>
        public Dictionary<string, object> LastResult { get; set; } = new Dictionary<string, object>();

        protected string loaded_layout;
        protected bool layout_is_loaded = false;

        /// <summary>
        /// Layout items whose custom values go back to the layout's own at the next Show.
        /// </summary>
        public List<string> LayoutObjectsToResetAtNextShow { get; set; } = new List<string>();

        protected void SendLayoutToStreamDeck(string layout)
        {
            Connection?.SetFeedbackLayoutAsync(layout);
            loaded_layout = layout;
            layout_is_loaded = true;
        }

        public abstract object Clone();
    }
}
