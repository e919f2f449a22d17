/*
 * Sends to a key at most once per Interval: what comes sooner, or with forceDelay, waits, a newer
 * one replacing the waiting one, so the last always arrives.
 */
using BarRaider.SdTools;

namespace Throttler
{
    public abstract class Throttler<T>
    {
        public int Interval { get; set; } = 50;
        protected readonly ISDConnection Connection;
        private readonly object sync = new();
        private DateTime lastSent = DateTime.MinValue;
        private bool waiting;
        private T pending;

        protected Throttler(ISDConnection connection)
        {
            Connection = connection;
        }

        protected abstract void Send(T item);

        protected void Enqueue(T item, bool forceDelay)
        {
            lock (sync)
            {
                var wait = Interval - (DateTime.UtcNow - lastSent).TotalMilliseconds;
                if (!waiting && !forceDelay && wait <= 0)
                {
                    lastSent = DateTime.UtcNow;
                    Send(item);
                    return;
                }
                pending = item;
                if (waiting) return;
                waiting = true;
                Task.Delay(TimeSpan.FromMilliseconds(Math.Max(wait, forceDelay ? Interval : 0))).ContinueWith(_ => Flush(), TaskScheduler.Default);
            }
        }

        private void Flush()
        {
            lock (sync)
            {
                waiting = false;
                lastSent = DateTime.UtcNow;
                Send(pending);
            }
        }
    }

    public class ImageThrottler : Throttler<string>
    {
        public ImageThrottler(ISDConnection connection) : base(connection) { }

        /// <summary>
        /// Encodes at once, so the caller may dispose the bitmap when this returns.
        /// </summary>
        public void SetImage(SkiaSharp.SKBitmap image, bool forceDelay = false) => Enqueue(Tools.ImageToBase64(image, true), forceDelay);

        protected override void Send(string base64Image) => Connection?.SetImageAsync(base64Image);
    }

    public class TitleThrottler : Throttler<string>
    {
        public TitleThrottler(ISDConnection connection) : base(connection) { }

        public void SetTitle(string title) => Enqueue(title, false);

        protected override void Send(string title) => Connection?.SetTitleAsync(title);
    }
}
