/*
 * Drives a snake of lit LEDs across a device reached through ComPortDevice, one step per 100 ms
 * timer tick. Start blanks every LED and then starts the timer. Each tick lights the current
 * coordinate in the next color and turns off the oldest queued coordinate once more than four are
 * queued. The lock on coordinateQueue keeps ticks from overlapping and lets Stop wait for a
 * running tick. Colors come from a hue that advances around the HSV wheel and is converted to RGB.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using System.Drawing;
using System.Threading;
using System.Timers;

namespace RgbCubeDemoApp
{
    public class LedSnake
    {
        // Project data

        private ComPortDevice device;
        /// <summary>
        /// Only its MovePoint result is queued; the LED lit each tick is this coordinate itself.
        /// </summary>
        private LedCoordinate currentCoordinate;
        /// <summary>
        /// Holds the queued coordinates whose LEDs are turned off later, oldest first.
        /// </summary>
        private Queue<LedCoordinate> coordinateQueue;
        System.Timers.Timer viewTimer;
        /// <summary>
        /// Hue in degrees, kept in the range 0 to 357 in steps of 3.
        /// </summary>
        private double hueValue;

        // Methods

        public LedSnake(ComPortDevice device)
        {
            this.device = device;

            viewTimer = new System.Timers.Timer(100);
            viewTimer.Elapsed += new System.Timers.ElapsedEventHandler(ViewTimer_Elapsed);

            hueValue = 0;
            currentCoordinate = new LedCoordinate();
            coordinateQueue = new Queue<LedCoordinate>();
        }

        public void Start()
        {
            ShowLedSnakeInit();
            viewTimer.Start();
        }

        public void Stop()
        {
            // The lock waits for a tick that is still running.
            lock (coordinateQueue)
            {
                viewTimer.Stop();
            }
        }

        private void ViewTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // One tick at a time; a tick that comes after Stop does nothing.
            lock (coordinateQueue)
            {
                if (viewTimer.Enabled)
                {
                    ShowLedSnakeMain();
                }
            }
        }

        /// <summary>
        /// Sends command 'G' with 375 zero bytes, three per entry for 125 entries, before the first
        /// tick runs.
        /// </summary>
        private void ShowLedSnakeInit()
        {
            List<byte> data = new List<byte>(375);
            for (int i = 0; i < (125 * 3); i++)
            {
                data.Add(0);
            }

            device.SendCommandToDevice(Convert.ToByte('G'), data.ToArray(), 10);
        }

        /// <summary>
        /// Count reaches 5 after the enqueue and drops back to 4 after the dequeue, so at most four
        /// coordinates stay queued between ticks.
        /// </summary>
        private void ShowLedSnakeMain()
        {
            coordinateQueue.Enqueue(currentCoordinate.MovePoint());

            ChangeLedAtCoordinate(currentCoordinate, true);
            // Pauses 5 ms between the light command and the turn-off command.
            Thread.Sleep(5);

            if (coordinateQueue.Count > 4)
            {
                ChangeLedAtCoordinate(coordinateQueue.Dequeue(), false);
            }
        }

        private void ChangeLedAtCoordinate(LedCoordinate ledCoordinate, bool wantOn)
        {
            byte command;
            byte[] data;

            if (wantOn)
            {
                Color ledColor = GetNextColor();
                command = Convert.ToByte('S');
                data = new byte[6];
                // Casting to byte keeps only the low 8 bits of each coordinate.
                data[0] = (byte)ledCoordinate.X;
                data[1] = (byte)ledCoordinate.Y;
                data[2] = (byte)ledCoordinate.Z;
                data[3] = ledColor.R;
                data[4] = ledColor.G;
                data[5] = ledColor.B;
            }
            else
            {
                command = Convert.ToByte('C');
                data = new byte[3];
                data[0] = (byte)ledCoordinate.X;
                data[1] = (byte)ledCoordinate.Y;
                data[2] = (byte)ledCoordinate.Z;
            }

            // A failed send is printed and dropped, so the tick goes on and the timer keeps
            // running.
            try
            {
                device.SendCommandToDevice(command, data, 10);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        private Color GetNextColor()
        {
            Color ledColor = ConvertHsvToRgb(hueValue, 1, 1);
            // One full turn of the wheel takes 120 lit LEDs; for example, 357 wraps to 0.
            hueValue = (hueValue + 3) % 360;

            return ledColor;
        }

        /// <summary>
        /// Standard sector conversion: h is divided by 60, the integer part picks one of six
        /// sectors and the fraction f blends between them.
        /// </summary>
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
                // Maps 360 to sector 0 so that i stays in the range 0 to 5.
                if (h == 360)
                {
                    h = 0;
                }
                else
                {
                    h = h / 60;
                }

                int i = (int)Math.Truncate(h);
                double f = h - i;

                double p = v * (1.0 - s);
                double q = v * (1.0 - (s * f));
                double t = v * (1.0 - (s * (1.0 - f)));

                // For example, h = 90 gives 1.5, so i = 1 and f = 0.5; with s = v = 1, q is 0.5,
                // which yields RGB (127, 255, 0).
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

                    // Handles sector 5, the range 300 to 359 degrees.
                    default:
                        r = v;
                        g = p;
                        b = q;
                        break;
                }
            }

            // The cast truncates, so 0.5 × 255 = 127.5 becomes 127.
            return Color.FromArgb(255, (byte)(r * 255.0), (byte)(g * 255.0), (byte)(b * 255.0));
        }
    }
}
