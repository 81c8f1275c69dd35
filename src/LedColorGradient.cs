/*
 * Plays a colour wave on a 5x5x5 LED cube that spreads outward from a start point. Every 40 ms
 * tick derives the next colour from a hue that advances by HueIntervall at fixed saturation and
 * brightness, and pushes it onto a history of recent colours. Each LED then takes the history
 * entry at its Manhattan distance from the start, and the whole cube goes to the device in one 'G'
 * frame. Start and Stop only run and halt the timer; the history list is also the lock shared by
 * the tick and Stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Timers;

namespace RgbCubeDemoApp
{
    public class LedColorGradient
    {
        public const int AmountOfLedsEachSide = 5;
        public const int Capacity = 375;

        private ComPortDevice device;
        private Timer viewTimer;
        /// <summary>
        /// Keeps the newest colour first. Its 14 entries cover every distance from a start inside
        /// the cube, which is at most 12 from a corner.
        /// </summary>
        private List<Color> recentlyUsedColors;

        private double hueValue;

        public LedColorGradient(ComPortDevice device)
        {
            this.device = device;

            this.StartX = 0;
            this.StartY = 0;
            this.StartZ = 0;
            this.HueIntervall = 1;
            this.SaturationPercentage = 100;
            this.BrightnessvaluePercentage = 100;

            this.viewTimer = new Timer(40);
            viewTimer.Elapsed += ViewTimer_Elapsed;

            this.hueValue = 0.0;
            this.recentlyUsedColors = new List<Color>();
            // Starts all black, so the wave fills the cube outward over the first ticks.
            for (int i = 0; i < 7 + 7; i++)
            {
                this.recentlyUsedColors.Add(Color.Black);
            }
        }

        /// <summary>
        /// A Manhattan distance from this start point above 13 would index past the colour history.
        /// </summary>
        public int StartX { get; set; }
        public int StartY { get; set; }
        public int StartZ { get; set; }
        public int HueIntervall { get; set; }
        public int SaturationPercentage { get; set; }
        public int BrightnessvaluePercentage { get; set; }

        public void Start()
        {
            this.viewTimer.Start();
        }

        public void Stop()
        {
            // The lock waits for a tick that is still running.
            lock (this.recentlyUsedColors)
            {
                this.viewTimer.Stop();
            }
        }

        private void ViewTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // One tick at a time; a tick that comes after Stop does nothing.
            lock (this.recentlyUsedColors)
            {
                if (this.viewTimer.Enabled == false)
                    return;

                // Inserting one entry and removing the oldest keeps the history at 14, so each
                // colour moves one step further out per tick.
                this.recentlyUsedColors.Insert(0, this.GetNextColor());
                this.recentlyUsedColors.RemoveAt(this.recentlyUsedColors.Count - 1);

                List<byte> buffer = new List<byte>(Capacity);
                for (int x = 0; x < AmountOfLedsEachSide; x++)
                {
                    for (int y = 0; y < AmountOfLedsEachSide; y++)
                    {
                        for (int z = 0; z < AmountOfLedsEachSide; z++)
                        {
                            // For example, with the start at (0, 0, 0), LED (4, 4, 4) is 12 steps
                            // away and shows the colour from 12 ticks ago.
                            int offset = Math.Abs(StartX - x) + Math.Abs(StartY - y) + Math.Abs(StartZ - z);
                            Color ledColor = this.recentlyUsedColors[offset];

                            buffer.Add(ledColor.R);
                            buffer.Add(ledColor.G);
                            buffer.Add(ledColor.B);
                        }
                    }
                }

                this.device.SendCommandToDevice(Convert.ToByte('G'), buffer.ToArray(), 10);
            }
        }

        private Color GetNextColor()
        {
            Color color = this.ConvertHsvToRgb(this.hueValue, this.SaturationPercentage / 100.0, this.BrightnessvaluePercentage / 100.0);
            // Adding 360 before the modulo keeps the hue between 0 and 359 for steps down to -360.
            // For example, 359 + 1 wraps to 0, and 0 - 1 wraps to 359.
            this.hueValue = (360 + this.hueValue + this.HueIntervall) % 360;
            return color;
        }

        private Color ConvertHsvToRgb(double h, double s, double v)
        {
            double r = 0;
            double g = 0;
            double b = 0;
            if (s == 0)
            {
                r = v;
                g = v;
                b = v;
            }
            else
            {
                // A hue of 360 maps to sector 0, the same as 0. Otherwise h / 60 gives the sector
                // i from 0 to 5, and f is the fraction within that sector.
                if (h == 360)
                    h = 0;
                else
                    h = h / 60;

                int i = (int)Math.Truncate(h);
                double f = h - i;
                double p = v * (1 - s);
                double q = v * (1 - (s * f));
                double t = v * (1 - (s * (1 - f)));

                // For example, h = 90 with s = v = 1 gives i = 1, f = 0.5, q = 0.5 and p = 0,
                // which becomes (127, 255, 0) after the scaling below.
                switch (i)
                {
                    case 0:
                        r = v;
                        g = t;
                        b = p;
                        break;
                    case 1:
                        r = q;
                        g = v;
                        b = p;
                        break;
                    case 2:
                        r = p;
                        g = v;
                        b = t;
                        break;
                    case 3:
                        r = p;
                        g = q;
                        b = v;
                        break;
                    case 4:
                        r = t;
                        g = p;
                        b = v;
                        break;
                    default:
                        r = v;
                        g = p;
                        b = q;
                        break;
                }
            }
            // Channels from 0 to 1 are scaled to 0..255, and the cast truncates, so 0.5 becomes
            // 127.
            return Color.FromArgb(255, (byte)(r * 255), (byte)(g * 255), (byte)(b * 255));
        }
    }

}
