// Stand-in for System.IO.Ports.SerialPort: under Mono it cannot open a pseudo-terminal (modem ioctls)
// and never raises DataReceived. Only the members the repository's callers use (Funcoes
// BalancaContinuo and Mensagem, PAF_Posto Serial, a field in ECF_Padrao). Compiled as source into
// each project that uses it, so it takes the place of System.dll's type (warning CS0436 is
// silenced); internal, so it never leaks.
// Port names: "COMn" opens the path in the environment variable PAF_COMn (e.g. PAF_COM3=/tmp/balanca,
// a pseudo-terminal of a device stand-in), else /dev/ttyS(n-1); any other name is opened as a path.
// libc open(O_RDWR|O_NOCTTY|O_NONBLOCK), raw mode at BaudRate, pending input flushed, no modem
// ioctls. A reader thread polls and reads into a buffer and raises DataReceived (its argument is
// null); Close stops that thread before the descriptor is closed.
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace System.IO.Ports
{
    internal class SerialPort
    {
        public string PortName = "COM1";
        public int BaudRate = 9600;
        public Parity Parity = Parity.None;
        public StopBits StopBits = StopBits.One;
        public int DataBits = 8;
        public Handshake Handshake = Handshake.None;
        public bool DtrEnable;
        public bool RtsEnable;
        public int ReadTimeout = -1;
        public int WriteTimeout = -1;
        public Encoding Encoding = Encoding.ASCII;

        public event SerialDataReceivedEventHandler DataReceived;

        private int fd = -1;
        private volatile bool lendo;
        private Thread leitor;
        private readonly MemoryStream recebido = new MemoryStream();

        [StructLayout(LayoutKind.Sequential)]
        private struct pollfd { public int fd; public short events; public short revents; }

        [DllImport("libc", SetLastError = true)] private static extern int open(string path, int flags);
        [DllImport("libc")] private static extern int close(int fd);
        [DllImport("libc")] private static extern IntPtr read(int fd, byte[] buf, IntPtr count);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr write(int fd, byte[] buf, IntPtr count);
        [DllImport("libc")] private static extern int poll(ref pollfd fds, UIntPtr nfds, int timeout);
        [DllImport("libc")] private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")] private static extern void cfmakeraw(byte[] termios);
        [DllImport("libc")] private static extern int cfsetspeed(byte[] termios, uint speed);
        [DllImport("libc")] private static extern int tcsetattr(int fd, int acao, byte[] termios);
        [DllImport("libc")] private static extern int tcflush(int fd, int fila);

        public bool IsOpen { get { return fd >= 0; } }

        public int BytesToRead { get { lock (recebido) return (int)recebido.Length; } }

        public void Open()
        {
            if (IsOpen) throw new InvalidOperationException("A porta já está aberta.");
            string caminho = PortName;
            int n;
            if (PortName.StartsWith("COM", StringComparison.OrdinalIgnoreCase) && int.TryParse(PortName.Substring(3), out n))
                caminho = Environment.GetEnvironmentVariable("PAF_COM" + n) ?? "/dev/ttyS" + (n - 1);
            int aberto = open(caminho, 2 | 0x100 | 0x800);
            if (aberto < 0) throw new IOException("Não foi possível abrir " + PortName + " (" + caminho + "), errno " + Marshal.GetLastWin32Error());
            byte[] termios = new byte[256];
            if (tcgetattr(aberto, termios) == 0)
            {
                cfmakeraw(termios);
                cfsetspeed(termios, (uint)BaudRate);
                tcsetattr(aberto, 0, termios);
            }
            tcflush(aberto, 0);
            recebido.SetLength(0);
            fd = aberto;
            lendo = true;
            leitor = new Thread(Ler) { IsBackground = true, Name = "SerialPort " + PortName };
            leitor.Start();
        }

        public void Close()
        {
            if (!IsOpen) return;
            lendo = false;
            if (Thread.CurrentThread != leitor) leitor.Join();
            close(fd);
            fd = -1;
        }

        private void Ler()
        {
            byte[] bloco = new byte[4096];
            pollfd p = new pollfd { fd = fd, events = 1 };
            while (lendo)
            {
                p.revents = 0;
                if (poll(ref p, (UIntPtr)1, 50) <= 0) continue;
                long n = (p.revents & 1) != 0 ? (long)read(fd, bloco, (IntPtr)bloco.Length) : 0;
                if (n <= 0) { Thread.Sleep(50); continue; }
                lock (recebido) { recebido.Seek(0, SeekOrigin.End); recebido.Write(bloco, 0, (int)n); }
                SerialDataReceivedEventHandler evento = DataReceived;
                if (evento != null && lendo) evento(this, null);
            }
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            lock (recebido)
            {
                byte[] dados = recebido.ToArray();
                int n = Math.Min(count, dados.Length);
                Array.Copy(dados, 0, buffer, offset, n);
                recebido.SetLength(0);
                recebido.Write(dados, n, dados.Length - n);
                return n;
            }
        }

        public string ReadExisting()
        {
            byte[] dados = new byte[BytesToRead];
            int n = Read(dados, 0, dados.Length);
            return Encoding.GetString(dados, 0, n);
        }

        public void Write(string text)
        {
            if (!IsOpen) throw new InvalidOperationException("A porta não está aberta.");
            byte[] dados = Encoding.GetBytes(text);
            int feito = 0;
            while (feito < dados.Length)
            {
                byte[] resto = new byte[dados.Length - feito];
                Array.Copy(dados, feito, resto, 0, resto.Length);
                long n = (long)write(fd, resto, (IntPtr)resto.Length);
                if (n > 0) feito += (int)n;
                else if (Marshal.GetLastWin32Error() == 11) Thread.Sleep(10);
                else throw new IOException("Erro ao escrever em " + PortName + ", errno " + Marshal.GetLastWin32Error());
            }
        }
    }
}
