/*
 * Exercises firmware upgrades of a sensor window against simulated meters, and checks the lines
 * built from a firmware file. Image writes seeded random bytes to the shared firmware path, and
 * the window finds the file either on connect or from its menu. CheckUpgraded then waits for the
 * flash to finish and the window to reopen, and it checks that the meter's flash equals the padded
 * image. The line test reaches the internal upgrade class by reflection through Lines, runs one
 * step of its state machine to fill its command list, and compares that list with what Expected
 * rebuilds from the file. Every test deletes the file in a finally block because they all share
 * one path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using SelsaRa;
using Xunit;

namespace DalviTor.Tests
{
    public class FirmwareUpgradeTests
    {
        private const string FirmwareFile = "Firmware/EA1A121.bin";

        [Fact]
        public void UpgradeFromTheMenuFlashesTheFileAndReopensTheWindow()
        {
            try
            {
                // The meter starts at version 1.20 and reports 1.21 once flashed, which
                // CheckUpgraded expects in the reopened title.
                using (TestMeter meter = new TestMeter("--version", "1.20", "--new-version", "1.21"))
                {
                    Ui.Run(() =>
                    {
                        SensorWindow sensor = meter.Connect();
                        // The last line is partial; line 10 is all 0xFF, skipped with a new FA after it.
                        byte[] image = Image(1000, 10);
                        Ui.Click(sensor, "firmwareUpgradeToolStripMenuItem");
                        sensor.TurboUpgradeCheckBox.Checked = true;
                        CheckUpgraded(meter, sensor, image);
                    });
                }
            }
            finally
            {
                File.Delete(FirmwareFile);
            }
        }

        [Fact]
        public void UpgradeOfferedOnConnectFlashesTheFileAndReopensTheWindow()
        {
            try
            {
                // The file is written before the meter connects, so the connect finds it; 1024
                // bytes are 64 full lines, so nothing is padded and no line is erased.
                byte[] image = Image(1024, -1);
                using (TestMeter meter = new TestMeter("--version", "1.20", "--new-version", "1.21"))
                {
                    Ui.Run(() =>
                    {
                        SensorWindow sensor = meter.Connect();
                        // The upgrade offer is the first message of this connect.
                        Assert.StartsWith("Found new firmware version!", Ui.Messages[0]);
                        CheckUpgraded(meter, sensor, image);
                    });
                }
            }
            finally
            {
                File.Delete(FirmwareFile);
            }
        }

        [Fact]
        public void AJunoMeterIsGivenNoOtherClassFirmware()
        {
            try
            {
                Image(1000, -1);
                using (TestMeter meter = new TestMeter("--class", "JN"))
                {
                    // This command leaves the meter in boot mode, which the final assert expects
                    // to hold.
                    meter.Meter.Handle("DL 777");
                    Ui.Run(() =>
                    {
                        // Upgrade from boot mode, upgrade anyway, and Cancel when the window reopens.
                        Ui.Answer(DialogResult.Yes, DialogResult.Yes, DialogResult.Yes, DialogResult.Yes, DialogResult.Cancel);
                        meter.Connect();
                        // Waits up to 30 s for all five message boxes while the queued answers are
                        // used up in turn.
                        Assert.True(Ui.WaitFor(() => Ui.Messages.Count == 5, 30000), string.Join(" | ", Ui.Messages));
                        // Each attempt to upgrade reports the file as unusable for this meter, and
                        // each is followed by the boot-mode question again.
                        Assert.StartsWith("Problem reading/opening bin file", Ui.Messages[1]);
                        Assert.Equal("Warning: Device is in Boot Mode. \nUpgrade anyway?", Ui.Messages[2]);
                        Assert.StartsWith("Problem reading/opening bin file", Ui.Messages[3]);
                        Assert.StartsWith("Warning: Device is in Boot Mode.", Ui.Messages[4]);
                        // Nothing was written to flash, and the meter stays in boot mode.
                        Assert.Empty(meter.Meter.Flash);
                        Assert.True(meter.Meter.BootMode);
                    });
                }
            }
            finally
            {
                File.Delete(FirmwareFile);
            }
        }

        private static void CheckUpgraded(TestMeter meter, SensorWindow sensor, byte[] image)
        {
            // Allows up to 40 s for the flash; the failure text lists every recorded message.
            Assert.True(Ui.WaitForMessage("Upgrade Done!", 40000), string.Join(" | ", Ui.Messages));
            Assert.Contains("Found new firmware version: 1.21\nUpgrade?", Ui.Messages);
            // The old window must be disposed and a new sensor window open before its title is
            // read.
            Assert.True(Ui.WaitFor(() => sensor.IsDisposed && Ui.Find<SensorWindow>() != null));
            SensorWindow reopened = Ui.Find<SensorWindow>();
            Assert.Equal(meter.Address, reopened.DeviceInterfaceAddress);
            Assert.Contains("(F/W:1.21)", reopened.Text);
            Assert.False(meter.Meter.BootMode);
            // The erased line compares equal as well, because the image itself holds 0xFF there.
            Assert.Equal(Padded(image), meter.Meter.Flash);
        }

        /// <summary>Random bytes written to Firmware/, with one line of 16 bytes all 0xFF.</summary>
        private static byte[] Image(int size, int erasedLine)
        {
            byte[] image = new byte[size];
            // Seeding with the size gives the same bytes for the same size on every run.
            new Random(size).NextBytes(image);
            // erasedLine * 16 + 15 must stay below size or the index throws; -1 leaves every byte
            // random.
            if (erasedLine >= 0)
                for (int i = 0; i < 16; i++)
                    image[erasedLine * 16 + i] = 0xFF;
            Directory.CreateDirectory("Firmware");
            File.WriteAllBytes(FirmwareFile, image);
            return image;
        }

        /// <summary>A partial last line is filled up with 0xFF, as erased flash reads.</summary>
        private static byte[] Padded(byte[] file)
        {
            // Adds (16 - length % 16) % 16 bytes: 1000 gives 8, 17 gives 15, and a multiple of 16
            // gives 0 thanks to the outer modulo.
            return file.Concat(Enumerable.Repeat((byte)0xFF, (16 - file.Length % 16) % 16)).ToArray();
        }

        [Fact]
        public void FirmwareLinesCarryWordsAndChecksumPadTheLastLineAndMarkErasedLines()
        {
            try
            {
                Ui.Run(() =>
                {
                    GlobalFunctions.DebugModeEn = true;
                    bool res;
                    // A window built for a fake address serves only as the owner the upgrade class
                    // is constructed with; res is not checked.
                    SensorWindow sensor = new SensorWindow("fake", 23, 1, 9600, out res);
                    // Bytes 34 12 make the word 1234; the checksum is the low 16 bits of the word sum.
                    byte[] file = new byte[] { 0x34, 0x12, 0xFF, 0xFF, 0, 0, 0x01, 0x80, 0x01, 0x80, 0xAA, 0x55, 0x02, 0x00, 0x10, 0x00 };
                    // The words 1234 + FFFF + 0000 + 8001 + 8001 + 55AA + 0002 + 0010 sum to
                    // 0x267F1, and the low 16 bits give 67F1.
                    Assert.Equal(new[] { "WF1234FFFF000080018001" + "55AA00020010" + "67F1" }, Lines(sensor, file));

                    // 54 bytes: three full lines and 6 more; sizes 21 and 17 leave 5 bytes and 1
                    // byte after one full line.
                    byte[] image = new byte[16 * 3 + 6];
                    new Random(1).NextBytes(image);
                    // A partial last line keeps its data; an odd size its last byte, with 0xFF as
                    // the high byte of that word.
                    foreach (int size in new[] { 54, 21, 17 })
                        Assert.Equal(Expected(image.Take(size).ToArray()), Lines(sensor, image.Take(size).ToArray()));
                    // Setting bytes 16 to 31 to 0xFF turns the second line into an erased one.
                    for (int i = 16; i < 32; i++)
                        image[i] = 0xFF;
                    Assert.Equal(Expected(image), Lines(sensor, image));
                    sensor.Dispose();
                });
            }
            finally
            {
                File.Delete(FirmwareFile);
            }
        }

        /// <summary>The lines the upgrade builds from the file, read before anything is sent.</summary>
        private static List<string> Lines(SensorWindow sensor, byte[] file)
        {
            Directory.CreateDirectory("Firmware");
            // Each call overwrites the shared firmware file with the bytes under test.
            File.WriteAllBytes(FirmwareFile, file);
            // The upgrade class is not public, so it is found by name in the application's
            // assembly.
            Type type = typeof(SensorWindow).Assembly.GetType("SelsaRa.FirmwarUpgradeClass");
            BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            object upgrade = Activator.CreateInstance(type, sensor, Enum.Parse(type.GetNestedType("UpgradeMethod"), "ASCII"));
            // Starting in OPEN_FIRMWARE_FILE makes the single state-machine call below read the
            // file and build the list.
            type.GetField("UpgradeState").SetValue(upgrade, Enum.Parse(type.GetNestedType("FirmwarUpgradeState"), "OPEN_FIRMWARE_FILE"));
            type.GetField("FileName", all).SetValue(upgrade, Path.GetFileName(FirmwareFile));
            type.GetMethod("FirmwarUpgradeStateMachine").Invoke(upgrade, null);
            ((Timer)type.GetField("TimerForFirmwarUpgradeSM", all).GetValue(upgrade)).Stop();
            ((Form)type.GetField("MessagesBanner", all).GetValue(upgrade)).Close();
            // The list is read straight after that one step, once the class's timer is stopped and
            // its banner form closed.
            return (List<string>)type.GetField("CommandsStringsListForUpgrade", all).GetValue(upgrade);
        }

        /// <summary>WF lines: 8 words as 4 hex digits (second byte high), then the checksum; the
        /// file is padded with 0xFF; a line of only FFFF words starts with two NULs (skipped).</summary>
        private static List<string> Expected(byte[] file)
        {
            byte[] padded = Padded(file);
            List<string> lines = new List<string>();
            for (int at = 0; at < padded.Length; at += 16)
            {
                // Low byte first: bytes 34 12 give the word 0x1234.
                int[] words = Enumerable.Range(0, 8).Select(k => padded[at + 2 * k] | padded[at + 2 * k + 1] << 8).ToArray();
                // A line of eight FFFF words starts with two NUL characters instead of WF; its
                // checksum is still appended, 8 × FFFF = 0x7FFF8 giving FFF8.
                StringBuilder line = new StringBuilder(words.All(w => w == 0xFFFF) ? "\0\0" : "WF");
                foreach (int word in words)
                    line.Append(word.ToString("X4"));
                line.Append((words.Sum() & 0xFFFF).ToString("X4"));
                lines.Add(line.ToString());
            }
            return lines;
        }
    }
}
