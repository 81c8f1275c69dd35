using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace RgbCubeDemoApp.Tests
{
    /// <summary>
    /// A connected pseudo-terminal pair made with socat, opened as two real serial ports: the
    /// program's end and the cube's end.
    /// </summary>
    public sealed class SocatPair : IDisposable
    {
        private string folder = Directory.CreateTempSubdirectory("rgbcube").FullName;
        private Process socat;
        private bool disposed;

        public SocatPair()
        {
            // Each open serial port keeps a pool thread busy; with both ends in one process the
            // demos' timer ticks would otherwise wait for the pool to grow.
            ThreadPool.SetMinThreads(8, 8);
            string devicePath = Path.Combine(this.folder, "device");
            string cubePath = Path.Combine(this.folder, "cube");
            this.socat = Process.Start("socat", $"pty,raw,echo=0,link={devicePath} pty,raw,echo=0,link={cubePath}");
            SpinWait.SpinUntil(() => File.Exists(devicePath) && File.Exists(cubePath), 5000);
            this.DevicePort = new SerialPort(devicePath);
            this.DevicePort.Open();
            this.CubePort = new SerialPort(cubePath);
            this.CubePort.Open();
        }

        public SerialPort DevicePort { get; }
        public SerialPort CubePort { get; }

        /// <summary>
        /// Serves the cube's end with the stand-in from stubs/RgbCube on a thread of its own.
        /// </summary>
        public RgbCube StartCube()
        {
            RgbCube cube = new RgbCube(this.CubePort);
            Thread thread = new Thread(() =>
            {
                try
                {
                    cube.Serve();
                }
                catch (Exception) when (this.disposed)
                {
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return cube;
        }

        public void Dispose()
        {
            this.disposed = true;
            this.CubePort.Close();
            this.DevicePort.Close();
            this.socat.Kill();
            this.socat.WaitForExit();
            Directory.Delete(this.folder, true);
        }
    }
}
