// Stand-in for the Companytec fuel-pump concentrator on a serial line, written from what
// PAF_Posto.Companytec sends and reads. It opens a pseudo-terminal, links the given path to its
// slave end (the path that COMn of the SerialPort stand-in resolves to) and keeps nozzles with
// price, mode and totalizers, a clock and a queue of finished dispenses. Every reply is computed
// from that state and written whole, at once; it never sends anything unasked.
//   mono Concentrador.exe <link> BB=price[:mode] ...     e.g. Concentrador.exe /tmp/COM3 01=5.899 02=4.599:B
// stdin: "abastece BB litres [tag]" records a dispense (the nozzle's mode must be L), "sair" ends.
// stdout: "<- frame" received, "-> frame" sent, and one line per change of state.
// Frames (KK = low byte of the sum of the chars after '(' before KK, in hex; fields the code does
// not read are '0'):
//   (&A) / (&A67)  -> (0) when nothing is pending, else the oldest dispense: total cents 6, litres
//                     x1000 6, price x1000 4, 00, seconds 4, nozzle 2, day hour minute month 2 each,
//                     record 4, volume totalizer x100 10, 00, KK; (&A67) puts a '0' first and the
//                     16-char tag and 000000 after the totalizer's 00.
//   (&I)            drops the oldest dispense. (&S) -> (S + nozzle and mode each + KK).
//   (&UBB00PPPPKK)  price x1000 -> (UBBPPPPKK). (&TBBMKK), M = L litres or $ cash -> (TMBB + 8 digits x100 + KK).
//   (&Hddhhmm)      sets the clock. (&MBBXKK) sets the mode of BB to X.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace PAF_Posto
{
    class Bico
    {
        public decimal Preco;
        public char Modo = 'L';
        public decimal TotalLitros;
        public decimal TotalValor;
    }

    static class Concentrador
    {
        static readonly SortedDictionary<string, Bico> Bicos = new SortedDictionary<string, Bico>();
        static readonly Queue<string[]> Abastecimentos = new Queue<string[]>();
        static int Registro = 0;
        static TimeSpan Relogio = TimeSpan.Zero;
        static int Mestre;
        static readonly CultureInfo Ponto = CultureInfo.InvariantCulture;

        [DllImport("libc")] static extern int posix_openpt(int flags);
        [DllImport("libc")] static extern int grantpt(int fd);
        [DllImport("libc")] static extern int unlockpt(int fd);
        [DllImport("libc")] static extern IntPtr ptsname(int fd);
        [DllImport("libc")] static extern int open(string caminho, int flags);
        [DllImport("libc")] static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")] static extern void cfmakeraw(byte[] termios);
        [DllImport("libc")] static extern int tcsetattr(int fd, int quando, byte[] termios);
        [DllImport("libc")] static extern IntPtr read(int fd, byte[] buf, IntPtr n);
        [DllImport("libc")] static extern IntPtr write(int fd, byte[] buf, IntPtr n);
        [DllImport("libc")] static extern int symlink(string alvo, string caminho);
        [DllImport("libc")] static extern int unlink(string caminho);

        static int Main(string[] args)
        {
            foreach (string a in args)
            {
                string[] p = a.Split('=', ':');
                if (p.Length < 2) continue;
                Bicos[p[0]] = new Bico { Preco = decimal.Parse(p[1], Ponto), Modo = p.Length > 2 ? p[2][0] : 'L' };
            }
            const int O_RDWR = 2, O_NOCTTY = 256;
            Mestre = posix_openpt(O_RDWR | O_NOCTTY);
            if (Mestre < 0 || grantpt(Mestre) != 0 || unlockpt(Mestre) != 0)
            {
                Console.WriteLine("erro: sem pseudo-terminal");
                return 1;
            }
            string escravo = Marshal.PtrToStringAnsi(ptsname(Mestre));
            // The slave stays open here too: raw mode holds and reads never see a hang-up between
            // the program's open/close cycles. Nothing reads it on this side.
            int fdEscravo = open(escravo, O_RDWR | O_NOCTTY);
            byte[] termios = new byte[256];
            tcgetattr(fdEscravo, termios);
            cfmakeraw(termios);
            tcsetattr(fdEscravo, 0, termios);
            unlink(args[0]);
            symlink(escravo, args[0]);
            new Thread(Porta) { IsBackground = true }.Start();
            Console.WriteLine("pronto " + args[0] + " -> " + escravo);

            string linha;
            while ((linha = Console.ReadLine()) != null && linha.Trim() != "sair")
            {
                string[] p = linha.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (p.Length >= 3 && p[0] == "abastece")
                {
                    lock (Bicos) Console.WriteLine(Abastece(p[1], decimal.Parse(p[2].Replace(',', '.'), Ponto), p.Length > 3 ? p[3] : ""));
                }
                else if (p.Length > 0)
                {
                    Console.WriteLine("comando desconhecido: " + linha);
                }
            }
            unlink(args[0]);
            return 0;
        }

        static string Abastece(string codigo, decimal litros, string tag)
        {
            Bico bico;
            if (!Bicos.TryGetValue(codigo, out bico)) return "bico inexistente: " + codigo;
            if (bico.Modo != 'L') return "bico " + codigo + " bloqueado (modo " + bico.Modo + ")";
            decimal valor = Math.Round(litros * bico.Preco, 2);
            bico.TotalLitros += litros;
            bico.TotalValor += valor;
            Registro = Registro % 9999 + 1;
            DateTime hora = DateTime.Now + Relogio;
            // Filling at 40 litres a minute.
            int segundos = (int)Math.Round(litros * 60 / 40);
            string campos = Digitos(valor * 100, 6) + Digitos(litros * 1000, 6) + Digitos(bico.Preco * 1000, 4) + "00"
                + Digitos(segundos, 4) + codigo + hora.ToString("ddHHmmMM") + Digitos(Registro, 4) + Digitos(bico.TotalLitros * 100, 10);
            Abastecimentos.Enqueue(new[] { campos, (tag + new string('0', 16)).Substring(0, 16) });
            return "registro " + Digitos(Registro, 4) + " bico " + codigo + " " + litros.ToString(Ponto) + " L " + valor.ToString(Ponto);
        }

        static string Digitos(decimal v, int n)
        {
            return ((long)Math.Round(v)).ToString(new string('0', n));
        }

        static string Soma(string s)
        {
            int soma = 0;
            foreach (char c in s) soma += c;
            return (soma & 0xFF).ToString("X2");
        }

        static string Quadro(string s)
        {
            return "(" + s + Soma(s) + ")";
        }

        static void Porta()
        {
            byte[] buf = new byte[512];
            string pendente = "";
            while (true)
            {
                int n = (int)read(Mestre, buf, (IntPtr)buf.Length);
                if (n <= 0)
                {
                    Thread.Sleep(50);
                    continue;
                }
                pendente += Encoding.GetEncoding(28591).GetString(buf, 0, n);
                int ini, fim;
                while ((ini = pendente.IndexOf('(')) >= 0 && (fim = pendente.IndexOf(')', ini)) > 0)
                {
                    string pedido = pendente.Substring(ini + 1, fim - ini - 1);
                    pendente = pendente.Substring(fim + 1);
                    Console.WriteLine("<- (" + pedido + ")");
                    string resposta;
                    lock (Bicos) resposta = Responde(pedido);
                    if (resposta == null) continue;
                    byte[] saida = Encoding.GetEncoding(28591).GetBytes(resposta);
                    write(Mestre, saida, (IntPtr)saida.Length);
                    Console.WriteLine("-> " + resposta);
                }
            }
        }

        /// <summary>The reply to one frame, or null for none.</summary>
        static string Responde(string pedido)
        {
            if (pedido.Length < 2 || pedido[0] != '&') return null;
            char cmd = pedido[1];
            string dados = pedido;
            if (cmd == 'U' || cmd == 'T' || cmd == 'M' || (cmd == 'A' && pedido.Length > 2))
            {
                if (pedido.Length < 4 || Soma(pedido.Substring(0, pedido.Length - 2)) != pedido.Substring(pedido.Length - 2))
                {
                    Console.WriteLine("soma errada");
                    return null;
                }
                dados = pedido.Substring(0, pedido.Length - 2);
            }
            Bico bico = null;
            string codigo = "";
            if (cmd == 'U' || cmd == 'T' || cmd == 'M')
            {
                if (dados.Length < 4) return null;
                codigo = cmd == 'U' ? dados.Substring(2, Math.Min(2, dados.Length - 2)) : dados.Substring(2, dados.Length - 3);
                if (!Bicos.TryGetValue(codigo, out bico))
                {
                    Console.WriteLine("bico inexistente: " + codigo);
                    return null;
                }
            }
            switch (cmd)
            {
                case 'A':
                    if (Abastecimentos.Count == 0) return "(0)";
                    string[] a = Abastecimentos.Peek();
                    return pedido.Length > 2 ? Quadro("0" + a[0] + "00" + a[1] + "000000") : Quadro(a[0] + "00");
                case 'I':
                    if (Abastecimentos.Count > 0) Abastecimentos.Dequeue();
                    return null;
                case 'S':
                    string st = "S";
                    foreach (var b in Bicos) st += b.Key + b.Value.Modo;
                    return Quadro(st);
                case 'U':
                    int milesimos;
                    if (dados.Length < 10 || !int.TryParse(dados.Substring(6), out milesimos) || milesimos > 9999) return null;
                    bico.Preco = milesimos / 1000m;
                    Console.WriteLine("bico " + codigo + " preco " + bico.Preco.ToString(Ponto));
                    return Quadro("U" + codigo + Digitos(milesimos, 4));
                case 'T':
                    char tipo = dados[dados.Length - 1];
                    if (tipo != 'L' && tipo != '$') return null;
                    return Quadro("T" + tipo + codigo + Digitos((tipo == 'L' ? bico.TotalLitros : bico.TotalValor) * 100, 8));
                case 'M':
                    bico.Modo = dados[dados.Length - 1];
                    Console.WriteLine("bico " + codigo + " modo " + bico.Modo);
                    return null;
                case 'H':
                    int dia, hora, minuto;
                    if (dados.Length != 8 || !int.TryParse(dados.Substring(2, 2), out dia) || !int.TryParse(dados.Substring(4, 2), out hora) || !int.TryParse(dados.Substring(6, 2), out minuto)) return null;
                    DateTime agora = DateTime.Now;
                    try
                    {
                        Relogio = new DateTime(agora.Year, agora.Month, dia, hora, minuto, agora.Second) - agora;
                        Console.WriteLine("relogio " + (agora + Relogio).ToString("dd HH:mm"));
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                    }
                    return null;
            }
            return null;
        }
    }
}
