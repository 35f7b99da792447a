// Stand-in for the outside programs the TEF parts talk to through files: the two "Gerenciador
// Padrao" payment managers (dial-up in /TEF_DIAL, used by TEF_discado; TecBan in /TEF_DISC, used by
// TEF_tecban) and the Amplacard WinGuest card client (/winguest, used by TEF_Amplacard). It watches
// the request folders and writes each reply, computed from the request and its own journal
// (DIARIO.TXT in each folder), under a temporary name that is then renamed over the reply file.
// Each request read is written to standard output, one line ("|" for line breaks).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace GerenciadorTEF
{
    public static class Program
    {
        public static void Main()
        {
            // The TEF installation also makes the POS's work folders, where the requests are written.
            Directory.CreateDirectory("/SOLVEDEX");
            Directory.CreateDirectory("/CAIXAPDV_TECBAN");
            Gerenciador[] gerenciadores = { new Gerenciador("/TEF_DIAL", "REDE DIAL"), new Gerenciador("/TEF_DISC", "TECBAN") };
            WinGuest winGuest = new WinGuest("/winguest");
            Console.WriteLine("GerenciadorTEF: /TEF_DIAL, /TEF_DISC, /winguest");
            while (true)
            {
                foreach (Gerenciador g in gerenciadores) g.Atende();
                winGuest.Atende();
                Thread.Sleep(10);  // the POS deletes a CNF or NCN request soon after writing it
            }
        }

        [DllImport("libc")]
        private static extern int rename(string de, string para);

        /// <summary>Writes a reply under a temporary name and renames it, so the reader sees it whole.</summary>
        public static void Grava(string arquivo, string texto)
        {
            File.WriteAllText(arquivo + ".tmp", texto);
            rename(arquivo + ".tmp", arquivo);
        }

        public static string Digitos(string texto) => new string(texto.Where(char.IsDigit).ToArray());

        public static string Reais(long centavos) => (centavos / 100m).ToString("N2", new CultureInfo("pt-BR"));

        public static string Fixo(string texto, int tamanho) => texto.PadRight(tamanho).Substring(0, tamanho);

        public static List<string[]> Diario(string arquivo) =>
            File.Exists(arquivo) ? File.ReadAllLines(arquivo).Select(l => l.Split(';')).ToList() : new List<string[]>();

        public static void GravaDiario(string arquivo, List<string[]> diario) => Grava(arquivo, string.Concat(diario.Select(d => string.Join(";", d) + "\n")));
    }

    /// <summary>
    /// A payment manager: REQ\INTPOS.001 holds the request ("NNN-NNN = value" lines, ending with
    /// "999-999 = 0"); ATV is answered in RESP\INTPOS.STS, CRT/CHQ/CNC/ADM in RESP\INTPOS.001; CNF
    /// and NCN get no reply. Journal lines: NSU;operation;cents;date;time;token;state, where state is
    /// P (pending), C (confirmed), D (undone by NCN) or X (cancelled by CNC).
    /// </summary>
    public class Gerenciador
    {
        /// <summary>
        /// Approval here rests only on these two limits in cents and on the amount being plain
        /// digits. A real manager gets the decision from the card or cheque network.
        /// </summary>
        private const long LimiteCartao = 500000, LimiteCheque = 100000;
        private readonly string Raiz, Rede;

        public Gerenciador(string raiz, string rede)
        {
            Raiz = raiz;
            Rede = rede;
            Directory.CreateDirectory(raiz + "/REQ");
            Directory.CreateDirectory(raiz + "/RESP");
        }

        public void Atende()
        {
            string req = Raiz + "/REQ/INTPOS.001";
            if (!File.Exists(req)) return;
            string texto = File.ReadAllText(req);
            if (!texto.TrimEnd().EndsWith("999-999 = 0")) return;  // the copy is still under way
            File.Delete(req);
            Dictionary<string, string> pedido = new Dictionary<string, string>();
            foreach (string linha in texto.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Length >= 10))
                if (!pedido.ContainsKey(linha.Substring(0, 3))) pedido[linha.Substring(0, 3)] = linha.Substring(10);
            string Campo(string chave) => pedido.ContainsKey(chave) ? pedido[chave] : "";
            string operacao = Campo("000"), diarioArq = Raiz + "/DIARIO.TXT";
            List<string[]> diario = Program.Diario(diarioArq);
            string[] Pendente() => diario.FirstOrDefault(d => d[0] == Campo("012") && d[5] == Campo("027") && d[6] == "P");
            Console.WriteLine(Raiz + " " + texto.Replace("\r\n", "|"));

            // Only ATV gets an INTPOS.STS here. A real manager also writes INTPOS.STS to
            // acknowledge each request it takes from REQ before it writes the reply in INTPOS.001.
            if (operacao == "ATV")
            {
                Program.Grava(Raiz + "/RESP/INTPOS.STS", "000-000 = ATV\r\n001-000 = " + Campo("001") + "\r\n999-999 = 0\r\n");
                return;
            }
            if (operacao == "CNF" || operacao == "NCN")
            {
                string[] d = Pendente();
                if (d != null) { d[6] = operacao == "CNF" ? "C" : "D"; Program.GravaDiario(diarioArq, diario); }
                return;
            }

            List<string> resposta = new List<string> { "000-000 = " + operacao, "001-000 = " + Campo("001") };
            if (pedido.ContainsKey("002")) resposta.Add("002-000 = " + Campo("002"));
            if (pedido.ContainsKey("003")) resposta.Add("003-000 = " + Campo("003"));
            long valor;
            long.TryParse(Program.Digitos(Campo("003")), out valor);
            string motivo = null, titulo = "", mensagem = "";
            List<string> comprovante = new List<string>();
            if (operacao == "CRT" || operacao == "CHQ")
            {
                if (Campo("003") == "" || Program.Digitos(Campo("003")) != Campo("003") || valor <= 0) motivo = "VALOR INVALIDO";
                else if (valor > (operacao == "CHQ" ? LimiteCheque : LimiteCartao)) motivo = "VALOR ACIMA DO LIMITE";
                titulo = operacao == "CHQ" ? "CONSULTA DE CHEQUE" : "VENDA CREDITO";
                comprovante.Add("CUPOM: " + Campo("002"));
                mensagem = "TRANSACAO APROVADA";
            }
            else if (operacao == "CNC")
            {
                string[] venda = diario.FirstOrDefault(d => (d[1] == "CRT" || d[1] == "CHQ") && d[6] == "C" && Campo("010") == Rede &&
                    d[0] == Campo("012") && d[2] == valor.ToString() && d[3] == Program.Digitos(Campo("022")) && d[4] == Program.Digitos(Campo("023")));
                if (venda == null) motivo = "TRANSACAO NAO ENCONTRADA";
                else venda[6] = "X";
                titulo = "CANCELAMENTO DE VENDA";
                comprovante.Add("NSU ORIGINAL: " + Campo("012"));
                mensagem = "CANCELAMENTO APROVADO";
            }
            else if (operacao == "ADM")
            {
                string hoje = DateTime.Now.ToString("ddMMyyyy");
                List<string[]> vendas = diario.Where(d => (d[1] == "CRT" || d[1] == "CHQ") && d[3] == hoje).ToList();
                titulo = "RESUMO DE VENDAS";
                comprovante.Add("VENDAS CONFIRMADAS: " + vendas.Count(d => d[6] == "C"));
                comprovante.Add("TOTAL: R$ " + Program.Reais(vendas.Where(d => d[6] == "C").Sum(d => long.Parse(d[2]))));
                comprovante.Add("CANCELADAS: " + vendas.Count(d => d[6] == "X"));
                mensagem = "FUNCAO ADMINISTRATIVA CONCLUIDA";
            }
            else motivo = "OPERACAO INVALIDA";

            if (motivo != null)
            {
                resposta.Add("009-000 = 05");
                resposta.Add("028-000 = 0");
                resposta.Add("030-000 = TRANSACAO NEGADA - " + motivo);
            }
            else
            {
                DateTime agora = DateTime.Now;
                // The NSU is just the journal's line count plus one, so it restarts when
                // DIARIO.TXT is deleted. A real manager takes the NSU that the host network
                // assigns.
                string nsu = (diario.Count + 1).ToString("000000"), data = agora.ToString("ddMMyyyy"), hora = agora.ToString("HHmmss");
                string token = Program.Digitos(Campo("001")) + nsu;
                diario.Add(new[] { nsu, operacao, valor.ToString(), data, hora, token, "P" });
                comprovante.InsertRange(0, new[] { Rede, titulo });
                if (operacao != "ADM") comprovante.Add("VALOR: R$ " + Program.Reais(valor));
                comprovante.Add("NSU: " + nsu);
                comprovante.Add("DATA: " + agora.ToString("dd/MM/yyyy HH:mm:ss"));
                resposta.AddRange(new[] { "009-000 = 0", "010-000 = " + Rede, "012-000 = " + nsu, "022-000 = " + data, "023-000 = " + hora,
                    "027-000 = " + token, "028-000 = " + comprovante.Count });
                resposta.AddRange(comprovante.Select((l, i) => "029-" + (i + 1).ToString("000") + " = \"" + l + "\""));
                resposta.Add("030-000 = " + mensagem);
            }
            resposta.Add("999-999 = 0");
            Program.GravaDiario(diarioArq, diario);
            Program.Grava(Raiz + "/RESP/INTPOS.001", string.Join("\r\n", resposta) + "\r\n");
        }
    }

    /// <summary>
    /// The card client: PED\LLLLLCCC.PED (or .STS for the 9002 check) holds a fixed-width request,
    /// answered in RET\ under the same name (.RET or .STS). Cards are in the table below; the
    /// journal lines are authorization;card;cents;state (A approved, C cancelled), and a card's
    /// balance is its limit less its approved sales.
    /// </summary>
    public class WinGuest
    {
        private class Cartao
        {
            public string Numero, Empresa, Associado, Senha;  // Senha "" = no password asked
            public long Limite;
            public string[][] Tipos;                           // code, name, discount, instruction, max instalments, prescription S/N
            public string[][] Itens;                           // description, maker, code, sale status
        }

        private static readonly Cartao[] Cartoes =
        {
            new Cartao { Numero = "0000000000001234", Empresa = "EMPRESA CONVENIADA LTDA", Associado = "JOSE DA SILVA", Senha = "123456", Limite = 50000,
                Tipos = new[] { new[] { "001", "FARMACIA", "0010", "VENDA COM RECEITA MEDICA", "03", "S" },
                                new[] { "002", "CONVENIENCIA", "0000", "VENDA A VISTA", "01", "N" },
                                new[] { "003", "PERFUMARIA", "0005", "VENDA PARCELADA", "02", "N" } },
                Itens = new[] { new[] { "ANALGESICO 500MG 20 COMPRIMIDOS", "LABORATORIO EXEMPLO", "7890000000011", "1" },
                                new[] { "ANTITERMICO GOTAS 20ML", "LABORATORIO EXEMPLO", "7890000000028", "0" } } },
            new Cartao { Numero = "0000000000005678", Empresa = "COMERCIO MODELO SA", Associado = "MARIA SOUZA", Senha = "", Limite = 10000,
                Tipos = new[] { new[] { "002", "CONVENIENCIA", "0000", "VENDA A VISTA", "01", "N" },
                                new[] { "003", "PERFUMARIA", "0005", "VENDA PARCELADA", "02", "N" },
                                new[] { "004", "HIGIENE", "0003", "VENDA A VISTA", "01", "N" } },
                Itens = new string[0][] },
        };

        private readonly string Raiz;

        public WinGuest(string raiz)
        {
            Raiz = raiz;
            Directory.CreateDirectory(raiz + "/PED");
            Directory.CreateDirectory(raiz + "/RET");
        }

        public void Atende()
        {
            foreach (string ped in Directory.GetFiles(Raiz + "/PED"))
            {
                string ext = Path.GetExtension(ped).ToUpper();
                if (ext != ".PED" && ext != ".STS") continue;
                string texto = File.ReadAllText(ped);
                string[] linhas = texto.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
                string codigo = texto.Length >= 4 ? texto.Substring(0, 4) : "";
                int tamanho = codigo == "0105" ? 20 : codigo == "0903" ? 25 : codigo == "0602" ? 49 : codigo == "5301" ? 54 : codigo == "0305" ? 71 : 4;
                if (texto.Length < tamanho) continue;  // the copy is still under way
                if (codigo == "0305" && linhas.Length < 2 + int.Parse(texto.Substring(63, 2))) continue;
                File.Delete(ped);
                Console.WriteLine(Raiz + " " + texto.Replace("\n", "|"));
                Program.Grava(Raiz + "/RET/" + Path.GetFileNameWithoutExtension(ped) + (ext == ".STS" ? ".STS" : ".RET"), Responde(codigo, texto, linhas));
            }
        }

        private static Cartao Busca(string numero) => Cartoes.FirstOrDefault(c => c.Numero == numero.Trim().PadLeft(16, '0'));

        private string Responde(string codigo, string texto, string[] linhas)
        {
            string diarioArq = Raiz + "/DIARIO.TXT";
            List<string[]> diario = Program.Diario(diarioArq);
            long Saldo(Cartao c) => c.Limite - diario.Where(d => d[1] == c.Numero && d[3] == "A").Sum(d => long.Parse(d[2]));
            string hoje = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
            if (codigo == "9002") return "900201 WINGUEST ATIVO";
            if (codigo == "0105")
            {
                Cartao c = Busca(texto.Substring(4, 16));
                if (c == null) return texto.Substring(0, 20) + "02 CARTAO NAO CADASTRADO";
                return texto.Substring(0, 20) + "01" + Program.Fixo(c.Empresa, 40) + Program.Fixo("APRESENTAR DOCUMENTO COM FOTO", 80) + " " +
                    Program.Fixo(c.Associado, 40) + (c.Senha != "" ? "S" : "N") +
                    string.Concat(c.Tipos.Select(t => t[0] + Program.Fixo(t[1], 30) + t[2] + Program.Fixo(t[3], 80) + t[4] + t[5] + "    "));
            }
            if (codigo == "0903")
            {
                Cartao c = Busca(texto.Substring(9, 16));
                return texto.Substring(0, 25) + (c == null ? "02" + "".PadLeft(12, '0') : "01" + Saldo(c).ToString().PadLeft(12, '0'));
            }
            if (codigo == "5301")
            {
                Cartao c = Busca(texto.Substring(14, 40));
                string[][] itens = c == null ? new string[0][] : c.Itens;
                return texto.Substring(0, 11) + itens.Length.ToString("00") + "\n" +
                    string.Concat(itens.Select(i => "5301" + Program.Fixo(i[0], 40) + Program.Fixo(i[1], 40) + i[2].PadLeft(16, '0') + i[3] + "\n"));
            }
            if (codigo == "0602")
            {
                Cartao c = Busca(texto.Substring(11, 16));
                string[] venda = diario.FirstOrDefault(d => d[0] == texto.Substring(27, 10) && c != null && d[1] == c.Numero && d[3] == "A" && d[2] == long.Parse(texto.Substring(37, 12)).ToString());
                if (venda == null) return texto.Substring(0, 47) + "02" + Program.Fixo("AUTORIZACAO NAO ENCONTRADA", 104) + "00";
                venda[3] = "C";
                Program.GravaDiario(diarioArq, diario);
                string[] cupom = { "AUTORIZACAO: " + venda[0], "CARTAO: " + c.Numero, "VALOR: R$ " + Program.Reais(long.Parse(venda[2])), "DATA: " + hoje };
                return texto.Substring(0, 47) + "01" + Program.Fixo("CANCELAMENTO EFETUADO", 104) + cupom.Length.ToString("00") + "\n" +
                    string.Concat(cupom.Select((l, i) => "0602" + (i + 1).ToString("00") + l + "\n"));
            }
            if (codigo == "0305")
            {
                string h = linhas[0];
                Cartao c = Busca(h.Substring(11, 16));
                string[] tipo = c?.Tipos.FirstOrDefault(t => t[0] == h.Substring(27, 3));
                long total = long.Parse(h.Substring(30, 12));
                int parcelas = int.Parse(h.Substring(42, 2)), n = int.Parse(h.Substring(63, 2));
                string[] itens = linhas.Skip(1).Where(l => l != "").ToArray();
                string motivo = c == null ? "02CARTAO NAO CADASTRADO"
                    : tipo == null ? "03TIPO DE VENDA INVALIDO"
                    : c.Senha != "" && h.Substring(65, 6) != c.Senha ? "04SENHA INVALIDA"
                    : itens.Length != n || itens.Any(i => i.Length < 155 || !i.StartsWith("1802")) || itens.Sum(i => long.Parse(i.Substring(25, 8))) != total ? "05ITENS NAO CONFEREM COM O TOTAL"
                    : parcelas < 1 || parcelas > int.Parse(tipo[4]) ? "06PARCELAS ACIMA DO PERMITIDO"
                    : tipo[5] == "S" && itens.Any(i => i.Substring(89, 10).Trim() == "") ? "07RECEITA OBRIGATORIA"
                    : total > Saldo(c) ? "08SALDO INSUFICIENTE" : null;
                if (motivo != null) return h.Substring(0, 47) + motivo.Insert(2, " ");
                string autorizacao = (diario.Count + 1).ToString().PadLeft(10, '0');
                diario.Add(new[] { autorizacao, c.Numero, total.ToString(), "A" });
                Program.GravaDiario(diarioArq, diario);
                string[] cupom = { c.Empresa, c.Associado, "TIPO: " + tipo[1], "VALOR: R$ " + Program.Reais(total) + " EM " + parcelas + "X",
                    "AUTORIZACAO: " + autorizacao, "SALDO: R$ " + Program.Reais(Saldo(c)), "DATA: " + hoje };
                return h.Substring(0, 47) + "01" + Saldo(c).ToString().PadLeft(12, '0') + autorizacao + "\n" +
                    string.Concat(cupom.Select((l, i) => "0305" + (i + 1).ToString("00") + l + "\n"));
            }
            return codigo + "99 PEDIDO INVALIDO";
        }
    }
}
