using System;

namespace RgbCubeDemoApp
{
    /// <summary>
    /// One LED of the 5×5×5 cube: its position X, Y, Z (0 to 4 each) and its colour R, G, B.
    /// </summary>
    public class LedCoordinate
    {
        public LedCoordinate()
            : this(0, 0, 0, 0, 0, 0)
        {
        }

        public LedCoordinate(int x, int y, int z, int r, int g, int b)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
            this.R = r;
            this.G = g;
            this.B = b;
        }

        public int X { get; set; }
        public int Y { get; set; }
        public int Z { get; set; }
        public int R { get; set; }
        public int G { get; set; }
        public int B { get; set; }

        /// <summary>
        /// Moves this LED one step along one randomly chosen axis and returns a new coordinate at
        /// the new position. A step that would leave the cube goes the other way instead.
        /// </summary>
        public LedCoordinate MovePoint()
        {
            int[] position = { this.X, this.Y, this.Z };
            int axis = Random.Shared.Next(3);
            int step = Random.Shared.Next(2) == 0 ? -1 : 1;
            if (position[axis] + step < 0 || position[axis] + step > 4)
            {
                step = -step;
            }
            position[axis] += step;

            this.X = position[0];
            this.Y = position[1];
            this.Z = position[2];
            return new LedCoordinate(this.X, this.Y, this.Z, this.R, this.G, this.B);
        }
    }
}
