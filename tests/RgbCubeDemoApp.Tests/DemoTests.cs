using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RgbCubeDemoApp.Tests
{
    /// <summary>
    /// Each demo runs through ComPortDevice on a real serial port, with the stand-in for the cube
    /// from stubs/RgbCube at the far end; the tests read what the cube ends up showing.
    /// </summary>
    public class DemoTests
    {
        private static readonly byte[] Black = { 0, 0, 0 };
        private static readonly byte[] Red = { 255, 0, 0 };
        private static readonly byte[] Green = { 0, 255, 0 };
        private static readonly byte[] Blue = { 0, 0, 255 };
        private static readonly byte[] White = { 255, 255, 255 };

        [Fact]
        public void BingoEndsAfterTheFirstLineAndShowsEveryCompletedLineRed()
        {
            using SocatPair pair = new SocatPair();
            RgbCube cube = pair.StartCube();
            LedBingo bingo = new LedBingo(new ComPortDevice(pair.DevicePort), 1, 125);

            bingo.Start();
            // The first 'G' clears the cube, the second shows the result once the run has ended.
            Assert.True(SpinWait.SpinUntil(() => Count(cube, 'G') == 2, 20000));

            HashSet<int> red = new HashSet<int>(AllLeds().Where(led => Led(cube, led).SequenceEqual(Red)));
            HashSet<int> onRedLines = new HashSet<int>(Lines().Where(red.IsSupersetOf).SelectMany(line => line));
            Assert.NotEmpty(onRedLines);
            Assert.Equal(onRedLines, red);
            Assert.All(AllLeds().Except(red), led => Assert.True(Led(cube, led).SequenceEqual(White) || Led(cube, led).SequenceEqual(Black)));
        }

        [Fact]
        public void BingoStopsAtMaxLedsAndStopShowsThemAgain()
        {
            using SocatPair pair = new SocatPair();
            RgbCube cube = pair.StartCube();
            LedBingo bingo = new LedBingo(new ComPortDevice(pair.DevicePort), 1000, 8);

            bingo.Start();
            Assert.True(SpinWait.SpinUntil(() => Count(cube, 'G') == 2, 5000));
            bingo.Stop();

            Assert.Equal(3, Count(cube, 'G'));
            Assert.Equal(8, Count(cube, 'S'));
            Assert.Equal(8, AllLeds().Count(led => !Led(cube, led).SequenceEqual(Black)));
        }

        [Fact]
        public void GradientShowsTheNewestColourAtTheStartAndTheOneBeforeItOneStepAway()
        {
            using SocatPair pair = new SocatPair();
            RgbCube cube = pair.StartCube();
            LedColorGradient gradient = new LedColorGradient(new ComPortDevice(pair.DevicePort));
            gradient.StartX = 2;
            gradient.StartY = 2;
            gradient.StartZ = 2;
            gradient.HueIntervall = 120;

            gradient.Start();
            Assert.True(SpinWait.SpinUntil(() => Count(cube, 'G') >= 3, 5000));
            gradient.Stop();

            List<byte[]> colours = new List<byte[]> { Red, Green, Blue };
            int newest = colours.FindIndex(colour => colour.SequenceEqual(Led(cube, Index(2, 2, 2))));
            Assert.NotEqual(-1, newest);
            int[] oneStepAway = { Index(1, 2, 2), Index(3, 2, 2), Index(2, 1, 2), Index(2, 3, 2), Index(2, 2, 1), Index(2, 2, 3) };
            Assert.All(oneStepAway, led => Assert.Equal(colours[(newest + 2) % 3], Led(cube, led)));
        }

        [Fact]
        public void SnakeClearsTheCubeThenMovesOneStepATimeAndKeepsOnlyItsLastFourLedsLit()
        {
            using SocatPair pair = new SocatPair();
            RgbCube cube = pair.StartCube();
            LedSnake snake = new LedSnake(new ComPortDevice(pair.DevicePort));

            snake.Start();
            Thread.Sleep(1000);
            snake.Stop();

            byte[][] frames = cube.Frames.ToArray();
            Assert.Equal(new byte[] { (byte)'G' }.Concat(new byte[375]), frames[0]);
            Assert.Contains(frames, frame => frame[0] == 'C');
            int[] heads = frames.Where(frame => frame[0] == 'S').Select(frame => Index(frame[1], frame[2], frame[3])).ToArray();
            int previous = Index(0, 0, 0);
            foreach (int head in heads)
            {
                int distance = Math.Abs(head / 25 - previous / 25) + Math.Abs(head / 5 % 5 - previous / 5 % 5) + Math.Abs(head % 5 - previous % 5);
                Assert.True(head < 125 && distance == 1, $"LED {head} follows {previous}");
                previous = head;
            }
            int[] lit = AllLeds().Where(led => !Led(cube, led).SequenceEqual(Black)).ToArray();
            Assert.NotEmpty(lit);
            Assert.Subset(new HashSet<int>(heads.TakeLast(4)), new HashSet<int>(lit));
        }

        [Fact]
        public void StartWithAnUnknownDemoPrintsTheUsageAndReturnsOne()
        {
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                Assert.Equal(1, Program.Main(new[] { "/tmp/rgbcube", "tetris" }));
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("Aufruf:", output.ToString());
        }

        private static int Index(int x, int y, int z)
        {
            return x * 25 + y * 5 + z;
        }

        private static IEnumerable<int> AllLeds()
        {
            return Enumerable.Range(0, 125);
        }

        private static byte[] Led(RgbCube cube, int led)
        {
            return cube.Leds.Skip(led * 3).Take(3).ToArray();
        }

        private static int Count(RgbCube cube, char opcode)
        {
            return cube.Frames.Count(frame => frame[0] == opcode);
        }

        /// <summary>
        /// The cube's 109 lines of five LEDs: rows along the axes, face diagonals and space
        /// diagonals (each found once for each direction).
        /// </summary>
        private static IEnumerable<int[]> Lines()
        {
            foreach (int start in AllLeds())
            {
                for (int direction = 0; direction < 27; direction++)
                {
                    int dx = direction / 9 - 1, dy = direction / 3 % 3 - 1, dz = direction % 3 - 1;
                    int[] x = Enumerable.Range(0, 5).Select(k => start / 25 + k * dx).ToArray();
                    int[] y = Enumerable.Range(0, 5).Select(k => start / 5 % 5 + k * dy).ToArray();
                    int[] z = Enumerable.Range(0, 5).Select(k => start % 5 + k * dz).ToArray();
                    if (direction != 13 && x.Concat(y).Concat(z).All(value => value >= 0 && value < 5))
                    {
                        yield return Enumerable.Range(0, 5).Select(k => Index(x[k], y[k], z[k])).ToArray();
                    }
                }
            }
        }
    }
}
