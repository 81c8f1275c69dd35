/*
 * Plays bingo on a 5x5x5 LED cube. Each 100 ms timer tick lights the next white LED of a random
 * order and sends it to the device. It then counts every newly completed straight line of five lit
 * LEDs through that LED: lines along an axis, diagonals within an axis plane, and the four space
 * diagonals. The run ends when maxLeds LEDs are lit or totalBingos lines are complete; the count
 * is then printed and the cube is redrawn with completed lines in red. Start clears the cube and
 * starts the timer, while Stop can end the run at any time. ledsOn is the state shared by the tick
 * and Stop, and it also serves as their lock.
 */
using System;
using System.Timers;

namespace RgbCubeDemoApp
{
    public class LedBingo
    {
        private ComPortDevice device;
        private Timer viewTimer;
        /// <summary>
        /// Holds all 125 cube positions in random order; the tick lights them front to back, so
        /// entry k is the k-th LED lit.
        /// </summary>
        private LedCoordinate[] leds;
        private int totalBingos;
        /// <summary>
        /// Holds the state of each position: 0 is off, 1 is lit, and 2 is lit and part of at least
        /// one completed line.
        /// </summary>
        private int[,,] ledsOn;
        /// <summary>
        /// Counts the LEDs lit so far; it is also the index of the next entry in leds.
        /// </summary>
        private int ledOnCounter = 0;
        /// <summary>
        /// A line is counted only at the moment its last LED lights, so each line counts once. That
        /// caps this value at 109: 75 axis lines, 30 plane diagonals and 4 space diagonals.
        /// </summary>
        private int bingoCounter = 0;
        private int maxLeds;

        public LedBingo(ComPortDevice device, int totalBingos, int maxLeds)
        {
            this.device = device;
            this.totalBingos = totalBingos;
            this.maxLeds = maxLeds;

            this.ledsOn = new int[5, 5, 5];

            Random random = new Random();
            int i = 0;
            this.leds = new LedCoordinate[125];
            for (int x = 0; x < 5; x++)
            {
                for (int y = 0; y < 5; y++)
                {
                    for (int z = 0; z < 5; z++)
                    {
                        this.leds[i] = new LedCoordinate(x, y, z, 255, 255, 255);
                        i++;
                    }
                }
            }
            // Each step swaps two random entries, possibly the same one, so every coordinate stays
            // in the array exactly once and no LED is lit twice.
            for (int j = 0; j < 1000; j++)
            {
                int randomIndex1 = random.Next(125);
                int randomIndex2 = random.Next(125);
                LedCoordinate tmpCoordinate = this.leds[randomIndex1];
                this.leds[randomIndex1] = this.leds[randomIndex2];
                this.leds[randomIndex2] = tmpCoordinate;
            }
            
            // The timer is only wired here; it first runs when Start is called.
            this.viewTimer = new Timer(100);
            viewTimer.Elapsed += ViewTimer_Elapsed;            
        }

        public void Start()
        {
            // Opcode 'G' with 375 zero bytes, three per LED, sets every LED to black before the
            // first tick.
            this.device.SendCommandToDevice(Convert.ToByte('G'), new byte[375], 10);
            this.viewTimer.Start();
        }

        public void Stop()
        {
            // Shows the state reached so far, both when stopped early and when the timer has
            // already ended the run itself. The lock waits for a tick that is still running.
            lock (this.ledsOn)
            {
                if (this.viewTimer.Enabled == true)
                    this.viewTimer.Stop();

                this.ShowResult();
            }
        }

