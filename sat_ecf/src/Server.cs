/*
 * Serves PDV clients over TCP on every IPv4 address of the given port and reports their traffic
 * through three events, which fire on background threads, not the caller's. Each accepted socket
 * is wrapped in a UserSock and stored before OnClientConnect fires and its receive thread starts.
 * OnReceiveData gets raw chunks with no framing; MotherOfRawPackets can collect them and cut out
 * packets of a known size. Stop closes every socket, and that makes the accept and receive threads
 * end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace sat_ecf
{
    /// <summary>
    /// TCP server for the PDV clients: one background thread accepts, one per client receives. Each
    /// client gets a number from 1 up; its socket stays in workerSockets until the window removes it.
    /// </summary>
    public class Server
    {
        public delegate void ReceiveDataCallback(int clientNumber, byte[] message, int messageSize);
        public delegate void ClientConnectCallback(int clientNumber);
        public delegate void ClientDisconnectCallback(int clientNumber);

        public event ReceiveDataCallback OnReceiveData;
        public event ClientConnectCallback OnClientConnect;
        public event ClientDisconnectCallback OnClientDisconnect;

        /// <summary>
        /// Every access in Server locks this dictionary, because the accept thread adds entries
        /// while SendMessage and Stop read or clear it.
        /// </summary>
        public Dictionary<int, UserSock> workerSockets = new Dictionary<int, UserSock>();
        private Socket mainSocket = null;
        /// <summary>
        /// Stop never resets this, so after Stop and a new Listen the numbering carries on instead
        /// of starting again at 1.
        /// </summary>
        private int ultimoCliente = 0;

        public bool IsListening { get { return mainSocket != null; } }

        public void Listen(int port)
        {
            Socket escuta = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            escuta.Bind(new IPEndPoint(IPAddress.Any, port));
            escuta.Listen(100);
            mainSocket = escuta;
            new Thread(() => Aceita(escuta)) { IsBackground = true }.Start();
        }

        private void Aceita(Socket escuta)
        {
            while (true)
            {
                UserSock cliente;
                try
                {
                    cliente = new UserSock(escuta.Accept());
                }
                catch
                {
                    // Accept throws once Stop closes the listening socket, and that is how this
                    // loop ends.
                    return;
                }
                lock (workerSockets)
                {
                    cliente.iClientID = ++ultimoCliente;
                    workerSockets.Add(cliente.iClientID, cliente);
                }
                // Raised on the accept thread, outside the lock and before the receive thread
                // starts, so no data event for this client can come first.
                OnClientConnect?.Invoke(cliente.iClientID);
                new Thread(() => Recebe(cliente)) { IsBackground = true }.Start();
            }
        }

        private void Recebe(UserSock cliente)
        {
            // This one buffer is reused by every Receive of this client, so a handler keeps only a
            // copy of the first messageSize bytes, because the next read overwrites them.
            byte[] buffer = new byte[1024];
            int lidos;
            do
            {
                // Zero means the peer closed. An error, including Stop closing the socket, counts
                // as zero, so either case ends the loop and raises OnClientDisconnect.
                try { lidos = cliente.UserSocket.Receive(buffer); } catch { lidos = 0; }
                if (lidos > 0)
                {
                    cliente.dTimer = DateTime.Now;
                    OnReceiveData?.Invoke(cliente.iClientID, buffer, lidos);
                }
            } while (lidos > 0);
            OnClientDisconnect?.Invoke(cliente.iClientID);
        }

        public void SendMessage(int clientNumber, byte[] message)
        {
            UserSock cliente;
            // An unknown or already cleared number throws KeyNotFoundException; Send runs outside
            // the lock.
            lock (workerSockets) cliente = workerSockets[clientNumber];
            cliente.UserSocket.Send(message);
        }

        public void Stop()
        {
            try { mainSocket?.Close(); } catch { }
            mainSocket = null;
            lock (workerSockets)
            {
                foreach (UserSock cliente in workerSockets.Values)
                    try { cliente.UserSocket.Close(); } catch { }
                workerSockets.Clear();
            }
        }
    }

    /// <summary>A connected client: its socket, the time of its last data, and its ping clock.</summary>
    public class UserSock
    {
        public int iClientID;
        public Socket UserSocket;
        public DateTime dTimer = DateTime.Now;
        public PingStatClass PingStatClass = new PingStatClass();

        public UserSock(Socket socket)
        {
            UserSocket = socket;
        }
    }

    public class PingStatClass
    {
        private Stopwatch relogio = new Stopwatch();

        public void StartTheClock() { relogio.Restart(); }

        public long StopTheClock()
        {
            relogio.Stop();
            // Gives the milliseconds since the last StartTheClock, or 0 if the clock was never
            // started.
            return relogio.ElapsedMilliseconds;
        }
    }

    /// <summary>The bytes received from one client that do not yet make up a whole packet.</summary>
    public class MotherOfRawPackets
    {
        public int iListClientID;
        private List<byte> bytes = new List<byte>();

        public MotherOfRawPackets(int iClientId)
        {
            iListClientID = iClientId;
        }

        public void AddToList(byte[] data, int size)
        {
            // Copies only the first size bytes, so the caller's buffer can be reused at once.
            lock (bytes) bytes.AddRange(data.Take(size));
        }

        public void ClearList()
        {
            lock (bytes) bytes.Clear();
        }

        /// <summary>Takes the first packet of the given size out of the list, or returns null.</summary>
        public byte[] GetTopItem(int tamanho)
        {
            lock (bytes)
            {
                // With 10 bytes held and tamanho 4, bytes 0-3 are returned and 6 remain; with only
                // 3 held, the result is null and nothing is removed.
                if (bytes.Count < tamanho) return null;
                byte[] pacote = bytes.GetRange(0, tamanho).ToArray();
                bytes.RemoveRange(0, tamanho);
                return pacote;
            }
        }
    }

    public class FullPacket
    {
        public int iFromClient;
        public byte[] ThePacket;

        public FullPacket(int iFromClient, byte[] ThePacket)
        {
            this.iFromClient = iFromClient;
            this.ThePacket = ThePacket;
        }
    }

    public static class GeneralFunction
    {
        /// <summary>
        /// The '/' and ':' in this format are replaced by the current culture's date and time
        /// separators.
        /// </summary>
        public static string GetDateTimeFormatted { get { return DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"); } }
    }
}
