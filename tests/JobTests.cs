/*
 * Drives the MelroNo form end to end, each test through its own Session with a fresh folder and UI
 * thread. Most tests call Open to reach file mode, click an action button, answer the file dialog
 * and wait for the closing message box. They then check the log, button states or files byte for
 * byte.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace MelroNo.Tests
{
    public class JobTests
    {
        /// <summary>
        /// Appends numbered lines until the text holds at least length characters, then writes
        /// exactly the first length, so the file may end mid-line; lines for i below 10 are 38
        /// characters, so length 100 gives two whole lines and 24 characters of the third.
        /// </summary>
        private static string WriteText(string path, int length)
        {
            StringBuilder text = new StringBuilder();
            for (int i = 0; text.Length < length; i++)
            {
                text.Append("record " + i + ",04A1B2C3D4,2026-12-11 10:00\r\n");
            }
            File.WriteAllText(path, text.ToString(0, length));
            return path;
        }

        [Fact]
        public void OpenLogsIntoFileModeAndCloseReturnsToNormalMode()
        {
            using (Session s = new Session())
            {
                s.Open();
                // Open returns only once btn_export_rfid is enabled, so these lines are already
                // logged; closing finishes asynchronously, hence the wait before the normal-mode
                // check.
                Assert.Contains("Device in file mode", s.Log);
                Assert.Contains("Press \"7\" to export RFID list", s.Log);
                Assert.True(s.Enabled("btn_export_rfid"));
                s.Click("btn_comm_close");
                Session.WaitFor(() => s.Enabled("btn_comm_open"), "port closed");
                Assert.Contains("Device in normal mode", s.Log);
                Assert.False(s.Enabled("btn_comm_close"));
            }
        }

        [Fact]
        public void ImportSendsTheFileFromTheDialogAndByDrop()
        {
            using (Session s = new Session())
            {
                s.Open();
                string chosen = WriteText(s.PathOf("chosen.txt"), 300);
                s.Click("btn_import");
                // The test expects every sent byte to end up in the session file named imported.
                s.AnswerDialog(chosen);
                s.WaitForMessage("File send finished");
                Assert.Equal(File.ReadAllBytes(chosen), File.ReadAllBytes(s.PathOf("imported")));

                string dropped = WriteText(s.PathOf("dropped.txt"), 128);
                // Waits for the menu before the second import, which arrives by drop, the form's
                // other route into an import.
                Session.WaitFor(() => s.Enabled("btn_import"), "menu");
                s.Drop(dropped);
                s.WaitForMessage("File send finished");
                Assert.Equal(File.ReadAllBytes(dropped), File.ReadAllBytes(s.PathOf("imported")));
            }
        }

        [Fact]
        public void ImportTimesOutWhenTheDeviceNeverAnswers()
        {
            using (Session s = new Session())
            {
                s.Open();
                // SIGSTOP freezes the device so it stops answering while the port stays open;
                // StopDevice later sends CONT before TERM so it can exit.
                s.SignalDevice("STOP");
                s.Click("btn_import");
                s.AnswerDialog(WriteText(s.PathOf("chosen.txt"), 100));
                s.WaitForMessage("Device Time Out!");
                Assert.True(s.Enabled("btn_import"));
            }
        }

        [Fact]
        public void CreateDefaultParaSavesTheDeviceFile()
        {
            using (Session s = new Session())
            {
                s.Open();
                s.Click("btn_create_paras");
                s.WaitForMessage("Default file saved!");
                Assert.True(File.Exists(s.PathOf("default.txt")));
            }
        }

        /// <summary>
        /// Each row gives the export button, the device file in the session folder, the characters
        /// to write into it first and the closing message; a length of 0 keeps the sample Session
        /// copied in.
        /// </summary>
        [Theory]
        [InlineData("btn_export_apn", "apn.txt", 0, "APN list received!")]
        [InlineData("btn_export_paras", "default.txt", 200, "Default parameters received!")]
        [InlineData("btn_export_offline", "offline.txt", 256, "Offline data received!")]
        [InlineData("btn_export_ssid", "ssid.txt", 0, "WIFI SSID list received!")]
        [InlineData("btn_export_rfid", "rfid.txt", 0, "RFID list received!")]
        public void ExportSavesTheDeviceFile(string button, string deviceFile, int length, string message)
        {
            using (Session s = new Session())
            {
                if (length > 0)
                {
                    WriteText(s.PathOf(deviceFile), length);
                }
                s.Open();
                s.Click(button);
                s.AnswerDialog(s.PathOf("saved.txt"));
                s.WaitForMessage(message);
                Assert.Equal(File.ReadAllBytes(s.PathOf(deviceFile)), File.ReadAllBytes(s.PathOf("saved.txt")));
            }
        }

        [Fact]
        public void CancelStopsALongExport()
        {
            using (Session s = new Session())
            {
                // Waiting until saved.txt passes 1024 of 200000 characters makes the cancel land
                // mid-transfer, which the shorter saved file then confirms.
                WriteText(s.PathOf("offline.txt"), 200000);
                s.Open();
                s.Click("btn_export_offline");
                s.AnswerDialog(s.PathOf("saved.txt"));
                Session.WaitFor(() => new FileInfo(s.PathOf("saved.txt")).Length > 1024, "transfer");
                s.Click("btn_cancel");
                Session.WaitFor(() => s.Enabled("btn_export_offline"), "buttons enabled");
                // A second line starting with Press "7" means the device menu came back after the
                // cancel, with the port still open.
                Session.WaitFor(() => s.Log.Split('\n').Count(l => l.StartsWith("Press \"7\"")) == 2, "device menu");
                Assert.True(s.Enabled("btn_comm_close"));
                Assert.True(new FileInfo(s.PathOf("saved.txt")).Length < 200000);
            }
        }

        [Fact]
        public void UsbBoxListsTheUsbDeviceOrEveryPort()
        {
            using (Session s = new Session())
            {
                // With ckb_comm_usb checked as the form starts, only the device link is listed;
                // unchecked, every name SerialPort reports is listed, compared unordered.
                Assert.Equal(new[] { Session.Port }, s.PortItems());
                s.On(() => s.Find<CheckBox>("ckb_comm_usb").Checked = false);
                Assert.Equal(SerialPort.GetPortNames().OrderBy(p => p), s.PortItems().OrderBy(p => p));
            }
        }

        [Fact]
        public void RemovedDeviceClosesThePort()
        {
            using (Session s = new Session())
            {
                s.Open();
                // The device process exits before the change message arrives, so the form should
                // find the port gone.
                s.StopDevice();
                s.DeviceChanged();
                Session.WaitFor(() => s.Enabled("btn_comm_close") == false, "port closed");
                Assert.Empty(s.PortItems());
            }
        }

        [Fact]
        public void OpenGoesOnWhenTheDeviceTableCannotBeRead()
        {
            // Saved for the finally block because tests share the process environment; a missing
            // file makes the device table unreadable, yet opening should still reach file mode.
            string table = Environment.GetEnvironmentVariable("SETUPAPI_DEVICES");
            using (Session s = new Session())
            {
                Environment.SetEnvironmentVariable("SETUPAPI_DEVICES", s.PathOf("missing.txt"));
                try
                {
                    s.Click("btn_comm_open");
                    s.WaitForMessage("There is no device.");
                    Session.WaitFor(() => s.Enabled("btn_export_rfid"), "file mode");
                }
                finally
                {
                    Environment.SetEnvironmentVariable("SETUPAPI_DEVICES", table);
                }
            }
        }

        [Fact]
        public void WrongPasswordClosesThePort()
        {
            // A password other than Session's default should make opening fail and close the port.
            using (Session s = new Session(password: "9876543210"))
            {
                s.Click("btn_comm_open");
                s.WaitForMessage("Passwrd error!");
                Assert.Contains("Password error", s.Log);
                Assert.False(s.Enabled("btn_comm_close"));
            }
        }

        [Fact]
        public void OpenWithoutPortSaysSo()
        {
            using (Session s = new Session(withDevice: false))
            {
                s.Click("btn_comm_open");
                s.WaitForMessage("No COM port!");
            }
        }

        [Fact]
        public void DroppedFileOfWrongTypeIsRefused()
        {
            using (Session s = new Session())
            {
                s.Open();
                // A .doc file must be refused before anything reaches the device.
                s.Drop(WriteText(s.PathOf("notes.doc"), 100));
                s.WaitForMessage("File Format Error!");
                Assert.False(File.Exists(s.PathOf("imported")));
            }
        }

        [Fact]
        public void ExportOfMissingFileSaysSo()
        {
            using (Session s = new Session())
            {
                // Without the copied sample the device has nothing to export.
                File.Delete(s.PathOf("apn.txt"));
                s.Open();
                s.Click("btn_export_apn");
                s.AnswerDialog(s.PathOf("saved.txt"));
                s.WaitForMessage("No APN file!");
                Assert.True(s.Enabled("btn_export_apn"));
            }
        }

        [Fact]
        public void FirmwareImportResetsTheDevice()
        {
            using (Session s = new Session())
            {
                // Byte i holds i*7 wrapped to a byte, e.g. i=40 gives 280, stored as 24, so the
                // file is binary; the form should then log the reset and close the port.
                byte[] firmware = Enumerable.Range(0, 1000).Select(i => (byte)(i * 7)).ToArray();
                File.WriteAllBytes(s.PathOf("firmware.bin"), firmware);
                s.Open();
                s.Click("btn_import");
                s.AnswerDialog(s.PathOf("firmware.bin"));
                s.WaitForMessage("File send finished");
                Session.WaitFor(() => s.Log.Contains("Dvc rst") && !s.Enabled("btn_comm_close"), "port closed");
                Assert.Equal(firmware, File.ReadAllBytes(s.PathOf("imported")));
            }
        }
    }
}