        /// <summary>
        /// Tests the three axis-parallel lines through the LED just lit. A position counts as lit
        /// when it is non-zero, so LEDs already marked 2 can still complete new lines. Each
        /// completed line is set to 2 and counted, so the result ranges from 0 to 3.
        /// </summary>
        private static int CheckForBingo(int[,,] ledsOn, LedCoordinate ledCoordinate)
        {
            int bingoCounter = 0;
            for (int x = 0; x < 5; x++)
            {
                // An unlit position ends this line's test early; reaching x == 4 means all five
                // positions were lit.
                if (ledsOn[x, ledCoordinate.Y, ledCoordinate.Z] == 0)
                    break;

                if (x == 4)
                {
                    ledsOn[0, ledCoordinate.Y, ledCoordinate.Z] = 2;
                    ledsOn[1, ledCoordinate.Y, ledCoordinate.Z] = 2;
                    ledsOn[2, ledCoordinate.Y, ledCoordinate.Z] = 2;
                    ledsOn[3, ledCoordinate.Y, ledCoordinate.Z] = 2;
                    ledsOn[4, ledCoordinate.Y, ledCoordinate.Z] = 2;
                    bingoCounter++;
                }
            }
            for (int y = 0; y < 5; y++)
            {
                if (ledsOn[ledCoordinate.X, y, ledCoordinate.Z] == 0)
                    break;

                if (y == 4)
                {
                    ledsOn[ledCoordinate.X, 0, ledCoordinate.Z] = 2;
                    ledsOn[ledCoordinate.X, 1, ledCoordinate.Z] = 2;
                    ledsOn[ledCoordinate.X, 2, ledCoordinate.Z] = 2;
                    ledsOn[ledCoordinate.X, 3, ledCoordinate.Z] = 2;
                    ledsOn[ledCoordinate.X, 4, ledCoordinate.Z] = 2;
                    bingoCounter++;
                }
            }
            for (int z = 0; z < 5; z++)
            {
                if (ledsOn[ledCoordinate.X, ledCoordinate.Y, z] == 0)
                    break;

                if (z == 4)
                {
                    ledsOn[ledCoordinate.X, ledCoordinate.Y, 0] = 2;
                    ledsOn[ledCoordinate.X, ledCoordinate.Y, 1] = 2;
                    ledsOn[ledCoordinate.X, ledCoordinate.Y, 2] = 2;
                    ledsOn[ledCoordinate.X, ledCoordinate.Y, 3] = 2;
                    ledsOn[ledCoordinate.X, ledCoordinate.Y, 4] = 2;
                    bingoCounter++;
                }
            }

            return bingoCounter;
        }

