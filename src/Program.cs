using System;
using System.IO.Ports;

namespace RgbCubeDemoApp
{
    /// <summary>
    /// Opens the cube's serial port and runs one demo until Enter is pressed.
    /// </summary>
    public class Program
    {
        private const string Usage =
            "Aufruf: RgbCubeDemoApp PORT bingo TOTALBINGOS MAXLEDS\n" +
            "        RgbCubeDemoApp PORT gradient [STARTX STARTY STARTZ HUEINTERVALL SATURATION BRIGHTNESS]\n" +
            "        RgbCubeDemoApp PORT snake";

        public static int Main(string[] args)
        {
            string demo = args.Length > 1 ? args[1] : "";
            int count = args.Length - 2;
            int[] numbers = new int[Math.Max(count, 0)];
            bool valid = (demo == "bingo" && count == 2) || (demo == "gradient" && (count == 0 || count == 6)) || (demo == "snake" && count == 0);
            for (int i = 0; i < numbers.Length; i++)
            {
                valid = valid && int.TryParse(args[i + 2], out numbers[i]);
            }
            if (!valid)
            {
                Console.WriteLine(Usage);
                return 1;
            }

            SerialPort serialPort = new SerialPort(args[0]);
            serialPort.Open();
            ComPortDevice device = new ComPortDevice(serialPort);

            Action stop;
            if (demo == "bingo")
            {
                LedBingo bingo = new LedBingo(device, numbers[0], numbers[1]);
                bingo.Start();
                stop = bingo.Stop;
            }
            else if (demo == "gradient")
            {
                LedColorGradient gradient = new LedColorGradient(device);
                if (count == 6)
                {
                    gradient.StartX = numbers[0];
                    gradient.StartY = numbers[1];
                    gradient.StartZ = numbers[2];
                    gradient.HueIntervall = numbers[3];
                    gradient.SaturationPercentage = numbers[4];
                    gradient.BrightnessvaluePercentage = numbers[5];
                }
                gradient.Start();
                stop = gradient.Stop;
            }
            else
            {
                LedSnake snake = new LedSnake(device);
                snake.Start();
                stop = snake.Stop;
            }

            Console.WriteLine("Die Demo läuft. Enter beendet sie.");
            Console.ReadLine();
            stop();
            serialPort.Close();
            return 0;
        }
    }
}
