/*
 * Handles the window side of a TCP server: the log, the client list and a two-stage packet
 * pipeline. OnDataReceived appends each client's bytes to its own buffer and signals autoEvent.
 * NormalizeThePackets then wakes, moves 1024-byte chunks from every buffer into FullPacketList and
 * signals autoEvent2. ProcessReceivedData wakes on that, maps each chunk onto PACKET_DATA and
 * times ping answers. Updates from other threads reach the controls through BeginInvoke, and both
 * worker loops test ServerIsExiting, which OnFormClosed sets, on each pass.
 */
using System;
using System.IO;
using System.Net;
using System.Windows.Forms;
using Microsoft.Win32;

namespace sat_ecf
{
    public partial class Gerenciador : Form
    {
        // comboBox1 lists PDVs 1..qtSat: choosing one lists its sales.
        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Indexes start at 0 and PDV numbers at 1, so the first entry selects PDV 1; the sales
            // list is then refreshed through btnLocalizar_Click.
            vlRBPDV = comboBox1.SelectedIndex + 1;
            btnLocalizar_Click(sender, e);
        }

        private void comboBox1_SelectedValueChanged(object sender, EventArgs e)
        {
        }

        // Closing the window stops its timer, the TCP server and the packet threads.
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The timer stops first, and ServerIsExiting is set before KillTheServer, so the
            // worker loops see the flag on their next pass.
            Tempo.Enabled = false;
            ServerIsExiting = true;
            KillTheServer();
            base.OnFormClosed(e);
        }

        // The HTML log needs Internet Explorer 9 or later; without it the log goes to textBox2.
        private bool BrowserVersion()
        {
            try
            {
                using (RegistryKey ie = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Internet Explorer"))
                {
                    // svcVersion is preferred, with Version as the fallback. A missing key or
                    // value gives "", which fails TryParse and returns false; "11.0.9600" gives
                    // 11, which passes.
                    string versao = Convert.ToString(ie?.GetValue("svcVersion") ?? ie?.GetValue("Version"));
                    return int.TryParse(versao.Split('.')[0], out int maior) && maior >= 9;
                }
            }
            catch
            {
                return false;
            }
        }

        // The program must run from the folder that holds its database settings.
        private void CheckOnApplicationDirectory()
        {
            if (File.Exists(Application.StartupPath + "\\DBPdv1.ini"))
                OnCommunications("Pasta do programa: " + Application.StartupPath, INK.CLR_BLACK);
            else
                OnCommunications("Pasta do programa sem DBPdv1.ini: " + Application.StartupPath, INK.CLR_RED);
        }

        private void OnCommunications(string str, INK color)
        {
            try
            {
                if (InvokeRequired)
                {
                    // Calls from other threads are posted to the UI thread without waiting, so
                    // logging does not block the caller.
                    BeginInvoke(new OnCommunicationsDelegate(OnCommunications), str, color);
                    return;
                }
                string linha = GeneralFunction.GetDateTimeFormatted + " " + str;
                // The HTML view is used only when ValidBrowser is set and its document exists. The
                // line is HTML-encoded, and the CSS color is color.ToString() minus its first four
                // characters.
                if (ValidBrowser && CommunicationsDisplay.Document != null)
                    CommunicationsDisplay.Document.Write("<div style='color:" + color.ToString().Substring(4) + "'>" + WebUtility.HtmlEncode(linha) + "</div>");
                else
                    textBox2.AppendText(linha + Environment.NewLine);
            }
            catch
            {
            }
        }

        private void NewClientConnected(int ConnectionID)
        {
            string ip = "";
            try
            {
                // The socket table is shared with the server threads, so it is read under its own
                // lock. If the lookup or BeginInvoke throws, ip stays "" and the connection is
                // still logged below.
                lock (svr.workerSockets) ip = svr.workerSockets[ConnectionID].UserSocket.RemoteEndPoint.ToString();
                BeginInvoke(new SetNewConnectionDataDelegate(SetNewConnectionData_FromThread), ConnectionID);
            }
            catch
            {
            }
            OnCommunications(string.Format("Cliente {0} conectado ({1})", ConnectionID, ip), INK.CLR_BLUE);
        }

        private void SetNewConnectionData_FromThread(int clientNumber)
        {
            ListViewItem item = listView1.Items.Add(clientNumber.ToString(), "", 0);
            // These five subitems follow the item's own text, so indexes 0 to 5 exist: 3 holds the
            // client number, and 5 receives the ping time from UpdateThePingTimeFromThread.
            item.SubItems.AddRange(new[] { "", "", clientNumber.ToString(), "", "" });
        }

        private void ClientDisconnect(int clientNumber)
        {
            OnCommunications(string.Format("Cliente {0} desconectado", clientNumber), INK.CLR_PURPLE);
            try
            {
                CleanupDeadClient(clientNumber);
            }
            catch
            {
            }
        }

        private void SendMessageOfClientDisconnect(int clientId)
        {
            OnCommunications(string.Format("Cliente {0} sem resposta: conexão encerrada", clientId), INK.CLR_PURPLE);
        }

        private void OnDataReceived(int clientNumber, byte[] message, int messageSize)
        {
            try
            {
                // A buffer for a client is created on that client's first data.
                // NormalizeThePackets holds this same lock while draining, so appends and cuts
                // cannot interleave.
                lock (dClientRawPacketList)
                {
                    if (!dClientRawPacketList.ContainsKey(clientNumber))
                        dClientRawPacketList.Add(clientNumber, new MotherOfRawPackets(clientNumber));
                    dClientRawPacketList[clientNumber].AddToList(message, messageSize);
                }
                autoEvent.Set();
            }
            catch
            {
            }
        }

        // Cuts each client's bytes into 1024-byte packets and queues them for ProcessReceivedData.
        private void NormalizeThePackets()
        {
            while (!ServerIsExiting)
            {
                try
                {
                    // Blocks until OnDataReceived signals, then reads each client's buffer until
                    // GetTopItem returns null.
                    autoEvent.WaitOne();
                    lock (dClientRawPacketList)
                    {
                        foreach (MotherOfRawPackets lista in dClientRawPacketList.Values)
                            for (byte[] pacote = lista.GetTopItem(1024); pacote != null; pacote = lista.GetTopItem(1024))
                                lock (FullPacketList) FullPacketList.Enqueue(new FullPacket(lista.iListClientID, pacote));
                    }
                    autoEvent2.Set();
                }
                catch
                {
                    // Any exception ends this thread for good.
                    return;
                }
            }
        }

        // Answers to the pings give the client's ping time; other packets are only logged.
        private void ProcessReceivedData()
        {
            while (!ServerIsExiting)
            {
                try
                {
                    autoEvent2.WaitOne();
                    while (FullPacketList.Count > 0)
                    {
                        FullPacket recebido;
                        lock (FullPacketList) recebido = FullPacketList.Dequeue();
                        // Each chunk is 1024 bytes, the marshalled size of PACKET_DATA, and is
                        // mapped onto it field by field.
                        PACKET_DATA pacote = (PACKET_DATA)PACKET_FUNCTIONS.ByteArrayToStructure(recebido.ThePacket, typeof(PACKET_DATA));
                        if (pacote.Packet_Type == (ushort)PACKET_FUNCTIONS.PACKET_TYPE.PING_PONG && pacote.Data_Type == (ushort)PACKET_FUNCTIONS.PING_TYPE.PingResponse)
                        {
                            long ms;
                            // StopTheClock on the sender's ping timer gives the elapsed
                            // milliseconds, read under the same lock as in NewClientConnected.
                            lock (svr.workerSockets) ms = svr.workerSockets[recebido.iFromClient].PingStatClass.StopTheClock();
                            BeginInvoke(new UpdateThePingTimeFromThreadDelegate(UpdateThePingTimeFromThread), recebido.iFromClient, ms);
                            OnCommunications(string.Format("Cliente {0} respondeu ao ping em {1} ms", recebido.iFromClient, ms), INK.CLR_GREEN);
                        }
                        else
                            OnCommunications(string.Format("Cliente {0} enviou pacote tipo {1}", recebido.iFromClient, pacote.Packet_Type), INK.CLR_GREEN);
                    }
                }
                catch
                {
                    // Other errors are swallowed and the loop waits again; only a closing server
                    // or a null autoEvent2 ends the thread.
                    if (ServerIsExiting || autoEvent2 == null) return;
                }
            }
        }

        private void UpdateThePingTimeFromThread(int clientNumber, long elapsedTimeInMilliseconds)
        {
            // Skipped when no item carries this client's key; otherwise SubItems[5] is the last
            // column that SetNewConnectionData_FromThread created.
            if (listView1.Items.ContainsKey(clientNumber.ToString()))
                listView1.Items[clientNumber.ToString()].SubItems[5].Text = elapsedTimeInMilliseconds + " ms";
        }
    }
}