        /// <summary>
        /// Tests the six diagonals through the LED in the three axis-aligned planes that contain
        /// it. Each guard first checks that the LED lies on that diagonal, such as Y == Z for the
        /// main diagonal of its X slice, so only lines through the new LED are counted.
        /// </summary>
        private static int CheckForDiagonalBingo(int[,,] ledsOn, LedCoordinate ledCoordinate)
        {
            int bingoCounter = 0;
            if (ledCoordinate.Y == ledCoordinate.Z && ledsOn[ledCoordinate.X, 0, 0] > 0 && ledsOn[ledCoordinate.X, 1, 1] > 0 && ledsOn[ledCoordinate.X, 2, 2] > 0 && ledsOn[ledCoordinate.X, 3, 3] > 0 && ledsOn[ledCoordinate.X, 4, 4] > 0)
            {
                ledsOn[ledCoordinate.X, 0, 0] = 2;
                ledsOn[ledCoordinate.X, 1, 1] = 2;
                ledsOn[ledCoordinate.X, 2, 2] = 2;
                ledsOn[ledCoordinate.X, 3, 3] = 2;
                ledsOn[ledCoordinate.X, 4, 4] = 2;
                bingoCounter++;
            }
            // The anti-diagonal holds the positions where Y + Z = 4, such as (x, 1, 3).
            if (ledCoordinate.Y == 4 - ledCoordinate.Z && ledsOn[ledCoordinate.X, 0, 4] > 0 && ledsOn[ledCoordinate.X, 1, 3] > 0 && ledsOn[ledCoordinate.X, 2, 2] > 0 && ledsOn[ledCoordinate.X, 3, 1] > 0 && ledsOn[ledCoordinate.X, 4, 0] > 0)
            {
                ledsOn[ledCoordinate.X, 0, 4] = 2;
                ledsOn[ledCoordinate.X, 1, 3] = 2;
                ledsOn[ledCoordinate.X, 2, 2] = 2;
                ledsOn[ledCoordinate.X, 3, 1] = 2;
                ledsOn[ledCoordinate.X, 4, 0] = 2;
                bingoCounter++;
            }

            if (ledCoordinate.X == ledCoordinate.Z && ledsOn[0, ledCoordinate.Y, 0] > 0 && ledsOn[1, ledCoordinate.Y, 1] > 0 && ledsOn[2, ledCoordinate.Y, 2] > 0 && ledsOn[3, ledCoordinate.Y, 3] > 0 && ledsOn[4, ledCoordinate.Y, 4] > 0)
            {
                ledsOn[0, ledCoordinate.Y, 0] = 2;
                ledsOn[1, ledCoordinate.Y, 1] = 2;
                ledsOn[2, ledCoordinate.Y, 2] = 2;
                ledsOn[3, ledCoordinate.Y, 3] = 2;
                ledsOn[4, ledCoordinate.Y, 4] = 2;
                bingoCounter++;
            }
            if (ledCoordinate.X == 4 - ledCoordinate.Z && ledsOn[0, ledCoordinate.Y, 4] > 0 && ledsOn[1, ledCoordinate.Y, 3] > 0 && ledsOn[2, ledCoordinate.Y, 2] > 0 && ledsOn[3, ledCoordinate.Y, 1] > 0 && ledsOn[4, ledCoordinate.Y, 0] > 0)
            {
                ledsOn[0, ledCoordinate.Y, 4] = 2;
                ledsOn[1, ledCoordinate.Y, 3] = 2;
                ledsOn[2, ledCoordinate.Y, 2] = 2;
                ledsOn[3, ledCoordinate.Y, 1] = 2;
                ledsOn[4, ledCoordinate.Y, 0] = 2;
                bingoCounter++;
            }

            if (ledCoordinate.X == ledCoordinate.Y && ledsOn[0, 0, ledCoordinate.Z] > 0 && ledsOn[1, 1, ledCoordinate.Z] > 0 && ledsOn[2, 2, ledCoordinate.Z] > 0 && ledsOn[3, 3, ledCoordinate.Z] > 0 && ledsOn[4, 4, ledCoordinate.Z] > 0)
            {
                ledsOn[0, 0, ledCoordinate.Z] = 2;
                ledsOn[1, 1, ledCoordinate.Z] = 2;
                ledsOn[2, 2, ledCoordinate.Z] = 2;
                ledsOn[3, 3, ledCoordinate.Z] = 2;
                ledsOn[4, 4, ledCoordinate.Z] = 2;
                bingoCounter++;
            }
            if (ledCoordinate.X == 4 - ledCoordinate.Y && ledsOn[0, 4, ledCoordinate.Z] > 0 && ledsOn[1, 3, ledCoordinate.Z] > 0 && ledsOn[2, 2, ledCoordinate.Z] > 0 && ledsOn[3, 1, ledCoordinate.Z] > 0 && ledsOn[4, 0, ledCoordinate.Z] > 0)
            {
                ledsOn[0, 4, ledCoordinate.Z] = 2;
                ledsOn[1, 3, ledCoordinate.Z] = 2;
                ledsOn[2, 2, ledCoordinate.Z] = 2;
                ledsOn[3, 1, ledCoordinate.Z] = 2;
                ledsOn[4, 0, ledCoordinate.Z] = 2;
                bingoCounter++;
            }

            return bingoCounter;
        }

