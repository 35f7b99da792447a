/*
 * Builds a 48-column text receipt from the signed CF-e XML whose file path is stored in the local
 * database, then prints it. Each public entry picks the table and title and passes them to
 * Extrato. Extrato reads the row, loads the file into the shared xml field and reads its tags
 * through the Campo helpers; Imprime then draws the resulting lines. Because xml is reused, each
 * Extrato call replaces the previous document.
 */
using AcessoDados;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Xml;

namespace ECF_Padrao
{
    /// <summary>
    /// Imprime o extrato do CF-e SAT de um cupom a partir do XML assinado que o gerenciador SAT
    /// gravou (ARQ_ASSINADO de SAT_CUPOMAUTORIZADO, ou de SAT_CUPOMCANCELADO no cancelamento).
    /// </summary>
    public class EmiteSat
    {
        private ConexaoDB Dados = new ConexaoDB(TipoDB.Local);
        private XmlDocument xml = new XmlDocument();

        public void Carregar(string nrCupom)
        {
            Imprime(Extrato("SAT_CUPOMAUTORIZADO", nrCupom, ""));
        }

        public void CarregarSegVia(string nrCupom)
        {
            Imprime(Extrato("SAT_CUPOMAUTORIZADO", nrCupom, "SEGUNDA VIA"));
        }

        public void CarregarCancelado(string nrCupom)
        {
            Imprime(Extrato("SAT_CUPOMCANCELADO", nrCupom, "CANCELAMENTO"));
        }

        private List<string> Extrato(string tabela, string nrCupom, string titulo)
        {
            // The whole table is read and the last matching row in result order is taken; LINQ's
            // Last throws InvalidOperationException when no row has this number.
            DataRow cupom = Dados.Get_DS("SELECT NUMEROCUPOM, ARQ_ASSINADO FROM " + tabela).Tables[0].Rows.Cast<DataRow>().Last(r => r["NUMEROCUPOM"].ToString() == nrCupom);
            xml.LoadXml(File.ReadAllText(cupom["ARQ_ASSINADO"].ToString()));
            // Each of these three takes the first element with that tag anywhere in the document.
            XmlElement inf = (XmlElement)xml.GetElementsByTagName("infCFe")[0];
            XmlElement emit = (XmlElement)xml.GetElementsByTagName("emit")[0];
            XmlElement total = (XmlElement)xml.GetElementsByTagName("total")[0];
            // The 48-dash rule sets the width that the padded lines below aim for.
            string linha = "".PadLeft(48, '-');
            List<string> t = new List<string>();
            // Trade name, then legal name, each left out when empty.
            t.AddRange(new[] { Campo(emit, "xFant"), Campo(emit, "xNome") }.Where(n => n.Length > 0));
            if (Campo(emit, "xLgr").Length > 0)
                t.Add(Campo(emit, "xLgr") + ", " + Campo(emit, "nro") + " " + Campo(emit, "xBairro") + " - " + Campo(emit, "xMun") + " " + Campo(emit, "CEP"));
            t.Add("CNPJ " + Campo(emit, "CNPJ") + "  IE " + Campo(emit, "IE") + "  IM " + Campo(emit, "IM"));
            t.Add(linha);
            t.Add("Extrato No. " + Campo("nCFe"));
            t.Add("CUPOM FISCAL ELETRÔNICO - SAT " + titulo);
            t.Add(linha);
            // Only the first child's text is printed, and only when dest has some text.
            XmlNode dest = xml.GetElementsByTagName("dest").Cast<XmlNode>().FirstOrDefault();
            if (dest != null && dest.InnerText.Length > 0)
                t.Add("CPF/CNPJ do Consumidor: " + dest.FirstChild.InnerText);
            if (tabela == "SAT_CUPOMCANCELADO")
            {
                t.Add("Cupom cancelado: " + Chave(inf.GetAttribute("chCanc")));
                t.Add("TOTAL R$ " + Campo(total, "vCFe"));
            }
            else
            {
                t.Add("#  CÓDIGO  DESCRIÇÃO  QTD  UN  VL UN R$  VL ITEM R$");
                foreach (XmlElement det in xml.GetElementsByTagName("det"))
                {
                    // nItem is left-padded with zeros to three digits, so item 7 prints as 007.
                    t.Add(det.GetAttribute("nItem").PadLeft(3, '0') + " " + Campo(det, "cProd") + " " + Campo(det, "xProd"));
                    t.Add("    " + Campo(det, "qCom") + " " + Campo(det, "uCom") + " X " + Campo(det, "vUnCom") + Campo(det, "vProd").PadLeft(20));
                    if (Campo(det, "vDesc").Length > 0)
                        t.Add("    desconto sobre item" + ("-" + Campo(det, "vDesc")).PadLeft(26));
                }
                // Label plus padding adds up to 48 when the value fits: "Total bruto de itens" is
                // 20 characters and the value is padded to 28; the subtotal, TOTAL, payment and
                // Troco lines follow the same sum.
                t.Add("Total bruto de itens" + Campo(total, "vProd").PadLeft(28));
                // The one-argument Campo searches the whole document, not just total.
                if (Campo("vDescSubtot").Length > 0)
                    t.Add("Desconto sobre subtotal" + ("-" + Campo("vDescSubtot")).PadLeft(25));
                if (Campo("vAcresSubtot").Length > 0)
                    t.Add("Acréscimo sobre subtotal" + Campo("vAcresSubtot").PadLeft(24));
                t.Add("TOTAL R$" + Campo(total, "vCFe").PadLeft(40));
                foreach (XmlElement mp in xml.GetElementsByTagName("MP"))
                    t.Add(MeioPagamento(Campo(mp, "cMP")).PadRight(30) + Campo(mp, "vMP").PadLeft(18));
                t.Add("Troco R$" + Campo("vTroco").PadLeft(40));
                t.Add(linha);
                t.Add(Campo("infCpl"));
                t.Add("Valor aproximado dos tributos deste cupom R$ " + Campo("vCFeLei12741"));
            }
            t.Add(linha);
            t.Add("SAT No. " + Campo("nserieSAT"));
            XmlElement ide = (XmlElement)xml.GetElementsByTagName("ide")[0];
            t.Add(Data(Campo(ide, "dEmi"), Campo(ide, "hEmi")));
            t.Add(Chave(inf.GetAttribute("Id")));
            return t;
        }

