using System;
using System.IO;
using System.Linq;
using MeterStub;
using SelsaRa;

namespace DalviTor.Tests
{
    /// <summary>
    /// A stand-in meter at its own loopback address, telnet port 23, without a serial port unless
    /// the options name one.
    /// </summary>
    public sealed class TestMeter : IDisposable
    {
        private static int NextHost = 10;

        public readonly string Address;
        public Meter Meter { get; private set; }

        public TestMeter(params string[] options)
        {
            Address = "127.0.0." + NextHost++;
            Restart(options);
        }

        /// <summary>The program's files for this meter in its data folder, without their extension.</summary>
        public string Files
        {
            get { return Path.Combine(MainWindow.DataFolder, "ADR_" + Address.Replace('.', '_')); }
        }

        /// <summary>Starts the meter with these options, stopping the running one first, as a meter switched off and on.</summary>
        public void Restart(params string[] options)
        {
            if (Meter != null)
                Meter.Dispose();
            Meter = new Meter(new[] { "--ip", Address, "--serial", "none", "--serial-dev", "none" }.Concat(options).ToArray());
            Meter.Start();
        }

        /// <summary>Opens the meter's sensor window as the main window's Connect does.</summary>
        public SensorWindow Connect(MainWindow main)
        {
            return main.OpenSensorWindow(Address);
        }

        /// <summary>Starts the program's main window and connects from it.</summary>
        public SensorWindow Connect()
        {
            MainWindow main = new MainWindow();
            main.Show();
            return Connect(main);
        }

        public void Dispose()
        {
            Meter.Dispose();
        }
    }
}
