using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SpaceSim3D.Tests
{
    // The real MainForm, driven as a user does: keys, timer ticks and painting; its state read by reflection
    public class TestForm : MainForm
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        public void Press(Keys key)
        {
            OnKeyDown(new KeyEventArgs(key));
        }

        public void Hold(Keys key, int ticks)
        {
            // Held keys act on every tick between key-down and key-up.
            OnKeyDown(new KeyEventArgs(key));
            Tick(ticks);
            OnKeyUp(new KeyEventArgs(key));
        }

        // Each tick takes the longest step the game allows (0.05 s)
        public void Tick(int count)
        {
            for(int i = 0; i < count; i++)
            {
                // Backdating lastTick by a full second makes every tick exceed the step cap, so
                // each step has the same fixed length.
                Set("lastTick", DateTime.Now.AddSeconds(-1));
                typeof(MainForm).GetMethod("OnTick", Private).Invoke(this, new object[] { this, EventArgs.Empty });
            }
        }

        // Puts the ship at rest above the body's surface and lets one tick find the nearest body
        public void ShipAbove(CelestialBody body, double altitude)
        {
            Set("shipPos", body.Position + new Vec3(0, body.RenderRadius + altitude, 0));
            Set("shipVel", new Vec3(0, 0, 0));
            Tick(1);
        }

        public Bitmap PaintFrame()
        {
            Bitmap frame = new Bitmap(ClientSize.Width, ClientSize.Height);
            using(Graphics g = Graphics.FromImage(frame))
            {
                // Clearing to black first lets tests treat any non-black pixel as drawn.
                g.Clear(Color.Black);
                OnPaint(new PaintEventArgs(g, ClientRectangle));
            }
            return frame;
        }

        public T Get<T>(string field)
        {
            // The cast unboxes value types, so T must be the field's exact type. For example,
            // reading a double field as int throws.
            return (T)typeof(MainForm).GetField(field, Private).GetValue(this);
        }

        public void Set(string field, object value)
        {
            typeof(MainForm).GetField(field, Private).SetValue(this, value);
        }

        public List<CelestialBody> Bodies
        {
            get { return Get<List<CelestialBody>>("bodies"); }
        }

        public Dictionary<string, double> Cargo
        {
            get { return Get<Dictionary<string, double>>("cargo"); }
        }

        public string Status
        {
            get { return Get<string>("statusMessage"); }
        }
    }
}
