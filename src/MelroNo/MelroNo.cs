/*
 * Drives a device over a serial port from a Windows form. It lists candidate ports, opens one, and
 * runs a timed login sequence of escape, login and password steps, which can step through baud
 * rates and ports automatically. After login the user can import a file to the device or export
 * files from it, using XMODEM-style 128-byte blocks with a one-byte additive checksum. A
 * background thread polls the port and passes bytes to serialPort_DataReceived, which sends them
 * to the import sender, the export receiver or the text-line parser, depending on bImport and
 * bExport. lineReceived sets the rcvOK, rcvERR and menu flags that timerCmdWait_Tick and btnEnable
 * act on. timerXmodemWait cancels a transfer after ten silent ticks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using System.Threading;


namespace MelroNo
{

    /// <summary>
    /// 打开COM口
    /// </summary>
    public partial class MelroNo : System.Windows.Forms.Form
    {
        #region flag
        /// <summary>
        /// Set true only after serialPort.Open succeeds and false wherever the port is closed. When
        /// it is false, btnEnable also clears all seven menu flags.
        /// </summary>
        private bool bComPortOpened = false;
        /// <summary>
        /// Set by an "in file mode" line or by any line containing "Press ", and cleared by "in
        /// normal mode". Every transfer button requires it.
        /// </summary>
        private bool bDevInFileMode = false;
        /// <summary>
        /// True while a command or transfer is waiting on the device. btnEnable disables every
        /// button while it is set, and timerXmodemWait keeps counting silence while it is set, even
        /// before a transfer starts.
        /// </summary>
        private bool bComPortBusy = false;
        /// <summary>
        /// When true, received bytes are read one at a time as import handshake bytes instead of
        /// being parsed as text lines. It is set by the device line "Pls import file".
        /// </summary>
        private bool bImport = false;
        /// <summary>
        /// When true, received bytes are assembled into 132-byte export packets. It is set by "Pls
        /// receive file" and cleared by EOT, by three CANs, by a timeout, by cancel or by a "No ...
        /// file" line.
        /// </summary>
        private bool bExport = false;
        /// <summary>
        /// Set when the current login step got its expected reply, or set at once by cmdWrite for
        /// an empty command. timerCheck watches it so the step advances without waiting for the
        /// full timeout.
        /// </summary>
        private bool rcvOK= false;
        /// <summary>
        /// Set by a "Password error" line or by a failed port open in auto mode. It lets timerCheck
        /// run the retry or failure path early.
        /// </summary>
        private bool rcvERR = false;
        /// <summary>
        /// Set by the red "Password error" line. It is read only when the device falls back to
        /// normal mode, where it selects the password message.
        /// </summary>
        private bool bPwdErr = false;
        /// <summary>
        /// btn1en to btn7en record which numbered options the device announced with its Press "N"
        /// lines. Each is set by its own line and cleared together only while the port is closed.
        /// </summary>
        private bool btn1en = false;
        private bool btn2en = false;
        private bool btn3en = false;
        private bool btn4en = false;
        private bool btn5en = false;
        private bool btn6en = false; 
        private bool btn7en = false;
        #endregion

        #region variable
        /// <summary>
        /// Auto-scan cursor into cbb_comm_port's items. It starts at 0 on Open and moves to the
        /// next port when every baud rate has failed.
        /// </summary>
        int portIndex = -1;
        /// <summary>
        /// Auto-scan cursor into the baud list. It starts at 4 (115200) and counts down toward 0
        /// (4800). A value below zero means the current port is exhausted.
        /// </summary>
        int baudIndex = -1;

        /// <summary>
        /// Current step of the login or exit sequence. Steps advance with ++, so the sequence
        /// follows the declaration order of CmdListEnum. A value of cmdEND0 or later means no
        /// sequence is running.
        /// </summary>
        CmdListEnum cmdList = CmdListEnum.cmdEND;
        /// <summary>
        /// Number of trailing 0x1A padding bytes in the last good export block. It is subtracted
        /// from the file length when EOT arrives.
        /// </summary>
        private int EofCnt = 0;
        /// <summary>
        /// True when the opened port's hardware ID matches one of the two VID/PID pairs checked in
        /// this class. In that case the auto-scan skips baud stepping and moves straight to the
        /// next port.
        /// </summary>
        public static bool IsUsbDevice = false;
        /// <summary>
        /// Holds received text that has not yet ended with a carriage return, so a line split
        /// across reads is joined before lineReceived sees it.
        /// </summary>
        public string read_buf;

        /// <summary>
        /// The single stream shared by imports (read access) and exports (write access). Any path
        /// that ends a transfer closes it.
        /// </summary>
        FileStream streamFile = null;
        /// <summary>
        /// Bytes confirmed so far. Imports add the real byte count of each ACKed block, and exports
        /// add 128 per new block. It also gives the expected block number, fileOffset / 128 + 1.
        /// </summary>
        int fileOffset = 0;
        /// <summary>
        /// Data bytes, before padding, in the block last sent during import. It is added to
        /// fileOffset when the device ACKs that block.
        /// </summary>
        int sendingCount = 0;
        /// <summary>
        /// Ticks of timerXmodemWait since the last received transfer byte. Each byte read in import
        /// or export mode resets it, and the transfer is cancelled when it reaches 10.
        /// </summary>
        int xmodemTimeOutCnt = 0;
        long fileSize = 0;
        /// <summary>
        /// Scratch buffer for one outgoing import block (1+1+1+128+1 = 132 bytes) or for the
        /// incoming export packet being assembled. Its Count is the receiver's position within the
        /// packet.
        /// </summary>
        List<byte> serialbuf = null;

        /// <summary>
        /// Selects the completion message when an export ends with EOT. It is reset to fileUNK
        /// after each export ends.
        /// </summary>
        ExFileTypeEnum ExFileType = ExFileTypeEnum.fileUNK;

        /// <summary>
        /// Counts CAN bytes received at a packet start during export. Three in a row end the
        /// export. An SOH, an EOT or any other leading byte resets it.
        /// </summary>
        int xmodemCANcnt = 0;
        /// <summary>
        /// Marks the packet being assembled as one that must not be written: it started with an
        /// unexpected byte or carried an unexpected block number. It is still checked and ACKed so
        /// the sender moves on.
        /// </summary>
        bool ExRepeat = false;
        #endregion

        /// <summary>
        /// Attempt counter for the current step. A step is retried while the incremented count
        /// stays below 3, so starting at 2 allows a single attempt and starting at 0 allows three.
        /// </summary>
        int cmdTimes = 0;

        #region thread

        /// <summary>
        /// Background reader started in MainForm_Load and aborted in OnFormClosing. All serial
        /// receiving runs on this thread.
        /// </summary>
        Thread DevPortRxTh = null;
        #endregion

        public MelroNo()
        {



            InitializeComponent();
        }


        #region winform

        /// <summary>
        /// Fills the port list, selects 115200 baud and auto mode, sets the initial button state,
        /// and starts the receive thread. serialbuf is created before the thread starts because the
        /// receive path uses it.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            cbb_comm_port.Items.Clear();
            string[] ports = SerialPort.GetPortNames();
            // Trims each port name to its leading run of uppercase letters and digits, so "COM7?"
            // becomes "COM7" and "COM3" stays as it is. A name that starts with '/' is kept whole.
            for (int i = 0; i < ports.GetLength(0); i++)
            {
                int j = 0;
                for (j = 0; j < ports[i].Length; j++)
                { 
                    if (ports[i][0] != '/' && Char.IsUpper(ports[i][j]) == false && Char.IsDigit(ports[i][j]) == false)
                    {
                        break;
                    }
                }
                ports[i] = ports[i].Substring(0, j);
            }
            // With Usb checked, only ports whose hardware ID contains either accepted VID/PID pair
            // are listed. GetHardWareIdFromPortName returns an empty string on failure, which
            // matches neither pair.
            if (ckb_comm_usb.Checked)
            {
                for (int i = 0; i < ports.GetLength(0); i++)
                {
                    string st = GetHardWareIdFromPortName(ports[i]);
                    if ((st.ToUpper().Contains("VID_B0EC") && st.ToUpper().Contains("PID_9742")) || (st.ToUpper().Contains("VID_0483") && st.ToUpper().Contains("PID_5740")))
                    {
                        cbb_comm_port.Items.Add(ports[i]);
                    }
                }
            }
            else
            {
                cbb_comm_port.Items.AddRange(ports);
            }
            if (cbb_comm_port.Items.Count > 0)
            {
                cbb_comm_port.SelectedIndex = 0;
            }
            // Index 4 is the fifth item, "115200".
            cbb_comm_baud.SelectedIndex = 4;
            ckb_comm_auto.Checked = true;

            setComPortBusy(false);  

            serialbuf = new List<byte>();

            DevPortRxTh = new Thread(serialPort_ReceivedDo);           //建立线程
            DevPortRxTh.Start();

        }

        /// <summary>
        /// Accepts the drag only when it carries files, so MelroNo_DragDrop can assume a file list.
        /// </summary>
        private void MelroNo_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effect = DragDropEffects.All;
            else
                e.Effect = DragDropEffects.None;
        }

        /// <summary>
        /// Starts an import from a dropped file the same way btn_import_Click does. It is ignored
        /// unless the Import button is currently enabled, which already implies an open port, file
        /// mode, no busy state and an announced option 1.
        /// </summary>
        private void MelroNo_DragDrop(object sender, DragEventArgs e)
        {
            if (!btn_import.Enabled)
            {
                return;
            }
            // Only the first dropped file is used.
            string filePath = ((Array)e.Data.GetData(DataFormats.FileDrop)).GetValue(0).ToString();
            // A length of at least 5 leaves room for one character before a four-character
            // extension, as in "a.txt".
            if (filePath.Length < 5)
            {
                AutoClosingMessageBox.Show("File Error!");
                return;
            }
            // The extension check uses the last four characters in lowercase, so "DATA.BIN" passes
            // and a name with a longer extension is rejected.
            string ext = filePath.Substring(filePath.Length - 4);
            ext = ext.ToLower();
            if (ext != ".txt" && ext != ".fmw" && ext != ".bin")
            {
                AutoClosingMessageBox.Show("File Format Error!");
                return;
            }
            try
            {
                // Opening happens before anything is sent, so an unreadable file stops here with
                // no command written to the device.
                streamFile = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            }
            catch (Exception ex)
            {
                AutoClosingMessageBox.Show(ex.Message);
                return;
            }
            fileOffset = 0;
            fileSize = streamFile.Length;


            this.Invoke(new MethodInvoker(() =>
            {
                progressBar1.Value = 0;
                progressBar1.Visible = true;
                lbl_count.Text = fileOffset.ToString() + "/" + fileSize.ToString();
                lbl_count.Visible = true;
                btn_cancel.Visible = true;
            }));

            // Starts the silence counter before the device has answered. If "Pls import file" and
            // the first NAK never come, ten ticks later the attempt is cancelled.
            timerXmodemWait.Enabled = true;
            xmodemTimeOutCnt = 0;

            // Sends menu option "1". The device is expected to answer "Pls import file", which
            // switches receiving to import mode, and then a NAK that pulls the first block.
            cmdWrite("1");
            setComPortBusy(true);
        }

        /// <summary>
        /// Turns a login-sequence step into the text to send and hands it to cmdWrite. Values of
        /// cmdEND or later send nothing and do not restart the wait timer.
        /// </summary>
        private void devCmdWrite(CmdListEnum list)
        {
            if (list >= CmdListEnum.cmdEND)
            {
                return;
            }
            string cmd = "";
            byte[] buffcmd;
            switch (list)
            {
                case CmdListEnum.cmdESC:
                    // Three ESC characters. Encoding them to bytes and back only yields a string
                    // for serialPort.Write. These ASCII control codes come through unchanged.
                    buffcmd = Encoding.Default.GetBytes(new char[] { (char)27, (char)27, (char)27 });
                    cmd = System.Text.Encoding.Default.GetString(buffcmd);
                    break;
                case CmdListEnum.cmdLGN:
                    // The login step sends three 0x06 characters.
                    buffcmd = Encoding.Default.GetBytes(new char[] { (char)6, (char)6, (char)6 });
                    cmd = System.Text.Encoding.Default.GetString(buffcmd);
                    break;
                case CmdListEnum.cmdPWD:
                    // The password comes from the combo box text, and a blank box falls back to
                    // the built-in default. CRLF ends the entry.
                    cmd = cbb_comm_password.Text;
                    if (cmd == "")
                    {
                        cmd = "0123456789";                          //桩体密码
                    }
                    cmd = cmd + "\r\n";
                    break;
                case CmdListEnum.cmdEXT:
                    // The exit step sends the same three ESC characters as the wake-up step. The
                    // two differ only in how the state machine treats the replies.
                    buffcmd = Encoding.Default.GetBytes(new char[] { (char)27, (char)27, (char)27 });
                    cmd = System.Text.Encoding.Default.GetString(buffcmd);
                    break;
                default:
                    cmd = "";
                    break;
            }
            cmdWrite(cmd);
        }

        /// <summary>
        /// Sends a command and arms timerCmdWait, whose tick decides whether the sequence advances
        /// or retries. An empty command is treated as already acknowledged: rcvOK is set, so
        /// timerCheck advances at once.
        /// </summary>
        private void cmdWrite(string cmd)
        {
            if (cmd != "")
            {
                // Both flags are cleared before writing so that only replies to this command can
                // set them.
                rcvOK = false;
                rcvERR = false;
                serialPortWrite(cmd);
            }
            else
            {
                rcvOK = true;
            }
            timerCmdWait.Enabled = true;
        }

        /// <summary>
        /// Writes text to the port. Any write exception closes the port and marks it closed and not
        /// busy, so the buttons fall back to the closed state.
        /// </summary>
        private void serialPortWrite(string cmd)
        {
            try
            {
                serialPort.Write(cmd);
            }
            catch
            {
                // The nested try lets the close path run even when the discard calls throw on a
                // port that is already gone.
                try
                {
                    serialPort.DiscardInBuffer();
                    serialPort.DiscardOutBuffer();
                    serialPort.Close();
                }
                catch
                {
                }
                bComPortOpened = false;
                setComPortBusy(false);
            }
        }

        /// <summary>
        /// Ends a login or exit sequence. It closes the port when the sequence reached cmdEND,
        /// stops the wait timer, clears busy and refreshes the open/closed controls.
        /// </summary>
        private void CommandWriteFinished()
        {
            if (!serialPort.IsOpen)
            {
                // A port that is already closed before the exit step means login never succeeded,
                // so only that case shows the connection message. Either way the sequence is
                // forced to cmdEND so the port state is reset below.
                if (cmdList < CmdListEnum.cmdEXT)
                {
                    AutoClosingMessageBox.Show("Can not connect the device!");
                }
                cmdList = CmdListEnum.cmdEND;
            }
            if (cmdList == CmdListEnum.cmdEND)
            {
                try
                {
                    serialPort.DiscardInBuffer();
                    serialPort.DiscardOutBuffer();
                    serialPort.Close();
                }
                catch
                {
                }
                bComPortOpened = false;
            }
            timerCmdWait.Enabled = false;
            setComPortBusy(false);
            setPortOpenedStatus(bComPortOpened);
            
        }

        /// <summary>
        /// Reacts to device arrival and removal messages by rebuilding the port list. It also
        /// closes the session when the open port's device has disappeared.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            const int WM_DEVICECHANGE = 0x219;
            if (m.Msg == WM_DEVICECHANGE)
            {
                if (((int)m.WParam) == 0x7 /*DBT_DEVNODES_CHANGED*/)
                {
                    // Same trimming as MainForm_Load, built character by character. "COM3" stays
                    // "COM3".
                    string[] ports = SerialPort.GetPortNames();
                    for (int i = 0; i < ports.GetLength(0); i++)
                    {
                        string st = "";
                        int j = 0;
                        for (j = 0; j < ports[i].Length; j++)
                        {
                            if (ports[i][0] != '/' && Char.IsUpper(ports[i][j]) == false && Char.IsDigit(ports[i][j]) == false)
                            {
                                break;
                            }
                            st += ports[i][j].ToString();
                        }
                        ports[i] = st;
                    }
                    // The open port counts as still present if its ID has USB, VID and PID
                    // entries. A non-USB port, or one whose lookup found no ID, counts as present
                    // if its name is still enumerated.
                    if (bComPortOpened)
                    {
                        bool devEXIST = false;
                        string st = GetHardWareIdFromPortName(serialPort.PortName);
                        if (st.ToUpper().Contains("USB"))
                        {
                            if (st.ToUpper().Contains("VID") && st.ToUpper().Contains("PID"))
                            {
                                devEXIST = true;
                            }
                        }
                        else
                        {
                            for (int i = 0; i < ports.GetLength(0); i++)
                            {
                                if (ports[i] == serialPort.PortName)
                                {
                                    devEXIST = true;
                                    break;
                                }
                            }
                        }
                        // Runs the normal Close button path on the UI thread, which sends the exit
                        // step rather than dropping the port immediately.
                        if (!devEXIST)
                        {
                            MethodInvoker method = new MethodInvoker(() =>
                            {
                                btn_comm_close_Click(null, null);
                            }
                            );
                            this.Invoke(method);
                        }
                    }
                    // The list is rebuilt on the UI thread. When the port is open, its name is
                    // reselected so the combo keeps showing the port in use.
                    this.Invoke(new MethodInvoker(() =>
                    {
                        cbb_comm_port.Items.Clear();
                        if (ckb_comm_usb.Checked)
                        {
                            for (int i = 0; i < ports.GetLength(0); i++)
                            {
                                string st = GetHardWareIdFromPortName(ports[i]);
                                if ((st.ToUpper().Contains("VID_B0EC") && st.ToUpper().Contains("PID_9742")) || (st.ToUpper().Contains("VID_0483") && st.ToUpper().Contains("PID_5740")))
                                {
                                    cbb_comm_port.Items.Add(ports[i]);
                                }
                            }
                        }
                        else
                        {
                            cbb_comm_port.Items.AddRange(ports);
                        }
                        if (cbb_comm_port.Items.Count > 0)
                        {
                            if (bComPortOpened)
                            {
                                cbb_comm_port.Text = serialPort.PortName;
                            }
                            if (cbb_comm_port.Text == "")
                            {
                                cbb_comm_port.SelectedIndex = 0;
                            }
                            btn_comm_open.Enabled = !bComPortOpened;
                        }
                        else
                        {
                            // With no ports left, the selection is cleared and Open is disabled.
                            cbb_comm_port.Text = "";
                            cbb_comm_port.SelectedIndex = -1;
                            btn_comm_open.Enabled = false;
                        }
                    }
                      )
                      );
                }
            }
            base.WndProc(ref m);
        }


        /// <summary>
        /// Stops the receive thread first, so the polling loop is no longer running when the port
        /// and file are closed below.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            DevPortRxTh.Abort();

            bComPortOpened = false;
            if (serialPort.IsOpen)
            {
                try
                {
                    serialPort.DiscardInBuffer();
                    serialPort.DiscardOutBuffer();
                    serialPort.Close();
                }
                catch
                { }
            }
            if (streamFile!=null)
            {
                streamFile.Close();
            }
            base.OnFormClosing(e);
        }

        /// <summary>
        /// Auto mode picks the port and baud itself, so manual selection is disabled while it is
        /// checked.
        /// </summary>
        private void ckb_comm_auto_CheckedChanged(object sender, EventArgs e)
        {
            this.Invoke(new MethodInvoker(() =>
            {
                cbb_comm_baud.Enabled = !ckb_comm_auto.Checked;
                cbb_comm_port.Enabled = !ckb_comm_auto.Checked;
            }));
        }

        /// <summary>
        /// Rebuilds the port list with or without the VID/PID filter, then reselects the first port
        /// and 115200.
        /// </summary>
        private void ckb_comm_usb_CheckedChanged(object sender, EventArgs e)
        {
            this.Invoke(new MethodInvoker(() =>
            {
                cbb_comm_port.Items.Clear();
                string[] ports = SerialPort.GetPortNames();
                for (int i = 0; i < ports.GetLength(0); i++)
                {
                    int j = 0;
                    for (j = 0; j < ports[i].Length; j++)
                    {
                        if (ports[i][0] != '/' && Char.IsUpper(ports[i][j]) == false && Char.IsDigit(ports[i][j]) == false)
                        {
                            break;
                        }
                    }
                    ports[i] = ports[i].Substring(0, j);
                }
                if (ckb_comm_usb.Checked)
                {
                    for (int i = 0; i < ports.GetLength(0); i++)
                    {
                        string st = GetHardWareIdFromPortName(ports[i]);
                        if ((st.ToUpper().Contains("VID_B0EC") && st.ToUpper().Contains("PID_9742")) || (st.ToUpper().Contains("VID_0483") && st.ToUpper().Contains("PID_5740")))
                        {
                            cbb_comm_port.Items.Add(ports[i]);
                        }
                    }
                }
                else
                {
                    cbb_comm_port.Items.AddRange(ports);
                }
                if (cbb_comm_port.Items.Count > 0)
                {
                    cbb_comm_port.SelectedIndex = 0;
                }
                cbb_comm_baud.SelectedIndex = 4;
            }));
        }

        /// <summary>
        /// Opens the selected port (or, in auto mode, the first port at 115200) and starts the
        /// login sequence at cmdESC.
        /// </summary>
        private void btn_comm_open_Click(object sender, EventArgs e)
        {
            if(cbb_comm_port.Items.Count == 0)
            {
                AutoClosingMessageBox.Show("No COM port!");
                return;
            }
            // Auto mode always starts from the first listed port at 115200. timerCmdWait_Tick then
            // walks baudIndex down and portIndex up until a port logs in.
            if (ckb_comm_auto.Checked)
            {
                portIndex = 0;
                baudIndex = 4;
                MethodInvoker method = new MethodInvoker(() =>
                {
                    cbb_comm_port.SelectedIndex = portIndex;            //选中第一个COM口
                    cbb_comm_baud.SelectedIndex = baudIndex;            //选中115200
                });
                this.Invoke(method);
            }

            if (cbb_comm_port.Text.Length == 0)
            {
                AutoClosingMessageBox.Show("Pls select COM port!");
                return;
            }
            if (cbb_comm_baud.Text.Length == 0)
            {
                AutoClosingMessageBox.Show("Pls select COM baud!");
                return;
            }
            try
            {
                serialPort.PortName = cbb_comm_port.Text;
                serialPort.BaudRate = Convert.ToInt32(cbb_comm_baud.Text);
                serialPort.Open();
                // The port is checked against the two VID/PID pairs only after opening.
                // IsUsbDevice decides later whether a failed login tries lower baud rates on this
                // port.
                string st = GetHardWareIdFromPortName(cbb_comm_port.Text);
                if ((st.ToUpper().Contains("VID_B0EC") && st.ToUpper().Contains("PID_9742")) || (st.ToUpper().Contains("VID_0483") && st.ToUpper().Contains("PID_5740")))
                {
                    IsUsbDevice = true;
                }
                else
                {
                    IsUsbDevice = false;
                }

                setPortOpenedStatus(true);
                bComPortOpened = true;
                bPwdErr = false;

                // cmdTimes = 2 gives the wake-up step one attempt, and the 200 ms interval makes
                // that wait short. lineReceived ignores every line during cmdESC, so this step
                // always ends by timeout and then moves on to the login step.
                cmdList = CmdListEnum.cmdESC;
                cmdTimes = 2;
                timerCmdWait.Interval = 200;
                setComPortBusy(true);
                
                devCmdWrite(cmdList);
            }
            catch (Exception ex)
            {
                // In auto mode a failed open does not stop the scan. With baudIndex = 0 and rcvERR
                // set, timerCheck fires the tick early, the login failure path drives baudIndex to
                // -1, and the scan moves to the next port.
                if (ckb_comm_auto.Checked)
                {
                    baudIndex = 0;
                    timerCmdWait.Enabled = true;
                    cmdTimes = 2;
                    rcvOK = false;
                    rcvERR = true;
                    cmdList = CmdListEnum.cmdLGN;
                }
                else
                {
                    AutoClosingMessageBox.Show(ex.Message);
                    return;
                }
            }
           

        }

        /// <summary>
        /// Closes the file, then sends the exit step. The port itself is closed later by
        /// CommandWriteFinished, either when the device answers "in normal mode" and the step
        /// advances or when the step times out.
        /// </summary>
        private void btn_comm_close_Click(object sender, EventArgs e)
        {
            if (streamFile!=null)
            {
                streamFile.Close();
            }
            cmdList = CmdListEnum.cmdEXT;
            cmdTimes = 0;
            setComPortBusy(true);
            timerCmdWait.Interval = 200;
            devCmdWrite(cmdList);
        }

        /// <summary>
        /// Asks for a file, shows the progress controls, and sends option "1". The XMODEM exchange
        /// then runs in serialPort_DataReceived once the device answers "Pls import file".
        /// </summary>
        private void btn_import_Click(object sender, EventArgs e)
        {
            string filePath;
            fileSize = 0;
            if (openFileDialog.ShowDialog() == DialogResult.Cancel)
            {
                return;
            }
            filePath = openFileDialog.FileName;
            

            try
            {
                streamFile = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            }
            catch (Exception ex)
            {
                AutoClosingMessageBox.Show(ex.Message);
                return;
            }
            fileOffset = 0;
            fileSize = streamFile.Length;
            this.Invoke(new MethodInvoker(() =>
            {
                progressBar1.Value = 0;
                progressBar1.Visible = true;
                lbl_count.Text = fileOffset.ToString() + "/" + fileSize.ToString();
                lbl_count.Visible = true;
                btn_cancel.Visible= true;
            }));
            
            timerXmodemWait.Enabled = true;
            xmodemTimeOutCnt = 0;
            cmdWrite("1");
            setComPortBusy(true);
        }

        /// <summary>
        /// Asks for a destination, then requests the list with option "3". The device's "File
        /// size:" and "Pls receive file" lines start the block transfer.
        /// </summary>
        private void btn_export_apn_Click(object sender, EventArgs e)
        {
            string filePath;
            // fileSize is reset so progress shows only a byte count unless the device reports a
            // size.
            fileSize = 0;
            if (saveFileDialog.ShowDialog() == DialogResult.Cancel)
            {
                return;
            }
            filePath = saveFileDialog.FileName;
            try
            {
                // OpenOrCreate followed by SetLength(0) overwrites an existing file from the start
                // instead of leaving old bytes past the new end.
                streamFile = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Write);
            }
            catch (Exception ex)
            {
                AutoClosingMessageBox.Show(ex.Message);
                return;
            }
            streamFile.SetLength(0);
            fileOffset = 0;

            timerXmodemWait.Enabled = true;
            xmodemTimeOutCnt = 0;
            cmdWrite("3");
            // Sets the type only for the completion message. It has no effect on the transfer
            // itself.
            ExFileType = ExFileTypeEnum.fileAPN;

            this.Invoke(new MethodInvoker(() =>
            {
                lbl_count.Text = fileOffset.ToString();
                lbl_count.Visible = true;
                btn_cancel.Visible = true;
            }));
            setComPortBusy(true);
        }

        /// <summary>
        /// Same export flow as the APN list, using option "4" and the default-parameter message.
        /// </summary>
        private void btn_export_paras_Click(object sender, EventArgs e)
        {
            string filePath;
            fileSize = 0;
            if (saveFileDialog.ShowDialog() == DialogResult.Cancel)
            {
                return;
            }
            filePath = saveFileDialog.FileName;
            try
            {
                streamFile = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Write);
            }
            catch (Exception ex)
            {
                AutoClosingMessageBox.Show(ex.Message);
                return;
            }
            streamFile.SetLength(0);
            fileOffset = 0;

            timerXmodemWait.Enabled = true;
            xmodemTimeOutCnt = 0;
            cmdWrite("4");
            ExFileType = ExFileTypeEnum.fileDFP;

            this.Invoke(new MethodInvoker(() =>
            {
                lbl_count.Text = fileOffset.ToString();
                lbl_count.Visible = true;
                btn_cancel.Visible = true;
            }));

            setComPortBusy(true);
        }
        /// <summary>
        /// Same export flow, using option "5" and the offline-data message.
        /// </summary>
        private void btn_export_offline_Click(object sender, EventArgs e)
        {
            string filePath;
            fileSize = 0;
            if (saveFileDialog.ShowDialog() == DialogResult.Cancel)
            {
                return;
            }
            filePath = saveFileDialog.FileName;
            try
            {
                streamFile = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Write);
            }
            catch (Exception ex)
            {
                AutoClosingMessageBox.Show(ex.Message);
                return;
            }
            streamFile.SetLength(0);
            fileOffset = 0;

            timerXmodemWait.Enabled = true;
            xmodemTimeOutCnt = 0;
            cmdWrite("5");
            ExFileType = ExFileTypeEnum.fileOFL;

            this.Invoke(new MethodInvoker(() =>
            {
                lbl_count.Text = fileOffset.ToString();
                lbl_count.Visible = true;
                btn_cancel.Visible = true;
            }));

            setComPortBusy(true);
        }

        /// <summary>
        /// Option "2" has no file transfer. The device's "File saved" line clears the busy state.
        /// </summary>
        private void btn_create_paras_Click(object sender, EventArgs e)
        {
            cmdWrite("2");
            setComPortBusy(true);
        }

        /// <summary>
        /// Sets the connection controls. While the port is open, port, baud, password and the
        /// auto/USB boxes are locked. While it is closed, port and baud follow the auto checkbox.
        /// </summary>
        private void setPortOpenedStatus(bool opened)
        {
            this.Invoke(new MethodInvoker(() =>
            {
                ckb_comm_auto.Enabled = !opened;
                ckb_comm_usb.Enabled = !opened;
                cbb_comm_port.Enabled = opened ? !opened : !ckb_comm_auto.Checked;
                cbb_comm_baud.Enabled = opened ? !opened : !ckb_comm_auto.Checked;
                cbb_comm_password.Enabled = !opened;
                // Open stays disabled when there is no port to open, even while the port is
                // closed.
                btn_comm_open.Enabled = cbb_comm_port.Items.Count > 0 ? !opened : false;
                btn_comm_close.Enabled = opened;
            }));
        }


        /// <summary>
        /// Decides the next step of the login or exit sequence, either when the wait expires or
        /// early through timerCheck. On success it advances cmdList. On failure it retries, then
        /// moves on, steps down the baud rate, tries the next port, or ends.
        /// </summary>
        private void timerCmdWait_Tick(object sender, EventArgs e)
        {
            // Later waits use 2000 ms. The 200 ms interval set by Open or Close applies only to
            // the first step.
            timerCmdWait.Interval = 2000;
            timerCmdWait.Enabled = false;
            // Outside a sequence (for example after a menu digit was sent) the tick only clears
            // the reply flags.
            if (cmdList == CmdListEnum.cmdEND0 || cmdList >= CmdListEnum.cmdEND)
            {
                rcvOK = false;
                rcvERR = false;
                return;
            }
            if (rcvOK)
            {
                cmdList++;
                if (cmdList == CmdListEnum.cmdEND0 || cmdList >= CmdListEnum.cmdEND)
                {
                    CommandWriteFinished();
                    return;
                }
                cmdTimes = 0;
                devCmdWrite(cmdList);
            }
            else
            {
                // Example with cmdTimes starting at 0: the first and second timeouts give 1 and 2
                // and resend, and the third gives 3 and takes the failure path. Starting at 2 goes
                // straight to failure on the first timeout.
                cmdTimes++;
                if (cmdTimes < 3)
                {
                    devCmdWrite(cmdList);
                    return;
                }
                else
                {
                    // Three failed password attempts restart the baud scan from the top. baudIndex
                    // is set to Count (5), the next decrement makes it 4, and the login step is
                    // retried at 115200.
                    if (cmdList == CmdListEnum.cmdPWD)
                    {
                        baudIndex = cbb_comm_baud.Items.Count;
                        cmdList = CmdListEnum.cmdLGN;
                    }
                    if (cmdList == CmdListEnum.cmdLGN)
                    {
                        if (ckb_comm_auto.Checked)
                        {
                            // Example with a non-USB port: the first login failure drops baudIndex
                            // from 4 to 3 (38400), and so on down to 0 (4800). The next failure
                            // makes it -1, and the scan moves to the next port.
                            baudIndex--;
                            // A port matching the USB IDs skips baud stepping and moves to the
                            // next port after one failed login.
                            if(baudIndex < 0 || IsUsbDevice)
                            {
                                try
                                {
                                    serialPort.DiscardInBuffer();
                                    serialPort.DiscardOutBuffer();
                                    serialPort.Close();
                                    bComPortOpened = false;
                                    setComPortBusy(false);
                                    setPortOpenedStatus(false);
                                }
                                catch
                                {
                                }

                                // The next port starts again at the highest baud (index 4). When
                                // the list is exhausted the sequence ends and CommandWriteFinished
                                // reports that the device could not be connected.
                                portIndex++;
                                baudIndex = cbb_comm_baud.Items.Count-1;
                                if (portIndex < cbb_comm_port.Items.Count)
                                {
                                    cbb_comm_port.SelectedIndex = portIndex;
                                    cbb_comm_baud.SelectedIndex = baudIndex;
                                    try
                                    {
                                        serialPort.PortName = cbb_comm_port.Text;
                                        serialPort.BaudRate = Convert.ToInt32(cbb_comm_baud.Text);
                                        serialPort.Open();
                                        string st = GetHardWareIdFromPortName(cbb_comm_port.Text);
                                        if ((st.ToUpper().Contains("VID_B0EC") && st.ToUpper().Contains("PID_9742")) || (st.ToUpper().Contains("VID_0483") && st.ToUpper().Contains("PID_5740")))
                                        {
                                            IsUsbDevice = true;
                                        }
                                        else
                                        {
                                            IsUsbDevice = false;
                                        }
                                        bComPortOpened = true;
                                        setPortOpenedStatus(true);
                                        cmdList = CmdListEnum.cmdESC;
                                        cmdTimes = 2;
                                        setComPortBusy(true);

                                        devCmdWrite(cmdList);
                                    }
                                    catch
                                    {
                                        // A port that fails to open is skipped through the same
                                        // path as a failed open in btn_comm_open_Click: rcvERR
                                        // makes timerCheck fire this tick again right away.
                                        baudIndex = 0;
                                        timerCmdWait.Enabled = true;
                                        cmdTimes = 2;
                                        rcvOK = false;
                                        rcvERR = true;
                                        cmdList = CmdListEnum.cmdLGN;
                                    }

                                }
                                else
                                {
                                    CommandWriteFinished();
                                    return;
                                }
                            }
                            else
                            {
                                // Retries the same port at the next lower baud, starting again
                                // from the single-attempt wake-up step.
                                cbb_comm_baud.SelectedIndex = baudIndex;
                                serialPort.BaudRate = Convert.ToInt32(cbb_comm_baud.Text);
                                cmdList = CmdListEnum.cmdESC;
                                cmdTimes = 2;
                                devCmdWrite(cmdList);

                            }
                        }
                        else
                        {
                            CommandWriteFinished();
                        }
                    }
                    else
                    {
                        // Failure of any other step moves on anyway. This is how the wake-up step
                        // always reaches login, and how an unanswered exit step reaches the end of
                        // the sequence and closes the port.
                        cmdList++;
                        if (cmdList == CmdListEnum.cmdEND0 || cmdList >= CmdListEnum.cmdEND)
                        {
                            CommandWriteFinished();
                        }
                        else
                        {
                            // The login step gets a single attempt. Other steps get three.
                            if (cmdList == CmdListEnum.cmdLGN)
                            {
                                cmdTimes = 2;
                            }
                            else
                            {
                                cmdTimes = 0;
                            }
                            devCmdWrite(cmdList);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Polls with a 1 ms interval so that a reply flag set on the receive thread advances the
        /// sequence right away instead of after the full wait.
        /// </summary>
        private void timerCheck_Tick(object sender, EventArgs e)
        {
            if (timerCmdWait.Enabled)
            {
                if (rcvOK || rcvERR)
                {
                    timerCmdWait_Tick(null, null);
                }
            }
        }

        /// <summary>
        /// Sets every button from the shared flags. A transfer button needs an open port, file
        /// mode, no pending command, and its option announced by the device.
        /// </summary>
        private void btnEnable()
        {
            if (!bComPortOpened)
            {
                btn1en = false;
                btn2en = false;
                btn3en = false;
                btn4en = false;
                btn5en = false;

                btn6en = false;
                btn7en = false;
            }
            this.Invoke(new MethodInvoker(() =>
            {
                btn_comm_open.Enabled = (!bComPortOpened) && (!bComPortBusy);
                btn_comm_close.Enabled = bComPortOpened && (!bComPortBusy);
                btn_import.Enabled = (bComPortOpened && bDevInFileMode) && (!bComPortBusy) && btn1en;
                btn_export_apn.Enabled = (bComPortOpened && bDevInFileMode) && (!bComPortBusy) && btn3en;
                btn_export_paras.Enabled = (bComPortOpened && bDevInFileMode) && (!bComPortBusy) && btn4en;
                btn_export_offline.Enabled = (bComPortOpened && bDevInFileMode) && (!bComPortBusy) && btn5en;
                btn_create_paras.Enabled = (bComPortOpened && bDevInFileMode) && (!bComPortBusy) && btn2en;
                btn_export_ssid.Enabled = (bComPortOpened && bDevInFileMode) && (!bComPortBusy) && btn6en;

                btn_export_rfid.Enabled = (bComPortOpened && bDevInFileMode) && (!bComPortBusy) && btn7en;
            }));
        }

        /// <summary>
        /// Every busy change goes through here so the buttons are refreshed each time.
        /// </summary>
        private void setComPortBusy(bool bsy)
        {
            bComPortBusy = bsy;

            btnEnable();
        }
        
        /// <summary>
        /// Handles whatever is waiting on the port. In import mode one byte is read as a handshake,
        /// in export mode one byte is added to the packet, and otherwise all text is read and split
        /// into lines.
        /// </summary>
        private void serialPort_DataReceived()
        {
            if (bImport)
            {
                try
                {
                    // Each handshake byte builds its reply from an empty buffer.
                    serialbuf.Clear();
                    byte[] outbuf = new byte[128];

                    // ReadByte waits for data rather than returning -1 when none is available. -1
                    // means the end of the stream.
                    int bcr = serialPort.ReadByte();
                    if (bcr == -1)
                    {
                        return;
                    }
                    byte abr = (byte)bcr;
                    xmodemTimeOutCnt = 0;
                    // NAK (0x15) asks for the block at fileOffset to be sent again, or sent for
                    // the first time.
                    if (abr == 0x15)
                    {
                        streamFile.Seek(fileOffset, SeekOrigin.Begin);
                        int cnt = streamFile.Read(outbuf, 0, 128);
                        // A short final block is padded with 0x1A up to 128 bytes. sendingCount
                        // keeps the real length.
                        for (int i = cnt; i < 128; i++)
                        {
                            outbuf[i] = 0x1A;
                        }
                        sendingCount = cnt;
                        serialbuf.Add(0x01);
                        // Example: at fileOffset 256 the block number is 3 and its complement is
                        // 252. Block numbers wrap modulo 256 through the byte cast.
                        serialbuf.Add((byte)(fileOffset / 128 + 1));
                        serialbuf.Add((byte)(255 - fileOffset / 128 - 1));
                        // The checksum is the sum of the 128 data bytes modulo 256, carried by the
                        // byte overflow.
                        byte Sum = 0;
                        for (int i = 0; i < 128; i++)
                        {
                            Sum = (byte)(Sum + outbuf[i]);
                            serialbuf.Add(outbuf[i]);
                        }
                        serialbuf.Add(Sum);

                        serialPort.Write(serialbuf.ToArray(), 0, serialbuf.Count);
                    }
                    else if (abr == 0x06)
                    {
                        // Example: a 300-byte file is sent as blocks of 128, 128 and 44 bytes.
                        // After the third ACK, fileOffset is 300, which equals fileSize, and EOT
                        // is sent.
                        fileOffset += sendingCount;
                        MethodInvoker method = new MethodInvoker(() =>
                        {
                            progressBar1.Value = (int)(fileOffset * 100 / fileSize);
                            lbl_count.Text = fileOffset.ToString() + "/" + fileSize.ToString();
                        });
                        this.Invoke(method);
                        // After the last ACK, EOT (0x04) is sent and the import ends without
                        // waiting for a reply to EOT.
                        if (fileOffset == fileSize)
                        {
                            serialbuf.Add(0x04);
                            serialPort.Write(serialbuf.ToArray(), 0, serialbuf.Count);
                            fileOffset = 0;
                            streamFile.Close();
                            bImport = false;
                            setComPortBusy(false);
                            method = new MethodInvoker(() =>
                            {
                                progressBar1.Visible = false;
                                lbl_count.Visible = false;
                                btn_cancel.Visible = false;
                                timerXmodemWait.Enabled = false;

                            });
                            this.Invoke(method);
                           
                        }
                        else
                        {
                            // Reached when fileOffset is still zero after adding sendingCount. The
                            // transfer is then cancelled with three CAN bytes.
                            if (fileOffset != 0)
                            {
                                streamFile.Seek(fileOffset, SeekOrigin.Begin);
                                int cnt = streamFile.Read(outbuf, 0, 128);
                                for (int i = cnt; i < 128; i++)
                                {
                                    outbuf[i] = 0x1A;
                                }
                                sendingCount = cnt;
                                serialbuf.Add(0x01);
                                serialbuf.Add((byte)(fileOffset / 128 + 1));
                                serialbuf.Add((byte)(255 - fileOffset / 128 - 1));
                                byte Sum = 0;
                                for (int i = 0; i < 128; i++)
                                {
                                    Sum = (byte)(Sum + outbuf[i]);
                                    serialbuf.Add(outbuf[i]);
                                }
                                serialbuf.Add(Sum);

                                serialPort.Write(serialbuf.ToArray(), 0, serialbuf.Count);

                            }
                            else
                            {
                                serialbuf.Add(0x18);
                                serialbuf.Add(0x18);
                                serialbuf.Add(0x18);
                                serialPort.Write(serialbuf.ToArray(), 0, serialbuf.Count);
                                timerXmodemWait.Enabled = false;
                                bImport = false;
                                setComPortBusy(false);
                            }
                        }

                    }
                    else if (abr == 0x18)
                    {
                        // The device cancelled with CAN (0x18), so the import ends locally without
                        // sending anything.
                        timerXmodemWait.Enabled = false;
                        bImport = false;
                        setComPortBusy(false);
                        MethodInvoker method = new MethodInvoker(() =>
                        {
                            progressBar1.Visible = false;
                            lbl_count.Visible = false;
                            btn_cancel.Visible = false;
                            timerXmodemWait.Enabled = false;
                        });
                        this.Invoke(method);
                    }
                    else
                    {
                        // Any other handshake byte aborts the import and tells the device with
                        // three CAN bytes.
                        serialbuf.Add(0x18);
                        serialbuf.Add(0x18);
                        serialbuf.Add(0x18);
                        serialPort.Write(serialbuf.ToArray(), 0, serialbuf.Count);
                        timerXmodemWait.Enabled = false;
                        bImport = false;
                        setComPortBusy(false);
                        MethodInvoker method = new MethodInvoker(() =>
                        {
                            progressBar1.Visible = false;
                            lbl_count.Visible = false;
                            btn_cancel.Visible = false;
                            timerXmodemWait.Enabled = false;
                        });
                        this.Invoke(method);
                    }
                }
                catch
                {
                }

            }
            else if (bExport)
            {
                try
                {
                    int bcr = serialPort.ReadByte();
                    if(bcr != -1)
                    {
                        byte acr = (byte)bcr;
                        xmodemTimeOutCnt = 0;
                        // A packet starts when serialbuf is empty. SOH (0x01) begins a data
                        // packet, EOT ends the export, and CAN is counted toward three.
                        if (serialbuf.Count == 0)
                        {
                            ExRepeat = false;
                            if (acr == 0x01)
                            {
                                xmodemCANcnt = 0;
                                serialbuf.Add(acr);
                                
                            }
                            else if (acr == 0x04)
                            {
                                // EOT: the last ACK is sent, then the padding counted in the last
                                // good block is cut from the file. Example: 2 blocks written (256
                                // bytes) with 40 trailing 0x1A bytes gives a 216-byte file.
                                xmodemCANcnt = 0;
                                byte[] buffcmd = Encoding.Default.GetBytes(new char[] { (char)6 });
                                serialPortWrite(System.Text.Encoding.Default.GetString(buffcmd));
                                bExport = false;
                                fileOffset = 0;
                                streamFile.SetLength(streamFile.Length - EofCnt);
                                streamFile.Close();
                                timerXmodemWait.Enabled = false;
                                MethodInvoker method = new MethodInvoker(() =>
                                {
                                    progressBar1.Visible = false;
                                    lbl_count.Visible = false;
                                    btn_cancel.Visible = false;
                                    timerXmodemWait.Enabled = false;
                                });
                                this.Invoke(method);
                                bExport = false;
                                setComPortBusy(false);
                                if (ExFileType == ExFileTypeEnum.fileAPN)
                                {
                                    AutoClosingMessageBox.Show("APN list received!");
                                }
                                else if (ExFileType == ExFileTypeEnum.fileSSID)
                                {
                                    AutoClosingMessageBox.Show("WIFI SSID list received!");
                                }
                                else if (ExFileType == ExFileTypeEnum.fileDFP)
                                {
                                    AutoClosingMessageBox.Show("Default parameters received!");
                                }
                                
                                else if (ExFileType == ExFileTypeEnum.fileOFL)
                                {
                                    AutoClosingMessageBox.Show("Offline data received!");
                                }
                                
                                else if (ExFileType == ExFileTypeEnum.fileRFID)
                                {
                                    AutoClosingMessageBox.Show("RFID list received!");
                                }
                                ExFileType = ExFileTypeEnum.fileUNK;
                            }
                            else if (acr == 0x18)
                            {
                                // Only three CANs at packet start in a row cancel. Any other
                                // leading byte resets the count.
                                xmodemCANcnt++;
                                if (xmodemCANcnt == 3)
                                {
                                    bExport = false;
                                    fileOffset = 0;
                                    if (streamFile != null)
                                    {
                                        streamFile.Close();
                                    }
                                    timerXmodemWait.Enabled = false;
                                    MethodInvoker method = new MethodInvoker(() =>
                                    {
                                        progressBar1.Visible = false;
                                        lbl_count.Visible = false;
                                        btn_cancel.Visible = false;
                                        timerXmodemWait.Enabled = false;
                                    });
                                    this.Invoke(method);
                                    setComPortBusy(false);
                                    AutoClosingMessageBox.Show("Device Canceled!");
                                    ExFileType = ExFileTypeEnum.fileUNK;
                                }
                            }
                            else
                            {
                                // An unexpected first byte is kept as if it were a header and
                                // marked as a repeat, so the packet is still counted to 132 bytes
                                // but never written.
                                serialbuf.Add(acr);
                                xmodemCANcnt = 0;
                                ExRepeat = true;
                            }
                        }
                        else if (serialbuf.Count == 1)
                        {
                            // The block number must equal the next expected one. A different
                            // number, such as a resend of a block already written, is collected
                            // and ACKed but not written again.
                            if (acr != (byte)(fileOffset / 128 + 1))
                            {
                                ExRepeat = true; //重传
                                serialbuf.Add(acr);
                            }
                            else
                            {
                                serialbuf.Add(acr);
                            }
                        }
                        else if (serialbuf.Count == 2)
                        {
                            // The complement byte is checked the same way, against 255 minus the
                            // expected block number.
                            if (acr != (byte)(255 - fileOffset / 128 - 1))
                            {
                                ExRepeat = true;//重传
                                serialbuf.Add(acr);
                            }
                            else
                            {
                                serialbuf.Add(acr);
                            }
                        }
                        else
                        {
                            serialbuf.Add(acr);
                            // 132 bytes = header byte, block number, complement, 128 data bytes
                            // and checksum.
                            if (serialbuf.Count == 132)
                            {
                                byte Sum = 0;
                                for (int i = 0; i < 128; i++)
                                {
                                    Sum += serialbuf[i + 3];
                                }
                                if (Sum == serialbuf[131])
                                {
                                    // Scans backward from the last data byte (index 130). EofCnt
                                    // is the number of 0x1A bytes before the first other byte. For
                                    // example, data ending in five 0x1A bytes gives 5.
                                    for (int i = 0; i < 128; i++)
                                    {
                                        if (serialbuf[130 - i] != 0x1A)
                                        {
                                            EofCnt = i;
                                            break;
                                        }
                                    }
                                    // Only a new block is written and counted. A repeated one is
                                    // still ACKed so the sender moves on.
                                    if (!ExRepeat)
                                    {
                                        streamFile.Write(serialbuf.ToArray(), 3, 128);
                                        fileOffset += 128;
                                    }
                                  
                                    serialbuf.Clear();
                                    byte[] buffcmd = Encoding.Default.GetBytes(new char[] { (char)0x06 });
                                    serialPortWrite(System.Text.Encoding.Default.GetString(buffcmd));
                                    MethodInvoker method = new MethodInvoker(() =>
                                    {
                                        if (fileSize != 0)
                                        {
                                            progressBar1.Value = (int)(fileOffset * 100 / fileSize);
                                            lbl_count.Text = fileOffset.ToString() + "/" + fileSize.ToString();
                                        }
                                        else
                                        {
                                            lbl_count.Text = fileOffset.ToString();
                                        }

                                        // Restarting the timer gives the next packet a full second
                                        // before a NAK is sent.
                                        timerXmodemWait.Enabled = false;
                                        timerXmodemWait.Interval = 1000;
                                        timerXmodemWait.Enabled = true;
                                    });
                                    this.Invoke(method);
                                }
                                else
                                {
                                    // On a checksum mismatch nothing is sent here. Pending input
                                    // is discarded, and the restarted timer's next tick sends a
                                    // NAK and empties serialbuf, which asks for the block again.
                                    serialPort.ReadExisting(); //防止校验出错连续发送
                                    MethodInvoker method = new MethodInvoker(() =>
                                    {
                                        timerXmodemWait.Enabled = false;
                                        timerXmodemWait.Interval = 1000;
                                        timerXmodemWait.Enabled = true;
                                    });
                                    this.Invoke(method);
                                }

                                ExRepeat = false;
                            }
                        }
                    }
                   
                }
                catch(Exception)
                {
                }
            }
            // This also runs right after an import or export ends within this call, so text that
            // follows the transfer is parsed as lines.
            if (!bImport && !bExport)
            {
                try
                {
                    // Starting from a null buffer works because string concatenation treats null
                    // as empty.
                    read_buf += serialPort.ReadExisting();
                    // Line feeds are removed, and a carriage return alone ends a line.
                    read_buf = read_buf.Replace("\n", "");
                    while (read_buf.Length != 0)
                    {
                        // Leading control and non-ASCII characters, including stray carriage
                        // returns, are dropped one at a time before a line is cut.
                        if(read_buf[0] < 0x20 || read_buf[0] > 0x7F)
                        {
                            read_buf = read_buf.Substring(1);
                            continue;
                        }

                        read_buf = read_buf.TrimStart('\r');
                    
                        // Example: "OK\rPress" sends "OK" to lineReceived and keeps "Press" until
                        // its carriage return arrives.
                        int end = read_buf.IndexOf("\r");

                        if (end == -1)
                        {
                            break;
                        }
                        string result = read_buf.Substring(0, end);

                        lineReceived(result);

                        read_buf = read_buf.Substring(end + 1);
                    }
                }
                catch (Exception ex)
                {
                    AutoClosingMessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Matches one device line against known texts in order, and the first match wins. It
        /// updates the reply flags, file mode, menu flags and transfer state, then appends the line
        /// to the log in red, blue or black.
        /// </summary>
        private void lineReceived(string rcv)
        {
            if (rcv == null || rcv.Length == 0)
            {
                return;
            }
            // During the wake-up step replies are ignored, so that step never succeeds and always
            // times out into the login step.
            if (cmdList == CmdListEnum.cmdESC)
            {
                return;
            }

            // The password prompt is the expected reply to the login step, and "in file mode" is
            // the expected reply to the password.
            if (rcv.Contains("Please input password"))
            {
                rcvOK = true;
            }
            else if (rcv.Contains("Password error"))
            {
                rcvERR = true;
            }
            else if (rcv.Contains("in file mode"))
            {
                bDevInFileMode = true;
                rcvOK = true;
            }
            else if (rcv.Contains("in normal mode"))
            {
                // During the exit step "in normal mode" confirms the exit. At any other time it
                // means the device refused file mode, and the port is closed on the spot.
                bDevInFileMode = false;
                if (cmdList == CmdListEnum.cmdEXT)
                {
                    bDevInFileMode = false;
                    rcvOK = true;
                }
                else
                {
                    try
                    {
                        serialPort.DiscardInBuffer();
                        serialPort.DiscardOutBuffer();
                        serialPort.Close();
                    }
                    catch
                    {
                    }
                    bComPortOpened = false;
                    timerCmdWait.Enabled = false;
                    setComPortBusy(false);
                    setPortOpenedStatus(bComPortOpened);
                    if (bPwdErr)
                    {
                        AutoClosingMessageBox.Show("Passwrd error!");
                    }
                }
                
                
            }
            else if (rcv.Contains("File saved"))
            {
                // Reply to option "2". Clearing busy re-enables the buttons.
                AutoClosingMessageBox.Show("Default file saved!");
                setComPortBusy(false);
            }
            else if (rcv.Contains("File error"))
            {
                if (streamFile != null)
                {
                    streamFile.Close();
                }
                AutoClosingMessageBox.Show("File Error!");
            }
            else if (rcv.Contains("No APN file"))
            {
                // Each "No ... file" reply ends a pending export with the same cleanup: stop the
                // timer, hide progress, close the stream and clear busy.
                bExport = false;
                fileOffset = 0;
                if (streamFile != null)
                {
                    streamFile.Close();
                }
                timerXmodemWait.Enabled = false;
                MethodInvoker method = new MethodInvoker(() =>
                {
                    progressBar1.Visible = false;
                    lbl_count.Visible = false;
                    btn_cancel.Visible = false;
                    timerXmodemWait.Enabled = false;
                });
                this.Invoke(method);
                setComPortBusy(false);
                ExFileType = ExFileTypeEnum.fileUNK;
                AutoClosingMessageBox.Show("No APN file!");
            }
            else if (rcv.Contains("No default file"))
            {
                bExport = false;
                fileOffset = 0;
                if (streamFile != null)
                {
                    streamFile.Close();
                }
                timerXmodemWait.Enabled = false;
                MethodInvoker method = new MethodInvoker(() =>
                {
                    progressBar1.Visible = false;
                    lbl_count.Visible = false;
                    btn_cancel.Visible = false;
                    timerXmodemWait.Enabled = false;
                });
                this.Invoke(method);
                setComPortBusy(false);
                ExFileType = ExFileTypeEnum.fileUNK;
                AutoClosingMessageBox.Show("No default file!");
            }
            else if (rcv.Contains("No offline data"))
            {
                bExport = false;
                fileOffset = 0;
                if (streamFile != null)
                {
                    streamFile.Close();
                }
                timerXmodemWait.Enabled = false;
                MethodInvoker method = new MethodInvoker(() =>
                {
                    progressBar1.Visible = false;
                    lbl_count.Visible = false;
                    btn_cancel.Visible = false;
                    timerXmodemWait.Enabled = false;
                });
                this.Invoke(method);
                setComPortBusy(false);
                ExFileType = ExFileTypeEnum.fileUNK;
                AutoClosingMessageBox.Show("No offline data!");
            }

            else if (rcv.Contains("No WIFI SSID file"))
            {
                bExport = false;
                fileOffset = 0;
                if (streamFile != null)
                {
                    streamFile.Close();
                }
                timerXmodemWait.Enabled = false;
                MethodInvoker method = new MethodInvoker(() =>
                {
                    progressBar1.Visible = false;
                    lbl_count.Visible = false;
                    btn_cancel.Visible = false;
                    timerXmodemWait.Enabled = false;
                });
                this.Invoke(method);
                setComPortBusy(false);
                ExFileType = ExFileTypeEnum.fileUNK;
                AutoClosingMessageBox.Show("No WIFI SSID file!");
            }

            else if (rcv.Contains("No RFID list file"))
            {
                bExport = false;
                fileOffset = 0;
                if (streamFile != null)
                {
                    streamFile.Close();
                }
                timerXmodemWait.Enabled = false;
                MethodInvoker method = new MethodInvoker(() =>
                {
                    progressBar1.Visible = false;
                    lbl_count.Visible = false;
                    btn_cancel.Visible = false;
                    timerXmodemWait.Enabled = false;
                });
                this.Invoke(method);
                setComPortBusy(false);
                ExFileType = ExFileTypeEnum.fileUNK;
                AutoClosingMessageBox.Show("No RFID list file!");
            }

            else if (rcv.Contains("File received"))
            {
                if (streamFile != null)
                {
                    streamFile.Close();
                }
                AutoClosingMessageBox.Show("File send finished");
            }
            else if (rcv.Contains("Firmware Error"))
            {
                if (streamFile != null)
                {
                    streamFile.Close();
                }
                AutoClosingMessageBox.Show("Firmware Error!");
            }
            else if (rcv.Contains("Default File Error"))
            {
                if (streamFile != null)
                {
                    streamFile.Close();
                }
                AutoClosingMessageBox.Show("Default File Error!");
            }
            else if (rcv.Contains("Dvc rst"))
            {
                try
                {
                    serialPort.DiscardInBuffer();
                    serialPort.DiscardOutBuffer();
                    serialPort.Close();
                }
                catch
                {

                }
                bComPortOpened = false;
                timerCmdWait.Enabled = false;
                setComPortBusy(false);
                setPortOpenedStatus(bComPortOpened);
            }
            else if (rcv.Contains("Pls import file"))
            {
                // From here on, received bytes are read as import handshake bytes, starting with
                // the device's NAK.
                bImport = true;
            }
            else if (rcv.Contains("File size:"))
            {
                // "File size:" is ten characters, so the rest of the line is the size. For
                // example, "File size:2048" gives 2048, which enables percentage progress for the
                // coming export.
                fileSize = Convert.ToInt64(rcv.Substring(10));
            }
            else if (rcv.Contains("Pls receive file"))
            {
                // Switches to export mode and sends the first NAK, which asks the device to start
                // sending blocks. Progress is shown only if a size was reported.
                bExport = true;
                byte[] buffcmd = Encoding.Default.GetBytes(new char[] { (char)0x15 });
                serialPortWrite(System.Text.Encoding.Default.GetString(buffcmd));
                timerXmodemWait.Enabled = true;
                xmodemTimeOutCnt = 0;
                serialbuf.Clear();
                MethodInvoker method = new MethodInvoker(() =>
                {
                    if (fileSize != 0)
                    {
                        progressBar1.Value = 0;
                        progressBar1.Visible = true;
                        lbl_count.Text = fileOffset.ToString() + "/" + fileSize.ToString();
                        lbl_count.Visible = true;
                        btn_cancel.Visible = true;
                    }
                });
                this.Invoke(method);
            }
            else if (rcv.Contains("Press \"1\""))
            {
                // The menu reappears after an operation, so any stream still open is closed before
                // option 1 is offered again.
                if (streamFile != null)
                {
                    streamFile.Close();
                }
                btn1en = true;
                setComPortBusy(false);
            }
            else if (rcv.Contains("Press \"2\""))
            {
                btn2en = true;
                setComPortBusy(false);
            }
            else if (rcv.Contains("Press \"3\""))
            {
                btn3en = true;
                setComPortBusy(false);
            }
            else if (rcv.Contains("Press \"4\""))
            {
                btn4en = true;
                setComPortBusy(false);
            }
            else if (rcv.Contains("Press \"5\""))
            {
                btn5en = true;
                setComPortBusy(false);
            }
            else if (rcv.Contains("Press \"6\""))
            {
                btn6en = true;
                setComPortBusy(false);
            }
            else if (rcv.Contains("Press \"7\""))
            {
                btn7en = true;
                setComPortBusy(false);
            }

            // Logging runs on the UI thread. Lines containing "Press " also set file mode, so a
            // menu shown at any time keeps the transfer buttons usable.
            richTextBox1.Invoke(new MethodInvoker(() =>
            {
                if (rcv.Contains("Password error"))
                {
                    bPwdErr = true;
                    richTextBox1.SelectionColor = System.Drawing.Color.Red;
                }
                else if (rcv.Contains("Press "))
                {
                    bDevInFileMode = true; //保险起见
                    richTextBox1.SelectionColor = System.Drawing.Color.Blue;
                }
                else
                {
                    richTextBox1.SelectionColor = System.Drawing.Color.Black;
                }
                richTextBox1.AppendText("\r\n");
                richTextBox1.AppendText(rcv);
                richTextBox1.Select(richTextBox1.Text.Length, 0);//设置当前光标位置  
            }));
        }

        /// <summary>
        /// Finds the hardware ID of a port by walking present devices from the USB enumerator with
        /// SetupAPI. It returns an empty string when the device list cannot be opened or an
        /// exception occurs.
        /// </summary>
        private string GetHardWareIdFromPortName(string portName)
        {
            Guid guid = Guid.Empty;
            string busType = "USB";
            try
            {
                // A null class GUID with DIGCF_ALLCLASSES covers every class. The "USB" enumerator
                // limits the walk to USB devices, so a port that is not on USB cannot yield a USB
                // hardware ID.
                IntPtr handleToDevice = HardWareOperation.SetupDiGetClassDevs(ref guid, busType, IntPtr.Zero, 0x02u | 0x04u /*DIGCF_PRESENT | DIGCF_ALLCLASSES*/);
                if (handleToDevice.ToInt32() == -1)
                {
                    throw new Exception("There is no device.");
                }
                HardWareOperation.SP_DEVINFO_DATA spDevice = new HardWareOperation.SP_DEVINFO_DATA();
                // Matches the native SP_DEVINFO_DATA size: 4-byte size, 16-byte GUID, 4-byte
                // instance and one pointer. That is 28 bytes in a 32-bit process and 32 in a
                // 64-bit one.
                spDevice.cbSize = 24 + Marshal.SizeOf(typeof(IntPtr));
                spDevice.devInst = 0;
                spDevice.classGuid = Guid.Empty;
                spDevice.reserved = (System.UIntPtr)0;
                uint index;
                StringBuilder strBuilder = new StringBuilder(1000);
                for (index = 0; HardWareOperation.SetupDiEnumDeviceInfo(handleToDevice, index, spDevice); index++)
                {
                    HardWareOperation.SetupDiGetDeviceRegistryProperty(handleToDevice, spDevice,
                        HardWareOperation.SPDRP.CLASS,
                        0, strBuilder, (uint)strBuilder.Capacity, IntPtr.Zero);
                    // Only devices in the "ports" class are considered.
                    if(strBuilder.ToString().ToLower() !="ports")
                    {
                        continue;
                    }
                    HardWareOperation.SetupDiGetDeviceRegistryProperty(handleToDevice, spDevice,
                        HardWareOperation.SPDRP.FRIENDLYNAME,
                        0, strBuilder, (uint)strBuilder.Capacity, IntPtr.Zero);
                    // The friendly name must contain the port in parentheses, for example "(com3)"
                    // compared in lowercase.
                    if (!strBuilder.ToString().ToLower().Contains("(" + portName.ToLower() + ")"))
                    {
                        continue;
                    }
                    // The hardware ID replaces the buffer contents and is returned to callers,
                    // which look for the VID and PID substrings in it.
                    HardWareOperation.SetupDiGetDeviceRegistryProperty(handleToDevice, spDevice,
                     HardWareOperation.SPDRP.HARDWAREID,
                     0, strBuilder, (uint)strBuilder.Capacity, IntPtr.Zero);
                    break;
                }
                HardWareOperation.SetupDiDestroyDeviceInfoList(handleToDevice);
                return strBuilder.ToString();
            }
            catch (Exception ex)
            {
                AutoClosingMessageBox.Show(ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Runs every second during a transfer or a pending menu command. Ten ticks with no
        /// transfer byte cancel everything. During export each earlier silent tick sends a NAK to
        /// ask for the packet again.
        /// </summary>
        private void timerXmodemWait_Tick(object sender, EventArgs e)
        {
            // With nothing in progress the tick does nothing, although the timer itself keeps
            // running.
            if (!bImport && !bExport && !bComPortBusy)
            {
                return;
            }
            xmodemTimeOutCnt++;
            // Ten one-second ticks without a received byte end the operation with three CAN bytes,
            // close the file and reset the UI.
            if (xmodemTimeOutCnt == 10)//单工接收
            {
                byte[] buffrsp = Encoding.Default.GetBytes(new char[] { (char)0x18, (char)0x18, (char)0x18 });
                serialPortWrite(System.Text.Encoding.Default.GetString(buffrsp));

                serialbuf.Clear();
                if (streamFile != null)
                {
                    streamFile.Close();
                }

                fileOffset = 0;
                AutoClosingMessageBox.Show("Device Time Out!");
                bImport = false;
                bExport = false;
                setComPortBusy(false);
                MethodInvoker method = new MethodInvoker(() =>
                {
                    progressBar1.Visible = false;
                    lbl_count.Visible = false;
                    btn_cancel.Visible = false;
                });
                this.Invoke(method);

                timerXmodemWait.Enabled = false;
            }
            else
            {
                // During export a silent second discards partial input and the half-built packet,
                // then sends a NAK so the device resends the current block.
                if (bExport)
                {
                    byte[] buffrsp = Encoding.Default.GetBytes(new char[] { (char)0x15 });
                    serialPort.ReadExisting();
                    serialPortWrite(System.Text.Encoding.Default.GetString(buffrsp));
                    serialbuf.Clear();
                }
            }

        }
        /// <summary>
        /// Same export flow as the APN list, using option "6" and the WIFI SSID message.
        /// </summary>
        private void btn_export_ssid_Click(object sender, EventArgs e)
        {
            string filePath;
            fileSize = 0;
            if (saveFileDialog.ShowDialog() == DialogResult.Cancel)
            {
                return;
            }
            filePath = saveFileDialog.FileName;
            try
            {
                streamFile = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Write);
            }
            catch (Exception ex)
            {
                AutoClosingMessageBox.Show(ex.Message);
                return;
            }
            streamFile.SetLength(0);
            fileOffset = 0;

            timerXmodemWait.Enabled = true;
            xmodemTimeOutCnt = 0;
            cmdWrite("6");
            ExFileType = ExFileTypeEnum.fileSSID;

            this.Invoke(new MethodInvoker(() =>
            {
                lbl_count.Text = fileOffset.ToString();
                lbl_count.Visible = true;
                btn_cancel.Visible = true;
            }));
            setComPortBusy(true);
        }

        /// <summary>
        /// Acts only once a transfer mode is active. It sends three CAN bytes, closes the file and
        /// resets the transfer state and UI.
        /// </summary>
        private void btn_cancel_Click(object sender, EventArgs e)
        {
            if (bImport || bExport)
            {
                byte[] buffrsp = Encoding.Default.GetBytes(new char[] { (char)0x18,(char)0x18,(char)0x18 });
                serialPortWrite(System.Text.Encoding.Default.GetString(buffrsp));

                serialbuf.Clear();
                if (streamFile != null)
                {
                    streamFile.Close();
                }
                
                fileOffset = 0;
                bImport = false;
                bExport = false;
                setComPortBusy(false);
                MethodInvoker method = new MethodInvoker(() =>
                {
                    progressBar1.Visible = false;
                    lbl_count.Visible = false;
                    btn_cancel.Visible = false;
                });
                this.Invoke(method);
                
                timerXmodemWait.Enabled = false;
            }
        }

        /// <summary>
        /// Same export flow as the APN list, using option "7" and the RFID message.
        /// </summary>
        private void btn_export_rfid_Click(object sender, EventArgs e)
        {
            string filePath;
            fileSize = 0;
            if (saveFileDialog.ShowDialog() == DialogResult.Cancel)
            {
                return;
            }
            filePath = saveFileDialog.FileName;
            try
            {
                streamFile = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Write);
            }
            catch (Exception ex)
            {
                AutoClosingMessageBox.Show(ex.Message);
                return;
            }
            streamFile.SetLength(0);
            fileOffset = 0;

            timerXmodemWait.Enabled = true;
            xmodemTimeOutCnt = 0;
            cmdWrite("7");
            ExFileType = ExFileTypeEnum.fileRFID;

            this.Invoke(new MethodInvoker(() =>
            {
                lbl_count.Text = fileOffset.ToString();
                lbl_count.Visible = true;
                btn_cancel.Visible = true;
            }));

            setComPortBusy(true);
        }

        /// <summary>
        /// Swallowing every key makes the log box read-only for typing while keeping text
        /// selectable.
        /// </summary>
        private void richTextBox1_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        private void richTextBox1_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Polls the port for the whole life of the form. It calls serialPort_DataReceived only
        /// while the port is open and has bytes waiting, and ignores any exception so the loop
        /// keeps running.
        /// </summary>
        private void serialPort_ReceivedDo()
        {
            while (true)
            {
                try
                {
                    if (!serialPort.IsOpen)
                    {
                        continue;
                    }
                    if (serialPort.BytesToRead == 0)
                    {
                        continue;
                    }
                    serialPort_DataReceived();
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion
    }
}
