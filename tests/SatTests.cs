/*
 * Drives sat_ecf's Gerenciador window and the Sat helper against the PDV 1, 2 and 3 databases and
 * SIEM. The tests check that closed coupons are sent, cancelled, listed, exported, unblocked and
 * served over TCP. The constructor calls Sat.Configurar, rebuilds payment, goods and tax rows in
 * both PDV databases and clears SIEM and the CFE folder. It also starts a timer that closes and
 * records every other visible form, so a stray dialog fails a test instead of hanging it. Venda
 * writes one coupon across the five ECF tables. Abrir shows the window with its timer off, and
 * Tick runs that timer's handler by reflection, so each send cycle happens exactly when a test
 * asks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using sat_ecf;
using Xunit;

namespace Tests
{
    /// <summary>sat_ecf's window (Gerenciador) against pdv1, pdv2 and siem, with the SAT stand-in.</summary>
    public class SatTests : IDisposable
    {
        /// <summary>
        /// g stays null until Abrir; the watchdog skips it and Dispose closes it only when set.
        /// </summary>
        private Gerenciador g;
        private readonly List<string> dialogos = new List<string>();
        /// <summary>
        /// A Windows Forms timer fires through the thread's message loop, which a modal dialog
        /// keeps running. It can therefore close a dialog from inside the call that opened it.
        /// </summary>
        private readonly System.Windows.Forms.Timer vigia = new System.Windows.Forms.Timer { Interval = 200 };

        public SatTests()
        {
            Sat.Configurar();
            // Both PDV databases get the same rows. codSIEM links goods to tax rows: codes
            // 7891000100103 and 7891000100110 use row 10 (ICMS 00 at 18 %) and 7891000100127 uses
            // row 40 (ICMS 40 at 0). Every row has PIS 1.65 % and COFINS 7.6 %.
            foreach (string ini in new[] { "DBPdv1.ini", "DBPdv2.ini" })
                Banco.Sql("DELETE FROM ECF_ABRECUPOM;\nDELETE FROM ECF_VENDEITEM;\nDELETE FROM ECF_INICIAFECHAMENTO;\nDELETE FROM ECF_PAGAMENTO;\n" +
                    "DELETE FROM ECF_FECHACUPOM;\nDELETE FROM ECF_CANCELACUPOM;\nDELETE FROM SAT_CUPOMAUTORIZADO;\nDELETE FROM SAT_CUPOMCANCELADO;\n" +
                    "DELETE FROM SAT_VENDEITEM;\nDELETE FROM SAT_PRINCIPAL;\nDELETE FROM CONFIG_DADOS WHERE CODIGO = 90;\nDELETE FROM FORMAPAGAMENTO;\n" +
                    "DELETE FROM MERCADORIA;\nDELETE FROM TABELA_IMPOSTO;\nINSERT INTO FORMAPAGAMENTO (DESCRICAO, codPagSAT) VALUES ('DINHEIRO', 1);\n" +
                    "INSERT INTO MERCADORIA (CODIGO, codSIEM) VALUES (7891000100103, '10'), (7891000100110, '10'), (7891000100127, '40');\nINSERT INTO TABELA_IMPOSTO (Codigo, NCM, CFOPpreferencial, TIPO_ICMS, " +
                    "ORIGEM_ICMS, ALIQUOTA_ICMS, ALIQUOTA_BC_ICMS, TIPO_PIS, ALIQUOTA_BC_PIS, ALIQUOTA_PIS, TIPO_COFINS, ALIQUOTA_BC_COFINS, ALIQUOTA_COFINS, Unidade) " +
                    "VALUES (10, '22021000', '102', '00', '0', 18, 100, '01', 100, 1.65, '01', 100, 7.6, 'UN'), (40, '22021000', '102', '40', '0', 0, 100, '01', 100, 1.65, '01', 100, 7.6, 'UN')", ini);
            Banco.Sql("DELETE FROM SAT_VENDEITEM;\nDELETE FROM SAT_PRINCIPAL", "DBSiem.ini");
            // Signed XML and block files from earlier runs are removed so file checks see only
            // this run's output.
            if (Directory.Exists(Path.Combine(Banco.Pasta, "CFE"))) Directory.Delete(Path.Combine(Banco.Pasta, "CFE"), true);
            // Any message box or dialog is closed and noted, so a test fails instead of hanging.
            vigia.Tick += (s, e) =>
            {
                // The list is copied first because closing a form changes OpenForms during the
                // loop. The record is the title plus every control's text, which Assert.Empty and
                // the error test read.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != g && f.Visible).ToList())
                {
                    dialogos.Add(f.Text + ": " + string.Join(" ", f.Controls.Cast<Control>().Select(c => c.Text)));
                    f.Close();
                }
            };
            vigia.Start();
        }

        public void Dispose()
        {
            vigia.Dispose();
            // Some tests never open the window, so g may still be null.
            g?.Close();
            g?.Dispose();
        }

        /// <summary>A sale of qtd x unitario, then one unit of each of outros (codes 7891000100110, 7891000100127), with a subtotal discount or surcharge.</summary>
        private static void Venda(string ini, string cupom, decimal qtd, decimal unitario, decimal desconto, decimal pago, decimal acrescimo = 0, params decimal[] outros)
        {
            // Invariant culture writes 33.33 with a dot, which the SQL needs; a comma culture
            // would split the value.
            string n(decimal v) => v.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // For coupon 102: 33.33 + 33.33 + 33.34 + 10 = 110; for 103: 100 − 10 = 90. pago is
            // stored apart from this total, so a short payment can be written, as 601 does.
            decimal total = qtd * unitario + outros.Sum() - desconto + acrescimo;
            // The first item is always 7891000100103. Extra item i gets 7891000100110 + 17 × i: i
            // = 0 gives ...110 and i = 1 gives ...127, the item without ICMS.
            Banco.Sql("INSERT INTO ECF_ABRECUPOM (SERIE, NUMEROCUPOM, CPFCNPJ) VALUES ('CFe-SAT', '" + cupom + "', '123.456.789-09');\n" +
                "INSERT INTO ECF_VENDEITEM (SERIE, NUMEROCUPOM, ITEMORDEM, CODIGOITEM, DESCRICAOITEM, QUANTIDADEITEM, VLUNITARIOITEM, VLTOTALITEM, VLDESCONTO, VLACRESCIMO) " +
                "VALUES ('CFe-SAT', '" + cupom + "', 1, '7891000100103', 'REFRIGERANTE', " + n(qtd) + ", " + n(unitario) + ", " + n(qtd * unitario) + ", 0, 0)" +
                string.Concat(outros.Select((v, i) => ", ('CFe-SAT', '" + cupom + "', " + (i + 2) + ", '" + (7891000100110 + 17 * i) + "', 'SUCO', 1, " + n(v) + ", " + n(v) + ", 0, 0)")) + ";\n" +
                "INSERT INTO ECF_INICIAFECHAMENTO (SERIE, NUMEROCUPOM, VLTOTALCUPOM, VLDESCONTOTOTAL, VLACRESCIMOTOTAL) VALUES ('CFe-SAT', '" + cupom + "', " + n(total) + ", " + n(desconto) + ", " + n(acrescimo) + ");\n" +
                "INSERT INTO ECF_PAGAMENTO (SERIE, NUMEROCUPOM, FORMAPAGAMENTO, VALORPAGO) VALUES ('CFe-SAT', '" + cupom + "', 'DINHEIRO', " + n(pago) + ");\n" +
                "INSERT INTO ECF_FECHACUPOM (SERIE, NUMEROCUPOM, VLTOTAL) VALUES ('CFe-SAT', '" + cupom + "', " + n(total) + ")", ini);
        }

        /// <summary>Opens the window as the program does (Load runs); its timer is then driven by the test.</summary>
        private void Abrir()
        {
            g = new Gerenciador();
            // Show runs the form's Load, as a normal start does.
            g.Show();
            // Tempo is switched off so the window's own cycle never runs alongside the test's
            // explicit ones.
            Campo<System.Windows.Forms.Timer>("Tempo").Enabled = false;
        }

        private void Tick()
        {
            Sat.Executar(g, "Tempo_Tick", null, EventArgs.Empty);
            // Tempo is disabled again after the handler returns, so it stays off between the
            // test's explicit cycles.
            Campo<System.Windows.Forms.Timer>("Tempo").Enabled = false;
        }

        /// <summary>
        /// Searches public and non-public instance fields of alvo's runtime type, defaulting to the
        /// window. A wrong name gives a null field and a NullReferenceException; a wrong T gives an
        /// InvalidCastException.
        /// </summary>
        private T Campo<T>(string nome, object alvo = null) =>
            (T)(alvo ?? g).GetType().GetField(nome, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(alvo ?? g);

        /// <summary>
        /// The scalar is converted with Convert.ToString; queries without an ini go to PDV 1.
        /// </summary>
        private static string Valor(string sql, string ini = "DBPdv1.ini") => Convert.ToString(Banco.Sql(sql, ini));

        private static void Esperar(Func<bool> condicao)
        {
            // Waits at most 200 × 50 ms = 10 s and pumps messages each time, so work posted to the
            // window, such as log lines, runs meanwhile.
            for (int i = 0; i < 200 && !condicao(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            Assert.True(condicao());
        }

        [Fact]
        public void Envia_vendas_pendentes_dos_dois_PDVs()
        {
            // 2 × 5 = 10, paid 20; PDV 2's 201 is 3 × 2.5 − 0.5 = 7, paid 7.
            Venda("DBPdv1.ini", "101", 2, 5, 0, 20);
            Venda("DBPdv2.ini", "201", 3, 2.5m, 0.5m, 7);
            // An ampersand in the description must not stop 201 from being sent; its VLTOTAL is
            // checked below.
            Banco.Sql("UPDATE ECF_VENDEITEM SET DESCRICAOITEM = 'AGUA & SUCO' WHERE NUMEROCUPOM = '201'", "DBPdv2.ini");
            // A subtotal surcharge and a subtotal discount of 10,00 spread over 33,33 + 33,33 + 33,34; the last item has no ICMS rate.
            Venda("DBPdv1.ini", "102", 1, 33.33m, 0, 110, 10, 33.33m, 33.34m);
            Venda("DBPdv1.ini", "103", 1, 33.33m, 10, 90, 0, 33.33m, 33.34m);

            // Both PDVs' pending sales are sent without the window.
            Sat.EnviarPendentes();

            Assert.StartsWith("Emitido com sucesso", Valor("SELECT ERRO FROM SAT_CUPOMAUTORIZADO WHERE NUMEROCUPOM = '101'"));
            Assert.Matches(@"^CFe\d{44}$", Valor("SELECT CHAVE FROM SAT_CUPOMAUTORIZADO WHERE NUMEROCUPOM = '101'"));
            Assert.Equal("10.0000", Valor("SELECT CAST(VLTOTAL AS CHAR) FROM SAT_CUPOMAUTORIZADO WHERE NUMEROCUPOM = '101'"));
            Assert.Equal("7.0000", Valor("SELECT CAST(VLTOTAL AS CHAR) FROM SAT_CUPOMAUTORIZADO WHERE NUMEROCUPOM = '201'", "DBPdv2.ini"));
            // SAT 1 marks the coupon as sent, and BLOCK_ENVIO 0 means it is not blocked.
            Assert.Equal("1|0", Valor("SELECT CONCAT(SAT, '|', BLOCK_ENVIO) FROM ECF_FECHACUPOM WHERE NUMEROCUPOM = '101'"));
            Assert.Equal("1", Valor("SELECT SAT + 0 FROM ECF_FECHACUPOM WHERE NUMEROCUPOM = '201'", "DBPdv2.ini"));
            Assert.True(File.Exists(Valor("SELECT ARQ_ASSINADO FROM SAT_CUPOMAUTORIZADO WHERE NUMEROCUPOM = '101'")));
            // Taxes of the signed CF-e: ICMS 18 % of 10,00, PIS 1,65 %, COFINS 7,6 %, in the PDV and in SIEM.
            Assert.Equal("10,00|1,80|0,17|0,76|1,65", Valor("SELECT CONCAT_WS('|', vItem, vlICMS, vlPIS, vlCOFINS, ALIQ_PIS) FROM SAT_VENDEITEM WHERE nCFe = '101'"));
            // SIEM keeps the values per PDV. PIS 1,65 % of 10,00 is 0,165, stored as 0,17.
            Assert.Equal("1,80", Valor("SELECT vlICMS FROM SAT_VENDEITEM WHERE nCFe = '101' AND PDV = 1", "DBSiem.ini"));
            Assert.Equal("7,00", Valor("SELECT vItem FROM SAT_VENDEITEM WHERE nCFe = '201' AND PDV = 2", "DBSiem.ini"));
            // 101 and 201 have one item each and 102 and 103 three each, so 8 rows.
            Assert.Equal("8", Valor("SELECT COUNT(*) FROM SAT_PRINCIPAL", "DBSiem.ini"));     // a header row per item
            // The largest base takes the rounding cent, so the CF-e totals the coupon.
            Assert.Equal("110.0000|90.0000", Valor("SELECT GROUP_CONCAT(CAST(VLTOTAL AS CHAR) ORDER BY NUMEROCUPOM SEPARATOR '|') FROM SAT_CUPOMAUTORIZADO WHERE NUMEROCUPOM IN ('102', '103')"));
            // The 10,00 discount is shared in proportion: 3,33, 3,33, and 3,34 on the largest base
            // 33,34, which sums to 10. Each item ends at 30,00 and the PIS base follows it.
            Assert.Equal("30,00/30,00|30,00/30,00|30,00/30,00", Valor("SELECT GROUP_CONCAT(CONCAT(vItem, '/', VL_BC_PIS) ORDER BY Numerico SEPARATOR '|') FROM SAT_VENDEITEM WHERE nCFe = '103'"));
            // Item 40 has ICMS type 40, so SIEM stores a zero base and rate.
            Assert.Equal("0|0", Valor("SELECT CONCAT(VL_BC_ICMS, '|', ALIQ_ICMS) FROM SAT_VENDEITEM WHERE nCFe = '102' AND cProd = '40'", "DBSiem.ini"));
            Assert.Empty(dialogos);
        }

        [Fact]
        public void Envia_cancelamento_e_marca_os_itens()
        {
            Venda("DBPdv1.ini", "301", 1, 4, 0, 4);
            Abrir();
            // The first cycle authorizes 301; the cancellation row is inserted only after, so the
            // second cycle sends the cancellation.
            Tick();
            Banco.Sql("INSERT INTO ECF_CANCELACUPOM (SERIE, NUMEROCUPOM, VLCANCELADO) VALUES ('CFe-SAT', '301', 4)", "DBPdv1.ini");
            Tick();

            Assert.Contains("cancelado com sucesso", Valor("SELECT ERRO FROM SAT_CUPOMCANCELADO WHERE NUMEROCUPOM = '301'"));
            // The cancellation gets its own key, different from the sale's.
            Assert.NotEqual(Valor("SELECT CHAVE FROM SAT_CUPOMAUTORIZADO WHERE NUMEROCUPOM = '301'"), Valor("SELECT CHAVE FROM SAT_CUPOMCANCELADO WHERE NUMEROCUPOM = '301'"));
            Assert.Equal("4.0000", Valor("SELECT CAST(VLTOTAL AS CHAR) FROM SAT_CUPOMCANCELADO WHERE NUMEROCUPOM = '301'"));
            Assert.Equal("1", Valor("SELECT SAT + 0 FROM ECF_CANCELACUPOM WHERE NUMEROCUPOM = '301'"));
            // The items of a cancelled coupon are flagged in SAT_VENDEITEM.
            Assert.Equal("1", Valor("SELECT CANCELADO + 0 FROM SAT_VENDEITEM WHERE nCFe = '301'"));

            // PDV 1's 302 is no longer the SAT's last sale once PDV 2's 303 is sent: its cancellation is refused, 303's goes through.
            Venda("DBPdv1.ini", "302", 1, 4, 0, 4);
            Venda("DBPdv2.ini", "303", 1, 4, 0, 4);
            // A single cycle sends both sales, so 303 becomes the SAT's last sale after 302.
            Tick();
            Banco.Sql("INSERT INTO ECF_CANCELACUPOM (SERIE, NUMEROCUPOM, VLCANCELADO) VALUES ('CFe-SAT', '302', 4)", "DBPdv1.ini");
            Banco.Sql("INSERT INTO ECF_CANCELACUPOM (SERIE, NUMEROCUPOM, VLCANCELADO) VALUES ('CFe-SAT', '303', 4)", "DBPdv2.ini");
            Tick();
            // 302 has no cancellation row and its items stay unflagged.
            Assert.Equal("0|0", Valor("SELECT CONCAT((SELECT COUNT(*) FROM SAT_CUPOMCANCELADO WHERE NUMEROCUPOM = '302'), '|', CANCELADO + 0) FROM SAT_VENDEITEM WHERE nCFe = '302'"));
            Assert.Equal("1", Valor("SELECT CANCELADO + 0 FROM SAT_VENDEITEM WHERE nCFe = '303'", "DBPdv2.ini"));
            Assert.Empty(dialogos);
        }

        [Fact]
        public void Lista_por_PDV_e_periodo_com_filtros_cores_e_contagens()
        {
            // Each coupon is closed with SAT 1. A null erro or cancelado skips that row, and the
            // keys are CFe plus the number, with a 9 added for the cancellation. bloqueado fills
            // BLOCK_ENVIO.
            string linha(string cupom, string data, string erro, string cancelado, int bloqueado) =>
                "INSERT INTO ECF_ABRECUPOM (SERIE, NUMEROCUPOM, DataCupom) VALUES ('CFe-SAT', '" + cupom + "', '" + data + "');\n" +
                "INSERT INTO ECF_FECHACUPOM (SERIE, NUMEROCUPOM, SAT, BLOCK_ENVIO) VALUES ('CFe-SAT', '" + cupom + "', 1, " + bloqueado + ");\n" +
                (erro == null ? "" : "INSERT INTO SAT_CUPOMAUTORIZADO (SERIE, NUMEROCUPOM, VLTOTAL, ERRO, CHAVE) VALUES ('CFe-SAT', '" + cupom + "', 5, '" + erro + "', 'CFe" + cupom + "');\n") +
                (cancelado == null ? "" : "INSERT INTO SAT_CUPOMCANCELADO (SERIE, NUMEROCUPOM, VLTOTAL, ERRO, CHAVE) VALUES ('CFe-SAT', '" + cupom + "', 5, '" + cancelado + "', 'CFe9" + cupom + "');\n");
            // The last statement's trailing ";\n" is trimmed. 402 has an upper-case status, 404 is
            // blocked without authorization, and 406 has an empty cancellation text.
            Banco.Sql(linha("401", "2024-02-05", "Emitido com sucesso + conteúdo notas.", null, 0) + linha("402", "2024-01-20", "EMITIDO COM SUCESSO", null, 0) +
                linha("403", "2024-02-01", "Emitido com sucesso + conteúdo notas.", "Cupom cancelado com sucesso + conteúdo CF-e-SAT cancelado.", 0) +
                linha("404", "2024-02-09", null, null, 1) + linha("405", "2024-01-14", "Emitido com sucesso", null, 0) +
                linha("406", "2023-05-05", "Emitido com sucesso", "", 0).TrimEnd('\n', ';'), "DBPdv1.ini");
            Banco.Sql(linha("501", "2024-02-02", "Emitido com sucesso", null, 0).TrimEnd('\n', ';'), "DBPdv2.ini");
            // PDV 3 is set up only here, since the constructor leaves it untouched.
            Banco.Sql("DELETE FROM ECF_ABRECUPOM;\nDELETE FROM ECF_FECHACUPOM;\nDELETE FROM SAT_CUPOMAUTORIZADO;\n" + linha("701", "2024-02-03", "Emitido com sucesso", null, 0).TrimEnd('\n', ';'), "DBPdv3.ini");
            // SIEM setting 174 is set to 3 before the window opens; a third PDV button later lists
            // 701.
            Banco.Sql("UPDATE CD_CONFIG_DEFINE SET RESULTADO = '3' WHERE CAMPO = '174'", "DBSiem.ini");
            Abrir();
            DataGridView grade = Campo<DataGridView>("dgVendas");
            Campo<DateTimePicker>("DataInicial").Value = new DateTime(2024, 1, 15);
            // 405 falls before the start date and 406 a year earlier, so PDV 1's range holds 401
            // to 404.
            Campo<DateTimePicker>("DataFinal").Value = new DateTime(2024, 2, 10);
            string cupons() => string.Join(",", grade.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value));
            string rotulos() => Campo<Label>("lblAutorizadas").Text + "|" + Campo<Label>("lblCanceladas").Text;

            Sat.Executar(g, "btnLocalizar_Click", null, EventArgs.Empty);
            // Rows come in descending coupon number (403, 402, 401), not date order, and blocked
            // 404 is left out.
            Assert.Equal("403,402,401", cupons());
            // The upper-case "EMITIDO COM SUCESSO" of 402 still counts, giving 2 authorized (401,
            // 402) and 1 cancelled (403).
            Assert.Equal("Autorizadas: 2|Canceladas: 1", rotulos());
            // The DataGridView indexer takes column first, so [0, 1] is row 1 (402). Cancelled
            // rows are yellow and authorized rows green.
            Assert.Equal(Color.FromArgb(255, 255, 128), grade[0, 0].Style.BackColor);
            Assert.Equal(Color.FromArgb(128, 255, 128), grade[0, 1].Style.BackColor);

            // Each label filters the list: authorized only, then cancelled only.
            Sat.Executar(g, "lblAutorizadas_Click", null, EventArgs.Empty);
            Assert.Equal("402,401", cupons());
            Sat.Executar(g, "lblCanceladas_Click", null, EventArgs.Empty);
            Assert.Equal("403", cupons());
            // With checkBox1 on, only blocked coupons are listed, coloured orange-red.
            Campo<CheckBox>("checkBox1").Checked = true;
            Sat.Executar(g, "checkBox1_Click", null, EventArgs.Empty);
            Assert.Equal("404", cupons());
            Assert.Equal(Color.FromArgb(255, 69, 0), grade[0, 0].Style.BackColor);
            Campo<CheckBox>("checkBox1").Checked = false;
            // Changing the PDV selection reloads the list with no button press.
            Campo<ComboBox>("comboBox1").SelectedIndex = 1;
            Assert.Equal("501", cupons());
            // Each PDV button lists its own PDV.
            foreach (var pdv in new[] { ("rbPDV2", "501"), ("rbPDV3", "701"), ("rbPDV1", "403,402,401") })
            {
                Campo<RadioButton>(pdv.Item1).Checked = true;
                Assert.Equal(pdv.Item2, cupons());
            }
            Assert.Empty(dialogos);

            // A start date after the end date makes btnLocalizar_Click show a message beginning
            // "ERRO:", which the watchdog records.
            Campo<DateTimePicker>("DataInicial").Value = new DateTime(2024, 2, 11);
            Sat.Executar(g, "btnLocalizar_Click", null, EventArgs.Empty);
            Assert.StartsWith("ERRO:", dialogos.Single());
        }

        [Fact]
        public void Exporta_os_XML_da_lista_para_a_pasta_escolhida()
        {
            string cfe = Path.Combine(Banco.Pasta, "CFE"), destino = Path.Combine(Path.GetTempPath(), "sat-exporta");
            // A coupon's key is "CFe" plus 44 digits; these repeated digits make the exported
            // names easy to predict.
            string chave = new string('1', 44), cancelada = new string('2', 44);
            Directory.CreateDirectory(cfe);
            if (Directory.Exists(destino)) Directory.Delete(destino, true);
            Directory.CreateDirectory(destino);
            File.WriteAllText(Path.Combine(cfe, "venda.XML"), "<CFe/>");
            File.WriteAllText(Path.Combine(cfe, "canc.XML"), "<CFe/>");
            // The cancellation's status text is in upper case.
            Banco.Sql("INSERT INTO ECF_ABRECUPOM (SERIE, NUMEROCUPOM, DataCupom) VALUES ('CFe-SAT', '801', '2024-03-01');\n" +
                "INSERT INTO ECF_FECHACUPOM (SERIE, NUMEROCUPOM, SAT, BLOCK_ENVIO) VALUES ('CFe-SAT', '801', 1, 0);\n" +
                "INSERT INTO SAT_CUPOMAUTORIZADO (SERIE, NUMEROCUPOM, VLTOTAL, ERRO, CHAVE, ARQ_ASSINADO) VALUES ('CFe-SAT', '801', 5, 'EMITIDO COM SUCESSO', 'CFe" + chave + "', '" + Path.Combine(cfe, "venda.XML") + "');\n" +
                "INSERT INTO SAT_CUPOMCANCELADO (SERIE, NUMEROCUPOM, VLTOTAL, ERRO, CHAVE, ARQ_ASSINADO) VALUES ('CFe-SAT', '801', 5, 'CUPOM CANCELADO COM SUCESSO', 'CFe" + cancelada + "', '" + Path.Combine(cfe, "canc.XML") + "')", "DBPdv1.ini");
            Abrir();
            // One day, so only 801 is listed.
            Campo<DateTimePicker>("DataInicial").Value = Campo<DateTimePicker>("DataFinal").Value = new DateTime(2024, 3, 1);
            Sat.Executar(g, "btnLocalizar_Click", null, EventArgs.Empty);

            // The folder dialog closed with no folder chosen exports nothing (not into the root).
            Sat.Executar(g, "btnExportarXML_Click", null, EventArgs.Empty);
            // With no folder chosen, the path would fall at the file system root; the file must
            // not appear there.
            Assert.False(File.Exists("/PDV1SAT-" + chave + "-Ass.XML"));

            // Closed again, it keeps the folder chosen before.
            Campo<FolderBrowserDialog>("DirectoryDialog").SelectedPath = destino;
            Sat.Executar(g, "btnExportarXML_Click", null, EventArgs.Empty);
            // Exported names are PDV1SAT- plus the key without "CFe", then -Ass.XML for the sale
            // and -Canc-Ass.XML for the cancellation. Ordering the names makes the comparison
            // independent of creation order.
            Assert.Equal(new[] { "PDV1SAT-" + chave + "-Ass.XML", "PDV1SAT-" + cancelada + "-Canc-Ass.XML" }, Directory.GetFiles(destino).Select(Path.GetFileName).OrderBy(n => n));

            // The tax ID digit sum reads a blank CPF mask as 0.
            Assert.Equal(0, g.RetResumoCNPJ("___.___.___-__"));
        }

        [Fact]
        public void Desbloqueia_cupom_recusado_e_reenvia_pelo_seu_PDV()
        {
            // 5 is paid on a 10 sale, so the SAT refuses it.
            Venda("DBPdv2.ini", "601", 1, 10, 0, 5);
            Abrir();
            Tick();
            Tick();
            // After two cycles the refused coupon is blocked from further sending.
            Assert.Equal("1", Valor("SELECT BLOCK_ENVIO + 0 FROM ECF_FECHACUPOM WHERE NUMEROCUPOM = '601'", "DBPdv2.ini"));
            // textBox2 is the window's log.
            Assert.Contains("Erro no envio da venda (601)", Campo<TextBox>("textBox2").Text);

            // The payment is fixed before unblocking, so the resend can succeed.
            Banco.Sql("UPDATE ECF_PAGAMENTO SET VALORPAGO = 10 WHERE NUMEROCUPOM = '601'", "DBPdv2.ini");
            Campo<ComboBox>("comboBox1").SelectedIndex = 1;
            Campo<CheckBox>("checkBox1").Checked = true;
            // PDV 2 with only blocked coupons listed puts 601 in row 0.
            Sat.Executar(g, "checkBox1_Click", null, EventArgs.Empty);
            DataGridView grade = Campo<DataGridView>("dgVendas");
            Assert.Equal("601", grade.Rows[0].Cells[0].Value);
            grade.Rows[0].Selected = true;
            // Unblocking resends through PDV 2: the authorization lands there, nothing in PDV 1,
            // and the block file P2c601.block is removed.
            Sat.Executar(g, "lblDesbloquear_Click", null, EventArgs.Empty);

            Assert.StartsWith("Emitido com sucesso", Valor("SELECT ERRO FROM SAT_CUPOMAUTORIZADO WHERE NUMEROCUPOM = '601'", "DBPdv2.ini"));
            Assert.Equal("1|0", Valor("SELECT CONCAT(SAT, '|', BLOCK_ENVIO) FROM ECF_FECHACUPOM WHERE NUMEROCUPOM = '601'", "DBPdv2.ini"));
            Assert.Equal("0", Valor("SELECT COUNT(*) FROM SAT_CUPOMAUTORIZADO"));
            Assert.False(File.Exists(Path.Combine(Banco.Pasta, "CFE", "P2c601.block")));
            Assert.Empty(dialogos);
        }

        [Fact]
        public void Servidor_tcp_conecta_pinga_e_derruba_cliente_ocioso()
        {
            // Config 90 = 1 in PDV 1 makes the window start its server on port 9999 when it opens.
            Banco.Sql("INSERT INTO CONFIG_DADOS (CODIGO, DEFINICAO) VALUES (90, '1')", "DBPdv1.ini");
            Abrir();
            TextBox log = Campo<TextBox>("textBox2");
            Assert.Contains("listening on port 9999", log.Text);
            using (TcpClient cliente = new TcpClient("127.0.0.1", 9999))
            {
                NetworkStream rede = cliente.GetStream();
                rede.ReadTimeout = 5000;
                Esperar(() => log.Text.Contains("Cliente 1 conectado"));

                // The timer handlers are called directly with null arguments instead of waiting
                // for their timers.
                Sat.Executar(g, "timerPing_Elapsed", null, null);
                byte[] pacote = new byte[1024];
                // Packets are a fixed 1024 bytes, and Read may return fewer, so it loops until the
                // buffer is full.
                for (int lidos = 0; lidos < 1024; ) lidos += rede.Read(pacote, lidos, 1024 - lidos);
                PACKET_DATA ping = (PACKET_DATA)PACKET_FUNCTIONS.ByteArrayToStructure(pacote, typeof(PACKET_DATA));
                Assert.Equal((ushort)PACKET_FUNCTIONS.PACKET_TYPE.PING_PONG, ping.Packet_Type);
                Assert.Equal((ushort)PACKET_FUNCTIONS.PING_TYPE.PingToClient, ping.Data_Type);
                // The client answers by echoing the packet with Data_Type changed to PingResponse.
                ping.Data_Type = (ushort)PACKET_FUNCTIONS.PING_TYPE.PingResponse;
                rede.Write(PACKET_FUNCTIONS.StructureToByteArray(ping), 0, 1024);
                Esperar(() => log.Text.Contains("Cliente 1 respondeu ao ping"));

                Server svr = Campo<Server>("svr");
                // svr's lock is taken as the server code does. dTimer moved 10 minutes back makes
                // client 1 look idle to the patrol.
                lock (svr.workerSockets) svr.workerSockets[1].dTimer = DateTime.Now.AddMinutes(-10);
                Sat.Executar(g, "timerGarbagePatrol_Elapsed", null, null);
                // A Read returning 0 means the server closed the connection.
                Assert.Equal(0, rede.Read(pacote, 0, 1024));
                Esperar(() => log.Text.Contains("Cliente 1 sem resposta"));
            }
            g.Close();
            TcpListener porta = new TcpListener(IPAddress.Any, 9999);
            // Start binding port 9999 again shows the window released it on close; a port still
            // held would throw here.
            porta.Start();
            porta.Stop();
            Assert.Empty(dialogos);
        }
    }
}
