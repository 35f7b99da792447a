// Stand-in for the SAT device and its vendor wrapper (the static class `dimep` sat_ecf calls), compiled
// into sat_ecf. It keeps the device's state in dimep.sat beside the program (CF-e counter and the last
// sale) and computes each reply from its input: it checks the activation code, validates the sale XML,
// numbers the CF-e, builds the 44-digit key, the item, tax and payment totals and the timestamp, and
// returns the CF-e XML in base64 in the '|'-separated layout of the device. It signs nothing: the
// QR-code field is a SHA-256 digest.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace sat_ecf
{
    public static class dimep
    {
        /// <summary>
        /// The activation code is fixed here, and both the status query and the sale and cancel
        /// calls compare against it. A real SAT checks the code the taxpayer set when activating
        /// the device.
        /// </summary>
        const string CodigoAtivacao = "123456789";
        const string NumeroSerie = "900001234";
        const string cUF = "35";
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly Random Sorteio = new Random();

        // Device state: [0] last nCF, [1] key of the last sale, [2] its timestamp, [3] its vCFe,
        // [4] its CPF/CNPJ, [5] its emitter CNPJ, [6] time of the last emission (yyyyMMddHHmmss).
        static string Arquivo => Path.Combine(Application.StartupPath, "dimep.sat");

        static string[] Estado()
        {
            return File.Exists(Arquivo) ? File.ReadAllText(Arquivo).Split('|') : new[] { "0", "", "", "", "", "", "" };
        }

        public static IntPtr EncodeUtf8FromString(string texto)
        {
            if (texto == null) return IntPtr.Zero;
            byte[] b = Encoding.UTF8.GetBytes(texto + "\0");
            IntPtr p = Marshal.AllocHGlobal(b.Length);
            Marshal.Copy(b, 0, p, b.Length);
            return p;
        }

        public static string DecodeUtf8FromString(IntPtr p)
        {
            if (p == IntPtr.Zero) return "";
            int n = 0;
            while (Marshal.ReadByte(p, n) != 0) n++;
            byte[] b = new byte[n];
            Marshal.Copy(p, b, 0, n);
            return Encoding.UTF8.GetString(b);
        }

        /// <summary>
        /// This opens no port: all five arguments are ignored and it always returns 0, whereas the
        /// vendor wrapper opens the serial link to the device.
        /// </summary>
        public static int Dimep_AbreSerialSAT(int porta, int baud, int bits, int paridade, int stops) { return 0; }

        public static int Dimep_CloseSerial() { return 0; }

        public static IntPtr Dimep_ConsultarSAT(int sessao)
        {
            return EncodeUtf8FromString(sessao + "|08000|SAT em operação||");
        }

        public static IntPtr Dimep_ConsultarStatusOperacional(int sessao, IntPtr codAtivacao)
        {
            if (DecodeUtf8FromString(codAtivacao) != CodigoAtivacao)
                return EncodeUtf8FromString(sessao + "|10001|Código de ativação inválido||");
            string[] e = Estado();
            string agora = DateTime.Now.ToString("yyyyMMddHHmmss");
            // Only the counter, the last key and the emission times come from dimep.sat. The
            // serial number, network mode, link and level, memory size, versions and certificate
            // dates are fixed strings, while a real SAT reports its own state in these fields.
            return EncodeUtf8FromString(string.Join("|", sessao, "10000", "Resposta com Sucesso.", "", "",
                NumeroSerie, "DHCP", "", "", "", "", "", "", "CONECTADO", "ALTO", "4 GB", e[0] + " CF-e", agora,
                "01.00.00", "00.07", e[1], e[1], e[1], e[6], e[6], "20240101", "20340101", "0"));
        }

        public static IntPtr Dimep_EnviarDadosVenda(int sessao, IntPtr codAtivacao, IntPtr dadosVenda)
        {
            try { return Venda(sessao, codAtivacao, dadosVenda); }
            catch (FormatException ex) { return Erro(sessao, "06010", "1002", "Erro de validação do conteúdo: " + ex.Message); }
        }

        static IntPtr Venda(int sessao, IntPtr codAtivacao, IntPtr dadosVenda)
        {
            string cod = DecodeUtf8FromString(codAtivacao);
            if (cod != CodigoAtivacao) return Erro(sessao, "06001", "1001", "Código de ativação inválido");
            XmlDocument doc = new XmlDocument();
            try { doc.LoadXml(DecodeUtf8FromString(dadosVenda)); }
            catch (XmlException ex) { return Erro(sessao, "06010", "1002", "Erro de validação do conteúdo: " + ex.Message); }
            XmlNode inf = doc.SelectSingleNode("/CFe/infCFe");
            string falta = Valida(inf, "/CFe/infCFe/emit/CNPJ", "/CFe/infCFe/det", "/CFe/infCFe/total", "/CFe/infCFe/pgto/MP");
            if (falta != null) return Erro(sessao, "06010", "1003", "Erro de validação do conteúdo: " + falta);

            // Items: vProd, the subtotal discount/surcharge spread by item value, vItem and the taxes.
            XmlNode total = inf["total"];
            XmlNodeList dets = inf.SelectNodes("det");
            decimal[] bases = dets.Cast<XmlNode>().Select(d => Math.Round(Num(d["prod"], "qCom") * Num(d["prod"], "vUnCom"), 2, MidpointRounding.AwayFromZero)
                - Num(d["prod"], "vDesc") + Num(d["prod"], "vOutro")).ToArray();
            decimal[] desc = Rateio(bases, Num(total["DescAcrEntr"], "vDescSubtot"));
            decimal[] acres = Rateio(bases, Num(total["DescAcrEntr"], "vAcresSubtot"));
            string[] nomes = { "vICMS", "vProd", "vDesc", "vPIS", "vCOFINS", "vPISST", "vCOFINSST", "vOutro" };
            decimal[] soma = new decimal[nomes.Length];
            decimal vCFe = 0;
            for (int i = 0; i < dets.Count; i++)
            {
                XmlNode prod = dets[i]["prod"], imposto = dets[i]["imposto"];
                decimal vProd = Math.Round(Num(prod, "qCom") * Num(prod, "vUnCom"), 2, MidpointRounding.AwayFromZero);
                decimal vItem = bases[i] - desc[i] + acres[i];
                Poe(prod, "vProd", vProd);
                Poe(prod, "vItem", vItem);
                if (desc[i] > 0) Poe(prod, "vRatDesc", desc[i]);
                if (acres[i] > 0) Poe(prod, "vRatAcr", acres[i]);
                soma[1] += vProd; soma[2] += Num(prod, "vDesc"); soma[7] += Num(prod, "vOutro");
                vCFe += vItem;
                foreach (string[] t in new[] { new[] { "ICMS", "pICMS", "vICMS", "0" }, new[] { "PIS", "pPIS", "vPIS", "3" },
                    new[] { "COFINS", "pCOFINS", "vCOFINS", "4" }, new[] { "PISST", "pPIS", "vPIS", "5" }, new[] { "COFINSST", "pCOFINS", "vCOFINS", "6" } })
                {
                    XmlNode g = imposto?[t[0]];
                    if (g != null && !t[0].EndsWith("ST")) g = g.FirstChild;
                    if (g?[t[1]] == null) continue;
                    decimal v = Math.Round(t[0] == "ICMS" ? vItem * Num(g, "pICMS") / 100 : Num(g, "vBC") * Num(g, t[1]), 2, MidpointRounding.AwayFromZero);
                    Poe(g, t[2], v);
                    soma[int.Parse(t[3])] += v;
                }
            }
            XmlNode icmsTot = total.PrependChild(doc.CreateElement("ICMSTot"));
            for (int i = 0; i < nomes.Length; i++) Poe(icmsTot, nomes[i], soma[i]);
            total.InsertAfter(Elemento(doc, "vCFe", vCFe.ToString("0.00", Inv)), icmsTot);
            decimal vTroco = inf.SelectNodes("pgto/MP").Cast<XmlNode>().Sum(mp => Num(mp, "vMP")) - vCFe;
            if (vTroco < 0) return Erro(sessao, "06010", "1004", "Erro de validação do conteúdo: pagamentos (" + (vTroco + vCFe).ToString("0.00", Inv) + ") menores que o total do CF-e (" + vCFe.ToString("0.00", Inv) + ")");
            Poe(inf["pgto"], "vTroco", vTroco);

            XmlNode dest = inf["dest"];
            string cpf = dest?["CPF"]?.InnerText ?? dest?["CNPJ"]?.InnerText ?? "";
            string[] e = Estado();
            return Emite(sessao, doc, inf, int.Parse(e[0]) + 1, "06000", "Emitido com sucesso + conteúdo notas.",
                vCFe.ToString("0.00", Inv), cpf, inf["emit"]["CNPJ"].InnerText, true);
        }

        public static IntPtr Dimep_CancelarUltimaVenda(int sessao, IntPtr codAtivacao, IntPtr chave, IntPtr dadosCancelamento)
        {
            string cod = DecodeUtf8FromString(codAtivacao);
            if (cod != CodigoAtivacao) return Erro(sessao, "07001", "1001", "Código de ativação inválido");
            string chCanc = DecodeUtf8FromString(chave);
            XmlDocument doc = new XmlDocument();
            try { doc.LoadXml(DecodeUtf8FromString(dadosCancelamento)); }
            catch (XmlException ex) { return Erro(sessao, "07007", "1002", "Erro de validação do conteúdo: " + ex.Message); }
            XmlNode inf = doc.SelectSingleNode("/CFeCanc/infCFe");
            string falta = Valida(inf, "/CFeCanc/infCFe/emit", "/CFeCanc/infCFe/dest", "/CFeCanc/infCFe/total");
            if (falta != null) return Erro(sessao, "07007", "1003", "Erro de validação do conteúdo: " + falta);
            string[] e = Estado();
            if (chCanc == "" || inf.Attributes["chCanc"]?.Value != chCanc || chCanc != e[1])
                return Erro(sessao, "07007", "1005", "Cancelamento rejeitado: a chave " + chCanc + " não é a da última venda");
            if (DateTime.Now - DateTime.ParseExact(e[2], "yyyyMMddHHmmss", Inv) > TimeSpan.FromMinutes(30))
                return Erro(sessao, "07007", "1006", "Cancelamento rejeitado: prazo de 30 minutos esgotado");

            inf["emit"].AppendChild(Elemento(doc, "CNPJ", e[5]));
            if (e[4] != "" && !inf["dest"].HasChildNodes) inf["dest"].AppendChild(Elemento(doc, e[4].Length > 11 ? "CNPJ" : "CPF", e[4]));
            inf["total"].AppendChild(Elemento(doc, "vCFe", e[3]));
            return Emite(sessao, doc, inf, int.Parse(e[0]) + 1, "07000", "Cupom cancelado com sucesso + conteúdo CF-e-SAT cancelado.",
                e[3], e[4], e[5], false);
        }

        // Numbers the CF-e, completes infCFe and ide, stores the new state and returns the 12-field reply.
        static IntPtr Emite(int sessao, XmlDocument doc, XmlNode inf, int nCF, string codigo, string mensagem,
            string vCFe, string cpf, string cnpjEmit, bool venda)
        {
            DateTime agora = DateTime.Now;
            string ts = agora.ToString("yyyyMMddHHmmss"), cNF = Sorteio.Next(0, 1000000).ToString("000000");
            string chave = cUF + agora.ToString("yyMM") + cnpjEmit.PadLeft(14, '0') + "59" + NumeroSerie + nCF.ToString("000000") + cNF;
            int peso = 2, s = 0;
            for (int i = chave.Length - 1; i >= 0; i--, peso = peso == 9 ? 2 : peso + 1) s += (chave[i] - '0') * peso;
            string cDV = (11 - s % 11 >= 10 ? 0 : 11 - s % 11).ToString();
            chave = "CFe" + chave + cDV;
            XmlNode ide = inf["ide"];
            string signAC = ide["signAC"].InnerText;
            string qr = Convert.ToBase64String(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(string.Join("|", chave.Substring(3), ts, vCFe, cpf, signAC))));
            ((XmlElement)inf).SetAttribute("Id", chave);
            ((XmlElement)inf).SetAttribute("versao", "0.07");
            XmlNode primeiro = ide.FirstChild;
            // tpAmb is always written as 2, the test environment, whereas a real SAT fills it from
            // its own setup.
            foreach (string[] par in new[] { new[] { "cUF", cUF }, new[] { "cNF", cNF }, new[] { "mod", "59" },
                new[] { "nserieSAT", NumeroSerie }, new[] { "nCFe", nCF.ToString("000000") }, new[] { "dEmi", ts.Substring(0, 8) },
                new[] { "hEmi", ts.Substring(8) }, new[] { "cDV", cDV }, new[] { "tpAmb", "2" } })
                ide.InsertBefore(Elemento(doc, par[0], par[1]), primeiro);
            ide.InsertAfter(Elemento(doc, "assinaturaQRCODE", qr), ide["signAC"]);

            string[] e = Estado();
            string[] novo = venda ? new[] { nCF.ToString(), chave, ts, vCFe, cpf, cnpjEmit, ts } : new[] { nCF.ToString(), "", "", "", "", "", ts };
            File.WriteAllText(Arquivo, string.Join("|", novo));
            return EncodeUtf8FromString(string.Join("|", sessao, codigo, "0000", mensagem, "", "",
                Convert.ToBase64String(Encoding.UTF8.GetBytes(doc.OuterXml)), ts, chave, vCFe, cpf, qr));
        }

        // Checks ide/CNPJ (14 digits), signAC and the given nodes; returns what is missing, or null.
        static string Valida(XmlNode inf, params string[] exigidos)
        {
            if (inf == null) return "infCFe ausente";
            if (!System.Text.RegularExpressions.Regex.IsMatch(inf.SelectSingleNode("ide/CNPJ")?.InnerText ?? "", @"^\d{14}$")) return "CNPJ da software house inválido";
            if ((inf.SelectSingleNode("ide/signAC")?.InnerText ?? "") == "") return "signAC ausente";
            return exigidos.FirstOrDefault(x => inf.OwnerDocument.SelectSingleNode(x) == null || x.EndsWith("CNPJ") && inf.OwnerDocument.SelectSingleNode(x).InnerText.Length != 14);
        }

        // Spreads valor over the bases in proportion, in cents; the last item takes the remainder.
        static decimal[] Rateio(decimal[] bases, decimal valor)
        {
            decimal soma = bases.Sum();
            decimal[] r = bases.Select(b => soma > 0 ? Math.Round(valor * b / soma, 2, MidpointRounding.AwayFromZero) : 0).ToArray();
            if (r.Length > 0 && soma > 0) r[r.Length - 1] += valor - r.Sum();
            return r;
        }

        static IntPtr Erro(int sessao, string codigo, string rejeicao, string mensagem)
        {
            return EncodeUtf8FromString(string.Join("|", sessao, codigo, rejeicao, mensagem, "", ""));
        }

        static decimal Num(XmlNode pai, string nome)
        {
            return pai?[nome] == null ? 0 : decimal.Parse(pai[nome].InnerText, NumberStyles.Float, Inv);
        }

        static void Poe(XmlNode pai, string nome, decimal valor)
        {
            pai.AppendChild(Elemento(pai.OwnerDocument, nome, valor.ToString("0.00", Inv)));
        }

        static XmlElement Elemento(XmlDocument doc, string nome, string valor)
        {
            XmlElement el = doc.CreateElement(nome);
            el.InnerText = valor;
            return el;
        }
    }
}
