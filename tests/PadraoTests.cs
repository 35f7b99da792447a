/*
 * Tests for ImpressoraECF, driven through the same calls the PAF window makes, once for each
 * printer brand and also in Sat mode. The constructor clears every table the tests write and seeds
 * a company, cash register, shift and one setting row. Each test then calls Abre or Nova to add
 * its own settings and build `ecf`. The Operador made with the instance answers message boxes and
 * other windows on a timer while the blocking calls run. Results are read from return codes (1 for
 * success), rows fetched through Um and Valor, the brand's paper-roll text file, and PDFs caught
 * by Pdf.Impresso.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using ECF_Padrao;
using Xunit;

namespace Tests
{
    /// <summary>ImpressoraECF driven as the PAF window drives it, per printer brand and for Sat.</summary>
    public class PadraoTests : IDisposable
    {
        /// <summary>
        /// The Operador lives as long as the test instance, so its timer is running for every call.
        /// A test changes only its Resposta and Janela handlers, and Dispose stops it.
        /// </summary>
        readonly Operador op = new Operador();
        ImpressoraECF ecf;

        public PadraoTests()
        {
            // One DELETE per table, joined with ";\n", the separator Banco.Sql splits on, so all
            // of them run in a single connection.
            Banco.Sql(string.Join(";\n", new[] { "CONFIG_DADOS", "EMPRESA", "CAIXA", "TURNO", "CLIENTE", "CLIENTE_CREDITO", "ECF_ABERTURADIA", "ECF_FECHADIA",
                "ECF_SUPRIMENTO", "ECF_SANGRIA", "ECF_ABRECUPOM", "ECF_VENDEITEM", "ECF_CANCELAITEM", "ECF_INICIAFECHAMENTO", "ECF_PAGAMENTO", "ECF_FECHACUPOM",
                "ECF_CANCELACUPOM", "ECF_REDUCAO", "SAT_NUMERACAO", "SAT_CUPOMAUTORIZADO", "SAT_CUPOMCANCELADO", "SAT_SHIPAY_QRCODE", "LOG" }.Select(t => "DELETE FROM " + t)));
            // The 4321 stored under setting 107 is the password that the day-closing test types
            // into GerenteLibera.
            Banco.Sql("INSERT INTO EMPRESA (CODIGO, FANTASIA, CNPJ, IE, IM, RAZAOSOCIAL) VALUES (1, 'POSTO MODELO', '11.222.333/0001-81', '111.222.333.444', '123', 'POSTO MODELO LTDA');\n" +
                "INSERT INTO CAIXA (CODIGO, EMPRESA) VALUES (1, 1);\nINSERT INTO TURNO (CODIGO, CAIXA) VALUES (1, 1);\n" +
                "INSERT INTO CONFIG_DADOS (CODIGO, DEFINICAO) VALUES (107, '4321')");
            File.Delete(Path.Combine(Banco.Pasta, "CUPOM.TXT"));
        }

        public void Dispose() => op.Dispose();

        /// <summary>
        /// `configs` is read as pairs of setting code and value. An odd count makes configs[i + 1]
        /// go out of range. The rows are inserted before the ImpressoraECF is built, so they are in
        /// place for its constructor and every later call.
        /// </summary>
        void Abre(modeloECF modelo, params string[] configs)
        {
            for (int i = 0; i < configs.Length; i += 2)
                Banco.Sql("INSERT INTO CONFIG_DADOS (CODIGO, DEFINICAO) VALUES (" + configs[i] + ", '" + configs[i + 1] + "')");
            ecf = new ImpressoraECF(modelo, new Configuracoes()) { Turno = 1, Usuario = 1, nCaixa = 1, nomeCaixa = "CAIXA 1", nomeTurno = "TURNO 1" };
        }

        /// <summary>
        /// Only the code, quantity and unit price vary. The description is "PRODUTO " plus the
        /// code, and every other argument is fixed, including tax code T1800.
        /// </summary>
        int Vende(string codigo, float qtd, float valor) =>
            ecf.Venderitem(codigo, "PRODUTO " + codigo, "T1800", qtd, valor, "UN", 0, "", 0, 0, DateTime.Today, "", "", "", "", "", "", 0, 0, 0, 1.5f, 0.9f, 0, "IBPT", "", 0);

        /// <summary>
        /// Returns the scalar as text, or null when the query yields no row.
        /// </summary>
        static string Um(string sql) => Banco.Sql(sql)?.ToString();

        static decimal Valor(string sql) => Convert.ToDecimal(Banco.Sql(sql));

        /// <summary>
        /// Feeds the Theory, so the sale test runs once for each of the five brands.
        /// </summary>
        public static object[][] Marcas = { new object[] { modeloECF.Bematech }, new object[] { modeloECF.Daruma }, new object[] { modeloECF.Elgin }, new object[] { modeloECF.Epson }, new object[] { modeloECF.Sweda } };

        /// <summary>
        /// Each brand writes its paper roll to ecf-&lt;brand in lower case&gt;-bobina.txt in the
        /// build folder. Nova deletes those files first, so the roll holds only this test's output.
        /// </summary>
        static string Bobina(modeloECF marca) => File.ReadAllText(Path.Combine(Banco.Pasta, "ecf-" + marca.ToString().ToLower() + "-bobina.txt"));

        void Nova(modeloECF marca)
        {
            foreach (string f in Directory.GetFiles(Banco.Pasta, "ecf-" + marca.ToString().ToLower() + "-*")) File.Delete(f);
            Abre(marca, "6", "1", "18", "1");
        }

        [Theory]
        [MemberData(nameof(Marcas))]
        public void Venda_e_cancelamento_na_impressora(modeloECF marca)
        {
            Nova(marca);
            // The serial number starts with the brand's first two letters in upper case, for
            // example "BE" for Bematech.
            Assert.StartsWith(marca.ToString().Substring(0, 2).ToUpper(), ecf.Serie);
            // Opening leaves one ECF_REDUCAO row for every brand except Elgin, which leaves none.
            Assert.Equal(marca == modeloECF.Elgin ? 0 : 1, Valor("SELECT COUNT(*) FROM ECF_REDUCAO"));
            Assert.Equal(1, ecf.Aberturadodia(100, "DINHEIRO"));
            Assert.Equal(1, ecf.CaixaSuprimento(50, "DINHEIRO", "TROCO"));
            Assert.Equal(1, ecf.CaixaSangria(30, "RECOLHA"));
            Assert.Equal(1, ecf.Gaveta());
            Assert.Equal(1, ecf.ComprovanteGerencial("RELATORIO DE TESTE"));
            Assert.Equal(1, ecf.EmiteTicketPV("123456789012"));
            Assert.Equal(new[] { 1, 1 }, new[] { ecf.VerificaECFLigada(), ecf.ResetaImpresora() });

            Assert.Equal(1, ecf.Abrecupom("52998224725", "MARIA"));
            ecf.ClienteCODIGO = 7;
            Assert.Equal(1, ecf.IdentificaConsumidor("52998224725", "MARIA", "RUA A"));
            // 2 × 10,00 is kept and 5,50 is cancelled, so vlCupom is 20. IniciaFechamentoCupom(1,
            // 0) brings the stored total to 19, and paying 50 stores 19 as paid and 50 as gross.
            Assert.Equal(new[] { 1, 1, 1 }, new[] { Vende("1", 2, 10), Vende("2", 1, 5.5f), ecf.CancelaItem(2) });
            Assert.Equal(20, ecf.vlCupom);
            Assert.Equal(new[] { 1, 1, 1 }, new[] { ecf.IniciaFechamentoCupom(1, 0), ecf.FormaPagamento("DINHEIRO", 50), ecf.FechaCupom() });
            string venda = ecf.nrCupom, cupom = "VIA DO CLIENTE", numero = "";
            // `cupom` first carries the text printed on the linked receipt. CancelaCupom then
            // overwrites it with the number of the cancelled second sale.
            Assert.Equal(1, ecf.ComprovanteVinculado("DINHEIRO", ref cupom));
            Assert.Equal(1, ecf.NumeroCupom(ref numero));

            Assert.Equal(1, ecf.Abrecupom("", ""));
            Assert.Equal(new[] { 1, 1, 1, 1 }, new[] { Vende("3", 1, 10), ecf.IniciaFechamentoCupom(0, 0), ecf.FormaPagamento("DINHEIRO", 10), ecf.FechaCupom() });
            Assert.Equal(1, ecf.CancelaCupom(ref cupom, 0));
            Assert.Equal(venda, Um("SELECT NUMEROCUPOM FROM ECF_ABRECUPOM WHERE CPFCNPJ='52998224725' AND NOMECLIENTE='MARIA' AND CLIENTE=7"));
            // Read as: opening balance 100, supply 50, withdrawal 30, total 19, one cancelled
            // item, paid 19, gross 50, the cancelled coupon's number and value 10, and all its
            // items flagged. Replace strips the ".0000" that the decimal columns carry.
            Assert.Equal("100|50|30|19|1|19|50|" + cupom + "|10|1", Um("SELECT CONCAT_WS('|', (SELECT SALDOINICIAL FROM ECF_ABERTURADIA), (SELECT SUPRIMENTO FROM ECF_SUPRIMENTO), " +
                "(SELECT SANGRIA FROM ECF_SANGRIA), (SELECT VLTOTAL FROM ECF_FECHACUPOM WHERE NUMEROCUPOM='" + venda + "'), (SELECT SUM(CANCELADO) FROM ECF_VENDEITEM WHERE NUMEROCUPOM='" + venda + "'), " +
                "(SELECT VALORPAGO FROM ECF_PAGAMENTO WHERE NUMEROCUPOM='" + venda + "'), (SELECT VLPAGOBRUTO FROM ECF_PAGAMENTO WHERE NUMEROCUPOM='" + venda + "'), " +
                "(SELECT NUMEROCUPOM FROM ECF_CANCELACUPOM), (SELECT VLCANCELADO FROM ECF_CANCELACUPOM), (SELECT CANCELADO FROM ECF_VENDEITEM WHERE NUMEROCUPOM='" + cupom + "'))").Replace(".0000", ""));
            string bobina = Bobina(marca);
            if (marca != modeloECF.Epson) Assert.Contains("Endereco: RUA A", bobina);     // Epson identifies on opening
            // Each entry is a regular expression that must match somewhere in the roll. The
            // opening balance of 100 is printed as a SUPRIMENTO line too.
            foreach (string linha in new[] { @"SUPRIMENTO +100,00", @"SUPRIMENTO +50,00", @"APRESENTE NO CAIXA\s+\[CODE128 123456789012\]", "COMPROVANTE CREDITO OU DEBITO(.*\n)+VIA DO CLIENTE", @"SANGRIA +30,00", @"\[gaveta acionada\]", "RELATORIO DE TESTE", "CPF/CNPJ consumidor: 52998224725", "CANCELAMENTO ITEM 002",
                @"DESCONTO R\$ +-1,00", @"TOTAL R\$ +19,00", "COO do cupom cancelado: " + cupom })
                Assert.Matches(linha, bobina);
        }

        [Fact]
        public void Leituras_X_e_Z_Sintegra_e_arquivo_do_PAF_assinado()
        {
            Nova(modeloECF.Bematech);
            string chave = Path.Combine(Banco.Pasta, "soften.key");
            // An RSA key is generated with openssl only when none is present, so later runs reuse
            // it.
            if (!File.Exists(chave)) Process.Start("openssl", "genrsa -out \"" + chave + "\" 1024").WaitForExit();
            ECFTests.LimpaArquivos();
            // Without sistema.conf, the developer data comes from the DESENVOLVEDOR row inserted
            // next.
            File.Delete(Path.Combine(Banco.Pasta, "sistema.conf"));
            Banco.Sql("DELETE FROM DESENVOLVEDOR;\nDELETE FROM MERCADORIA;\nDELETE FROM RELATIO60A;\n" +
                "INSERT INTO DESENVOLVEDOR (CODIGO, CNPJ, IE, IM, DENOMINACAO, APLICACAO, VERSAO, MD5, VERSAOER, cNacionalECF) VALUES (1, '99.888.777/0001-66', '1234', '55', 'SOFTWARE HOUSE', 'PAF', '1.0', 'ABC', '0105', '654321');\n" +
                "INSERT INTO MERCADORIA (CODIGO, DESCRICAO, UNIDADE, IAT, IPPT, SITUACAOTRIBUTARIA, VALORUNITARIO, ESTOQUE) VALUES (1, 'PRODUTO 1', 'UN', 'A', 'T', '1800', 10, 5)");
            Assert.Equal(new[] { 1, 1 }, new[] { ecf.TabMercadoria(""), ecf.Estoque("") });         // into the folder of the build
            string[] tabela = File.ReadAllLines(Path.Combine(Banco.Pasta, "Assinado", "TabMercadoria.txt")), estoque = File.ReadAllLines(Path.Combine(Banco.Pasta, "Assinado", "TabEstoque.txt"));
            // Each file is checked by the first two characters of every line, in order.
            Assert.Equal(new[] { "P1", "P2", "P9", "EA" }, tabela.Select(l => l.Substring(0, 2)));
            Assert.EndsWith("PRODUTO 1".PadRight(50) + "UN    ATT1800000000001000", tabela[1]);
            // A stock of 5 is written with three decimals as +000005000, followed by today's date.
            Assert.EndsWith("+000005000" + DateTime.Today.ToString("yyyyMMdd"), estoque[1]);
            // The sale adds 2 × 10 and 1 × 10, cancels the second item and is paid with 20.
            Assert.Equal(new[] { 1, 1, 1, 1, 1, 1, 1 }, new[] { ecf.Abrecupom("", ""), Vende("1", 2, 10), Vende("1", 1, 10), ecf.CancelaItem(2), ecf.IniciaFechamentoCupom(0, 0), ecf.FormaPagamento("DINHEIRO", 20), ecf.FechaCupom() });
            Assert.Equal(1, ecf.LeituraX());
            // Only the prompt starting "Deseja emitir" gets Yes. Every other question gets No.
            op.Resposta = t => t.StartsWith("Deseja emitir") ? DialogResult.Yes : DialogResult.No;
            Assert.Equal(1, ecf.ReducaoZ());
            Assert.Equal(new[] { "LEITURA X", "REDUCAO Z" }, Bobina(modeloECF.Bematech).Split('\n').Where(l => l.Contains("LEITURA X") || l.Contains("REDUCAO Z")).Select(l => l.Trim()));
            // The gross sale of 30 includes the cancelled item (20 + 10) and is stored in cents
            // with zero padding.
            Assert.Equal("000001|000003|00000000003000", Um("SELECT CONCAT_WS('|', CRZ, COO, VENDABRUTA) FROM ECF_REDUCAO WHERE DTMOVIMENTO=" + DateTime.Today.ToString("yyyyMMdd")));
            Assert.Equal(1, ecf.DadosReducaoZsintegra());
            Assert.Equal(DateTime.Today.ToString("yyyyMMdd") + "|" + ecf.Serie.Trim() + "|000001|000003|1", Um("SELECT CONCAT_WS('|', DATA, SERIE, COOINICIO, COOFIM, CRZ) FROM RELATIO60A"));

            ecf.MovimentoECF(DateTime.Today, DateTime.Today);
            // The file name is the value in cNacionalECF, then the serial padded or cut to 14
            // characters, then the date as ddMMyyyy. The test checks that its path was reported in
            // a message box.
            string arquivo = Path.Combine(Banco.Pasta, "Assinado", "654321" + ecf.Serie.PadRight(14).Substring(0, 14) + DateTime.Today.ToString("ddMMyyyy") + ".txt");
            Assert.Contains(op.Avisos, a => a.Contains(arquivo.Replace(Banco.Pasta, "")));
            string[] linhas = File.ReadAllLines(arquivo);
            Assert.Equal(new[] { "R01", "R02", "R03", "R03", "R04", "R05", "R05", "R07", "EAD" }, linhas.Select(l => l.Substring(0, 3)));
            Assert.Equal("000001000003000001" + DateTime.Today.ToString("yyyyMMdd"), linhas[1].Substring(46, 26));
            // The character after "T1800  " in each R05 line is N for the kept first item and S
            // for the cancelled second one.
            Assert.Equal("NS", string.Concat(linhas.Where(l => l.StartsWith("R05")).Select(l => l.Substring(l.IndexOf("T1800  ") + 7, 1))));
            Assert.EndsWith("DINHEIRO0000000002000", linhas[7]);
        }

        [Fact]
        public void Sat_venda_autorizada_impressa_segunda_via_e_cancelamento()
        {
            Abre(modeloECF.Sat);
            // These rows are what the SIEM pass needs: the payment's codPagSAT and the item's
            // codSIEM pointing to a tax row. The SAT_SHIPAY_QRCODE row marks coupon 1 as paid with
            // 19.
            Banco.Sql("DELETE FROM FORMAPAGAMENTO;\nDELETE FROM MERCADORIA;\nDELETE FROM TABELA_IMPOSTO;\nINSERT INTO FORMAPAGAMENTO (DESCRICAO, codPagSAT) VALUES ('DINHEIRO', 1);\n" +
                "INSERT INTO MERCADORIA (CODIGO, codSIEM) VALUES (1, '10');\nINSERT INTO TABELA_IMPOSTO (Codigo, NCM, CFOPpreferencial, TIPO_ICMS, ORIGEM_ICMS, ALIQUOTA_ICMS, " +
                "ALIQUOTA_BC_ICMS, TIPO_PIS, ALIQUOTA_BC_PIS, ALIQUOTA_PIS, TIPO_COFINS, ALIQUOTA_BC_COFINS, ALIQUOTA_COFINS, Unidade) VALUES (10, '22021000', '102', '00', '0', 18, 100, '01', 100, 1.65, '01', 100, 7.6, 'UN');\n" +
                "INSERT INTO SAT_SHIPAY_QRCODE (Codigo, CUPOM, Pago, Cancelado, ID_Pedido, Valor) VALUES (1, 1, 1, 0, 'P1', 19)");
            if (Directory.Exists(Path.Combine(Banco.Pasta, "CFE"))) Directory.Delete(Path.Combine(Banco.Pasta, "CFE"), true);
            // When FechaCupom shows Contagem, the handler runs one SIEM pass from inside that
            // window, which gets the sale authorised while FechaCupom waits. Informe windows are
            // accepted.
            op.Janela = f => { if (f is Contagem) Sat.EnviarPendentes(); if (f is Funcoes.Informe i) i.AcceptButton.PerformClick(); };
            Assert.Equal(new[] { 1, 1, 1, 1, 1 }, new[] { ecf.Aberturadodia(100, "DINHEIRO"), ecf.Abrecupom("52998224725", "MARIA"), Vende("1", 2, 10), ecf.IniciaFechamentoCupom(1, 0), ecf.FormaPagamento("DINHEIRO", 50) });
            ecf.impressao = true;
            string chave = null;
            // The mark can only be built after FechaCupom has stored the key. It drops the key's
            // first three characters and groups the rest in fours: "12345678" becomes "1234 5678",
            // as the key is printed on the extract.
            string extrato = Pdf.Impresso(() => Assert.Equal(1, ecf.FechaCupom()), () => chave = Regex.Replace(Um("SELECT CHAVE FROM SAT_CUPOMAUTORIZADO").Substring(3), "(.{4})(?!$)", "$1 "));
            Assert.StartsWith("Emitido com sucesso", Um("SELECT ERRO FROM SAT_CUPOMAUTORIZADO WHERE NUMEROCUPOM='00000001'"));
            // The extract number is six characters taken at offset 31 of the key without spaces.
            // The Sat extract prints amounts with a dot, such as 19.00, where the roll uses a
            // comma.
            foreach (string linha in new[] { "Extrato No. " + chave.Replace(" ", "").Substring(31, 6), "CPF/CNPJ do Consumidor: 52998224725", "001 10 PRODUTO 1", @"TOTAL R\$ +19.00", "Dinheiro +19.00" })
                Assert.Matches(linha, extrato);
            Assert.Contains("SEGUNDA VIA", Pdf.Impresso(ecf.SatSegundaVia, () => chave));

            string cupom = "";
            // The coupon is cancelled even though the refund cannot be done, which is reported in
            // a message box. The row holds 19 cancelled, all items and payments flagged, and an
            // empty LOG.
            Assert.Contains("CANCELAMENTO", Pdf.Impresso(() => Assert.Equal(1, ecf.CancelaCupom(ref cupom, 1)), () => "Cupom cancelado: " + chave));
            Assert.Contains(op.Avisos, a => a.StartsWith("Não foi possível realizar o estorno!"));
            Assert.Equal("00000001|19|1|1|0", Um("SELECT CONCAT_WS('|', NUMEROCUPOM, VLCANCELADO, (SELECT MIN(CANCELADO) FROM ECF_VENDEITEM), (SELECT MIN(CANCELADO) FROM ECF_PAGAMENTO), " +
                "(SELECT COUNT(*) FROM LOG)) FROM ECF_CANCELACUPOM").Replace(".0000", ""));
        }

        [Fact]
        public void Sat_sem_gerenciador_imprime_a_segunda_via_com_o_credito_do_cliente()
        {
            // Abre gets two setting pairs here, codes 96 and 104.
            Abre(modeloECF.Sat, "96", "JalmeVel", "104", "1");
            Banco.Sql("INSERT INTO CLIENTE (CODIGO, NOME) VALUES (7, 'MARIA');\nINSERT INTO CLIENTE_CREDITO (CLIENTE, VALOR, DATAHORAECF) VALUES (7, 30, NOW());\n" +
                "INSERT INTO CLIENTE_CREDITO (CLIENTE, VALOR, DATAHORAECF) VALUES (7, 12.5, NOW())");
            // consultaCredito sums the customer's credits: 30 + 12,50 = 42,50.
            Assert.Equal(42.5, ecf.consultaCredito(7));
            Assert.Equal(1, ecf.Aberturadodia(100, "DINHEIRO"));
            Assert.Equal(1, ecf.Abrecupom("52998224725", "MARIA"));
            Assert.Equal("00000001", ecf.nrCupom);
            Assert.Equal(1, Vende("1", 2, 10));
            Assert.Equal(1, Vende("2", 1, 5.5f));
            Assert.Equal(1, ecf.CancelaItem(2));
            // Cancelling the same item again returns 0 and reports "Item já cancelado!".
            Assert.Equal(0, ecf.CancelaItem(2));
            Assert.Contains("Item já cancelado!", op.Avisos);
            Assert.Equal(20, ecf.vlCupom);
            Assert.Equal(1, ecf.IniciaFechamentoCupom(1, 0));
            Assert.Equal(1, ecf.FormaPagamento("DINHEIRO", 50));
            ecf.ClienteCODIGO = 7;
            ecf.ClienteNOME = "MARIA";
            ecf.impressao = true;
            // With customer 7 set before closing, the second copy prints the 42,50 balance. The 1
            // passed at closing brings the stored total from 20 to 19.
            Assert.Contains("SALDO CARTAO MÊS: 42,50", Pdf.Impresso(() => Assert.Equal(1, ecf.FechaCupom()), () => "CLIENTE: MARIA"));
            Assert.Equal(19m, Valor("SELECT VLTOTAL FROM ECF_FECHACUPOM WHERE NUMEROCUPOM='00000001'"));
        }

        [Fact]
        public void Fecha_o_dia_so_com_o_gerente_e_a_confirmacao_e_mostra_o_movimento()
        {
            Abre(modeloECF.Sat);
            Assert.Equal(1, ecf.Aberturadodia(100, "DINHEIRO"));
            string relatorio = null;
            // The manager window gets the 4321 seeded in the constructor. The movement window's
            // first control text is saved before the window is closed.
            op.Janela = f =>
            {
                if (f is Funcoes.GerenteLibera g) { g.txtSenha.Text = "4321"; g.btnOK.PerformClick(); }
                if (f is ExibeMovimentoDia m) { relatorio = m.Controls[0].Text; m.Close(); }
            };
            // When every question is answered No, the closing returns 0, writes no ECF_FECHADIA
            // row, and the day can still be opened.
            op.Resposta = t => DialogResult.No;
            Assert.Equal(0, ecf.Fechamentododia());
            Assert.Equal(0, Valor("SELECT COUNT(*) FROM ECF_FECHADIA"));
            Assert.Equal(1, ecf.Aberturadodia(100, "DINHEIRO"));

            // Every prompt but the one starting "Deseja CANCELAR" is answered Yes, so the closing
            // goes through.
            op.Resposta = t => t.StartsWith("Deseja CANCELAR") ? DialogResult.No : DialogResult.Yes;
            Assert.Equal(1, ecf.Fechamentododia());
            Assert.Equal(1, Valor("SELECT COUNT(*) FROM ECF_FECHADIA"));
            // The movement window shows the path of report 2.rpt and a selection formula for
            // today's date as MM/dd/yyyy. Backslashes are turned into slashes before comparing.
            Assert.Equal(Path.Combine(Banco.Pasta, "2.rpt") + Environment.NewLine + "{ECF_ABRECUPOM.DataCupom}=#" + DateTime.Today.ToString("MM/dd/yyyy") + "#", relatorio.Replace("\\", "/"));
            // Once the day is closed, opening again returns 0 and shows "Caixa/Turno Fechado".
            Assert.Equal(0, ecf.Aberturadodia(100, "DINHEIRO"));
            Assert.Contains("Caixa/Turno Fechado", op.Avisos);

            var relacao = new ExibeRelacaoDia();
            relacao.carregaRelatorio(DateTime.Today.ToString("MM/dd/yyyy"));
            // The day list is printed to PDF. It is matched by its formula, which selects dates
            // from today on.
            Assert.Contains("2.rpt", Pdf.Impresso(relacao.Emitir, () => "{ECF_ABRECUPOM.DataCupom}>=#" + DateTime.Today.ToString("MM/dd/yyyy") + "#"));
        }

        [Fact]
        public void Sat_nao_cancela_cupom_autorizado_ha_mais_de_30_minutos()
        {
            Abre(modeloECF.Sat);
            // Coupon 5 is recorded as authorised 40 minutes ago, with its timestamp written as
            // yyyyMMddHHmmss.
            Banco.Sql("INSERT INTO SAT_NUMERACAO (nCupom) VALUES (5);\nINSERT INTO SAT_CUPOMAUTORIZADO (NUMEROCUPOM, ERRO, TIMEST) VALUES ('00000005', 'Emitido com sucesso', '" +
                DateTime.Now.AddMinutes(-40).ToString("yyyyMMddHHmmss") + "')");
            string pedido = null;
            op.Janela = f => { if (f is Funcoes.Informe i) { pedido = i.txtValor.Text; i.AcceptButton.PerformClick(); } };
            string cupom = "";
            // CancelaCupom returns 2, shows coupon 00000005 in an Informe window and writes no
            // cancellation row.
            Assert.Equal(2, ecf.CancelaCupom(ref cupom, 0));
            Assert.Equal("00000005", pedido);
            Assert.Equal(0, Valor("SELECT COUNT(*) FROM ECF_CANCELACUPOM"));
        }
    }

    /// <summary>
    /// Answers the windows a job opens while it runs: message boxes are recorded in Avisos and
    /// answered by Resposta (OK-only boxes with OK); any other form is handed to Janela once.
    /// </summary>
    public class Operador : IDisposable
    {
        /// <summary>
        /// Keeps the text of every message box, in the order they were seen.
        /// </summary>
        public readonly List<string> Avisos = new List<string>();
        /// <summary>
        /// The default answers Yes to every question, and the tests replace it as needed.
        /// </summary>
        public Func<string, DialogResult> Resposta = texto => DialogResult.Yes;
        public Action<Form> Janela = f => { };
        /// <summary>
        /// A form is handled only on the tick where Add first succeeds. A box that stays open for
        /// several ticks is not answered twice.
        /// </summary>
        readonly HashSet<Form> vistos = new HashSet<Form>();
        /// <summary>
        /// A WinForms timer ticks on the UI thread and keeps firing inside the message loop that a
        /// modal ShowDialog or MessageBox runs, so it can answer while the test's call blocks.
        /// </summary>
        readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };

        public Operador()
        {
            timer.Tick += (s, e) =>
            {
                // OpenForms is copied with ToList first because answering a form can close it,
                // which changes the collection.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (!f.Visible || !vistos.Add(f)) continue;
                    Type t = f.GetType();
                    // Any form other than a message box is passed to Janela.
                    if (t.Name != "MessageBoxForm") { Janela(f); continue; }
                    // The box's text and buttons are read from private fields of its type by
                    // reflection.
                    string texto = (string)t.GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
                    var botoes = (MessageBoxButtons)t.GetField("msgbox_buttons", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
                    Avisos.Add(texto);
                    // Setting DialogResult on a modal form closes it. Boxes with only an OK button
                    // always get OK, and any other box gets what Resposta returns for its text.
                    f.DialogResult = botoes == MessageBoxButtons.OK ? DialogResult.OK : Resposta(texto);
                }
            };
            timer.Start();
        }

        public void Dispose() => timer.Dispose();
    }

    /// <summary>
    /// Text of the PDF the CUPS PDF printer writes for an action: the first new file (the printer is
    /// shared) whose text contains the mark, which is read once the action has run.
    /// </summary>
    public static class Pdf
    {
        /// <summary>
        /// The folder in the user's profile where the PDF printer writes its files.
        /// </summary>
        static readonly string Pasta = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");

        public static string Impresso(Action acao, Func<string> marca)
        {
            Directory.CreateDirectory(Pasta);
            // The files already present are recorded first, so only PDFs created by this action
            // are considered.
            var antes = new HashSet<string>(Directory.GetFiles(Pasta));
            acao();
            // The mark is computed after the action because it can depend on data the action
            // stores, such as a Sat key.
            string m = marca();
            // Polls every 300 ms for up to 60 s. A new file whose text does not yet hold the mark
            // is read again on the next pass, which covers a PDF still being written.
            for (var fim = DateTime.Now.AddSeconds(60); DateTime.Now < fim; Thread.Sleep(300))
            {
                string texto = Directory.GetFiles(Pasta).Where(a => !antes.Contains(a)).Select(Texto).FirstOrDefault(t => t.Contains(m));
                if (texto != null) return texto;
            }
            // If no new PDF holds the mark in time, the result is an empty string, which fails the
            // later Contains or Matches.
            return "";
        }

        static string Texto(string arquivo)
        {
            // pdftotext writes the text, with its page layout kept, to standard output as UTF-8.
            var p = Process.Start(new ProcessStartInfo("pdftotext", "-enc UTF-8 -layout \"" + arquivo + "\" -") { RedirectStandardOutput = true, UseShellExecute = false, StandardOutputEncoding = System.Text.Encoding.UTF8 });
            // All the output is read before WaitForExit, so the process is never left waiting on a
            // full output pipe.
            string texto = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return texto;
        }
    }
}