        private string Campo(string tag)
        {
            return Campo(xml.DocumentElement, tag);
        }

        private string Campo(XmlElement e, string tag)
        {
            XmlNode n = e.GetElementsByTagName(tag).Cast<XmlNode>().FirstOrDefault();
            return n == null ? "" : n.InnerText;
        }

        private string Chave(string id)
        {
            string chave = id.Replace("CFe", "");
            // The key is cut into length / 4 groups of four characters; for example, 44 digits
            // print as 11 space-separated groups.
            return string.Join(" ", Enumerable.Range(0, chave.Length / 4).Select(i => chave.Substring(i * 4, 4)));
        }

        private string Data(string dEmi, string hEmi)
        {
            // dEmi as yyyyMMdd and hEmi as HHmmss become dd/MM/yyyy - HH:mm:ss; any other lengths
            // are printed as received, joined by a space.
            return dEmi.Length == 8 && hEmi.Length == 6 ? dEmi.Substring(6, 2) + "/" + dEmi.Substring(4, 2) + "/" + dEmi.Substring(0, 4) + " - " + hEmi.Substring(0, 2) + ":" + hEmi.Substring(2, 2) + ":" + hEmi.Substring(4, 2) : dEmi + " " + hEmi;
        }

        private string MeioPagamento(string cMP)
        {
            // The code is left-padded to two digits first, so "1" matches "01"; any code not
            // listed prints as Outros.
            switch (cMP.PadLeft(2, '0'))
            {
                case "01": return "Dinheiro";
                case "02": return "Cheque";
                case "03": return "Cartão de Crédito";
                case "04": return "Cartão de Débito";
                case "05": return "Crédito Loja";
                case "10": return "Vale Alimentação";
                case "11": return "Vale Refeição";
                case "12": return "Vale Presente";
                case "13": return "Vale Combustível";
                default: return "Outros";
            }
        }

        private void Imprime(List<string> texto)
        {
            PrintDocument pd = new PrintDocument();
            pd.PrintPage += (object sender, PrintPageEventArgs e) =>
            {
                // A monospace font keeps the padded columns aligned.
                Font fonte = new Font("Courier New", 7);
                // Each line sits 11 page units below the one before; HasMorePages stays false, so
                // all lines go on one page.
                for (int i = 0; i < texto.Count; i++)
                    e.Graphics.DrawString(texto[i], fonte, Brushes.Black, new PointF(0, i * 11));
            };
            // Sends the page to the printer in the PrintDocument's default settings, which is the
            // system's default printer.
            pd.Print();
        }
    }
}