        /// <summary>
        /// Tests the four space diagonals of the cube. Each listed set of coordinates is the five
        /// positions of one diagonal, and (2, 2, 2) lies on all four.
        /// </summary>
        private static int CheckForCrossoverDiagonalBingo(int[,,] ledsOn, LedCoordinate ledCoordinate)
        {
            int bingoCounter = 0;
            if (((ledCoordinate.X == 0 && ledCoordinate.Y == 0 && ledCoordinate.Z == 0) ||
                 (ledCoordinate.X == 1 && ledCoordinate.Y == 1 && ledCoordinate.Z == 1) ||
                 (ledCoordinate.X == 2 && ledCoordinate.Y == 2 && ledCoordinate.Z == 2) ||
                 (ledCoordinate.X == 3 && ledCoordinate.Y == 3 && ledCoordinate.Z == 3) ||
                 (ledCoordinate.X == 4 && ledCoordinate.Y == 4 && ledCoordinate.Z == 4)) &&
                ledsOn[0, 0, 0] > 0 && ledsOn[1, 1, 1] > 0 && ledsOn[2, 2, 2] > 0 && ledsOn[3, 3, 3] > 0 && ledsOn[4, 4, 4] > 0)
            {
                ledsOn[0, 0, 0] = 2;
                ledsOn[1, 1, 1] = 2;
                ledsOn[2, 2, 2] = 2;
                ledsOn[3, 3, 3] = 2;
                ledsOn[4, 4, 4] = 2;
                bingoCounter++;
            }

            if (((ledCoordinate.X == 4 && ledCoordinate.Y == 0 && ledCoordinate.Z == 0) ||
                 (ledCoordinate.X == 3 && ledCoordinate.Y == 1 && ledCoordinate.Z == 1) ||
                 (ledCoordinate.X == 2 && ledCoordinate.Y == 2 && ledCoordinate.Z == 2) ||
                 (ledCoordinate.X == 1 && ledCoordinate.Y == 3 && ledCoordinate.Z == 3) ||
                 (ledCoordinate.X == 0 && ledCoordinate.Y == 4 && ledCoordinate.Z == 4)) &&
                ledsOn[4, 0, 0] > 0 && ledsOn[3, 1, 1] > 0 && ledsOn[2, 2, 2] > 0 && ledsOn[1, 3, 3] > 0 && ledsOn[0, 4, 4] > 0)
            {
                ledsOn[4, 0, 0] = 2;
                ledsOn[3, 1, 1] = 2;
                ledsOn[2, 2, 2] = 2;
                ledsOn[1, 3, 3] = 2;
                ledsOn[0, 4, 4] = 2;
                bingoCounter++;
            }

            if (((ledCoordinate.X == 4 && ledCoordinate.Y == 0 && ledCoordinate.Z == 4) ||
                 (ledCoordinate.X == 3 && ledCoordinate.Y == 1 && ledCoordinate.Z == 3) ||
                 (ledCoordinate.X == 2 && ledCoordinate.Y == 2 && ledCoordinate.Z == 2) ||
                 (ledCoordinate.X == 1 && ledCoordinate.Y == 3 && ledCoordinate.Z == 1) ||
                 (ledCoordinate.X == 0 && ledCoordinate.Y == 4 && ledCoordinate.Z == 0)) &&
                ledsOn[4, 0, 4] > 0 && ledsOn[3, 1, 3] > 0 && ledsOn[2, 2, 2] > 0 && ledsOn[1, 3, 1] > 0 && ledsOn[0, 4, 0] > 0)
            {
                ledsOn[4, 0, 4] = 2;
                ledsOn[3, 1, 3] = 2;
                ledsOn[2, 2, 2] = 2;
                ledsOn[1, 3, 1] = 2;
                ledsOn[0, 4, 0] = 2;
                bingoCounter++;
            }
            if (((ledCoordinate.X == 0 && ledCoordinate.Y == 0 && ledCoordinate.Z == 4) ||
                 (ledCoordinate.X == 1 && ledCoordinate.Y == 1 && ledCoordinate.Z == 3) ||
                 (ledCoordinate.X == 2 && ledCoordinate.Y == 2 && ledCoordinate.Z == 2) ||
                 (ledCoordinate.X == 3 && ledCoordinate.Y == 3 && ledCoordinate.Z == 1) ||
                 (ledCoordinate.X == 4 && ledCoordinate.Y == 4 && ledCoordinate.Z == 0)) &&
                ledsOn[0, 0, 4] > 0 && ledsOn[1, 1, 3] > 0 && ledsOn[2, 2, 2] > 0 && ledsOn[3, 3, 1] > 0 && ledsOn[4, 4, 0] > 0)
            {
                ledsOn[0, 0, 4] = 2;
                ledsOn[1, 1, 3] = 2;
                ledsOn[2, 2, 2] = 2;
                ledsOn[3, 3, 1] = 2;
                ledsOn[4, 4, 0] = 2;
                bingoCounter++;
            }

            return bingoCounter;
        }

        /// <summary>
        /// Prints how many LEDs were needed for the bingo count and sends the whole cube in one 'G'
        /// frame: completed lines red, other lit LEDs white, the rest black.
        /// </summary>
        private void ShowResult()
        {
            byte[] buffer = new byte[375];
            Console.WriteLine();
            Console.WriteLine("Anzahl der benötigten LEDs für {0} Bingos: {1}", this.bingoCounter, this.ledOnCounter);
            for (int x = 0; x < 5; x++)
            {
                for (int y = 0; y < 5; y++)
                {
                    for (int z = 0; z < 5; z++)
                    {
                        // Uses three bytes per LED in x, y, z order. For example, (1, 2, 3) starts
                        // at 75 + 30 + 9 = 114.
                        int offset = x * 75 + y * 15 + z * 3;
                        if (this.ledsOn[x, y, z] == 2)
                        {
                            buffer[offset] = 255;
                            buffer[offset + 1] = 0;
                            buffer[offset + 2] = 0;
                        }
                        else if (this.ledsOn[x, y, z] == 1)
                        {
                            buffer[offset] = 255;
                            buffer[offset + 1] = 255;
                            buffer[offset + 2] = 255;
                        }
                        else
                        {
                            buffer[offset] = 0;
                            buffer[offset + 1] = 0;
                            buffer[offset + 2] = 0;
                        }
                    }
                }
            }

            this.device.SendCommandToDevice(Convert.ToByte('G'), buffer, 10);
        }

        private void ViewTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // One tick at a time, never beside Stop; a tick that comes after Stop does nothing.
            lock (this.ledsOn)
            {
                if (this.viewTimer.Enabled == false)
                    return;

                // The first tick that finds either limit reached shows the result and stops the
                // timer.
                if (this.ledOnCounter < this.maxLeds && this.bingoCounter < this.totalBingos)
                {
                    LedCoordinate nextLedCoordinate = this.leds[this.ledOnCounter];
                    // The state is set before the checks, because each check needs the new LED to
                    // count as lit.
                    this.ledsOn[nextLedCoordinate.X, nextLedCoordinate.Y, nextLedCoordinate.Z] = 1;

                    byte[] para = new byte[6];
                    para[0] = (byte)nextLedCoordinate.X;
                    para[1] = (byte)nextLedCoordinate.Y;
                    para[2] = (byte)nextLedCoordinate.Z;
                    para[3] = (byte)nextLedCoordinate.R;
                    para[4] = (byte)nextLedCoordinate.G;
                    para[5] = (byte)nextLedCoordinate.B;

                    // Opcode 'S' sets one LED, given as x, y, z and then R, G, B.
                    this.device.SendCommandToDevice(Convert.ToByte('S'), para, 10);

                    // Together the three checks cover every line through the LED. A corner such as
                    // (0, 0, 0) lies on 3 axis lines, 3 plane diagonals and 1 space diagonal; the
                    // centre (2, 2, 2) lies on 3, 6 and 4.
                    this.bingoCounter += CheckForBingo(this.ledsOn, nextLedCoordinate);
                    this.bingoCounter += CheckForDiagonalBingo(this.ledsOn, nextLedCoordinate);
                    this.bingoCounter += CheckForCrossoverDiagonalBingo(this.ledsOn, nextLedCoordinate);
                    // This is incremented last, so the printed count is the number of LEDs lit
                    // when the target was met.
                    this.ledOnCounter++;
                }
                else
                {
                    this.ShowResult();
                    this.viewTimer.Stop();
                }
            }
        }
    }
}
