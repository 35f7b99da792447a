/*
 * Drives the PAF main window in process. The constructor resets and seeds the local and DBRede.ini
 * databases through Banco.Sql, and Abre shows the form. Menu clicks its entries by text, and
 * Digita and Vende fill its text boxes by name. Each test then reads rows back with Um and checks
 * the coupon text. Dialogs that a click opens are answered by handlers registered with
 * Janela.Responder before that click, sometimes nested so that an inner dialog is answered from
 * within the outer one's handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Funcoes;
using PAF_ECF;
using PAF_ECF.Scanntech;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The PAF window as PAF_ECF.exe opens it (model Sat, the default of config_1), driven through its
    /// menu, with the first commit's forms answered as an operator would.
    /// </summary>
    public class PafTests : IDisposable
    {
        readonly Operador op = new Operador();
        /// <summary>
        /// Null until Abre runs, hence the null check in Dispose.
        /// </summary>
        PAF paf;

        /// <summary>
        /// xUnit builds a new instance per test, so this reset runs before each test. It empties
        /// twelve local tables in one batch of DELETE statements joined by ";\n". It then seeds
        /// config 107 with 4321, the password later typed into GerenteLibera, two DAV types and
        /// three payment methods, and clears the fuel table in the DBRede.ini database.
        /// </summary>
        public PafTests()
        {
            Banco.Sql(string.Join(";\n", new[] { "CONFIG_DADOS", "CLIENTE", "DAV_TIPO", "DAV_ABRECUPOM", "FORMAPAGAMENTO", "MERCADORIA", "SAT_NUMERACAO",
                "ECF_ABRECUPOM", "ECF_VENDEITEM", "SCANNTECH_PROMOCOES", "SCANNTECH_PROMOCOES_ITENS", "SCANNTECH_PROMOCOES_PAGAMENTO" }.Select(t => "DELETE FROM " + t)));
            Banco.Sql("INSERT INTO CONFIG_DADOS (CODIGO, DEFINICAO) VALUES (107, '4321');\nINSERT INTO DAV_TIPO (CODIGO, TIPO) VALUES (1, 'ORÇAMENTO'), (2, 'PEDIDO');\n" +
                "INSERT INTO FORMAPAGAMENTO (codPagSAT, DESCRICAO, INDICE) VALUES (1, 'Dinheiro', 1), (3, 'Cartão de Crédito', 2), (2, 'Cheque', 3)");
            Banco.Sql("DELETE FROM POSTO_COMPANYTEC", "DBRede.ini");
        }

        public void Dispose()
        {
            // paf is null when a test never called Abre.
            paf?.Dispose();
            op.Dispose();
        }

        void Abre()
        {
            // Shown modelessly, so the test keeps control and drives the form through its menu.
            paf = new PAF();
            paf.Show();
        }

        /// <summary>
        /// Searches only the items one level under each top menu, by exact text, and First throws
        /// if none matches. PerformClick runs the handler synchronously, so any dialog it opens
        /// must already have its answer registered.
        /// </summary>
        void Menu(string texto) =>
            paf.MainMenuStrip.Items.OfType<ToolStripMenuItem>().SelectMany(m => m.DropDownItems.OfType<ToolStripItem>()).First(i => i.Text == texto).PerformClick();

        void Digita(params string[] caixaTexto)
        {
            // Arguments come in name/value pairs, and Controls[name] finds a direct child by Name.
            // Digita("txtCodigo", "1") sets one box, while an odd count throws on the missing
            // value.
            for (int i = 0; i < caixaTexto.Length; i += 2) paf.Controls[caixaTexto[i]].Text = caixaTexto[i + 1];
        }

        void Vende(string codigo, string descricao, string quantidade, string preco)
        {
            // The rate code is always 1800, and the discount box is cleared so a value left from
            // an earlier line is not reused.
            Digita("txtCodigo", codigo, "txtDescricao", descricao, "txtAliquota", "1800", "txtQuantidade", quantidade, "txtPreco", preco, "txtDesconto", "");
            Menu("Vender item");
        }

        /// <summary>
        /// Matches the exact text, mnemonic ampersand included, as in "&amp;Confirmar (ESC)".
        /// </summary>
        static Button Botao(Form f, string texto) => f.Controls.OfType<Button>().First(b => b.Text == texto);

        /// <summary>
        /// Runs a query and returns the value it yields, against DBLocal.ini unless ini names the
        /// other database.
        /// </summary>
        static object Um(string sql, string ini = "DBLocal.ini") => Banco.Sql(sql, ini);

        [Fact]
        public void Identifica_o_cliente_e_imprime_o_DAV()
        {
            // Customer 7 holds a valid CPF; customer 8's name lacks MAR.
            Banco.Sql("INSERT INTO CLIENTE (CODIGO, CPF, NOME) VALUES (7, '529.982.247-25', 'MARIA PAF SILVA'), (8, '111.222.333-44', 'JOSE')");
            Abre();
            string aviso = null;
            bool livre = false;
            Janela.Responder<DAV_Identifica>(d =>
            {
                // An invalid CPF keeps the dialog open; then the customer comes from the search.
                TextBox cpf = d.Controls.OfType<TextBox>().First(t => t.MaxLength == 14);
                cpf.Text = "111.111.111-11";
                Botao(d, "&Confirmar (ESC)").PerformClick();
                // If the dialog had closed, aviso becomes "fechou" and the assertion on the red
                // label fails.
                aviso = d.Visible ? d.Controls.OfType<Label>().First(l => l.ForeColor == System.Drawing.Color.Red).Text : "fechou";
                cpf.Text = "";
                // A search closed without a pick leaves the boxes open.
                Janela.Responder<ConsultaCliente>(c => c.Close());
                Botao(d, "Buscar cliente (F1)").PerformClick();
                // Read right after the search closed without a pick: the CPF box must still be
                // enabled.
                livre = cpf.Enabled;
                Janela.Responder<ConsultaCliente>(c =>
                {
                    c.Controls.OfType<TextBox>().First().Text = "MAR";
                    Botao(c, "OK").PerformClick();
                });
                // This search types MAR, which matches MARIA PAF SILVA, and OK picks that customer
                // before Confirmar.
                Botao(d, "Buscar cliente (F1)").PerformClick();
                Botao(d, "&Confirmar (ESC)").PerformClick();
            });
            Menu("DAV: identificar e abrir");
            Assert.Equal("* CPF invalido!", aviso);
            Assert.True(livre);
            Assert.Equal(7, Convert.ToInt32(Um("SELECT CLIENTE FROM DAV_ABRECUPOM")));
            Assert.Equal("529.982.247-25", Um("SELECT CPFCNPJ FROM DAV_ABRECUPOM"));

            // 2 × 4,50 = 9,00, the VLTOTAL read back below.
            Digita("txtCodigo", "789001", "txtDescricao", "BISCOITO", "txtAliquota", "1800", "txtQuantidade", "2", "txtPreco", "4,50", "txtValor", "9,00");
            Menu("DAV: vender item");
            Menu("DAV: pagamento");
            // Runs the closing click and returns the printed text checked below.
            string pdf = Pdf.Impresso(() => Menu("DAV: fechar e imprimir"), () => "MARIA PAF SILVA");
            Assert.Contains("BISCOITO", pdf);
            Assert.Contains("Cliente: MARIA PAF SILVA", pdf);
            Assert.Equal(9m, Um("SELECT VLTOTAL FROM DAV_FECHACUPOM ORDER BY ID DESC LIMIT 1"));

            // With no CPF and no customer, the type picked in the box is the DAV's.
            Janela.Responder<DAV_Identifica>(d =>
            {
                // Index 1 is the second entry, which must be stored as TIPODAV 2.
                d.Controls.OfType<ComboBox>().First().SelectedIndex = 1;
                Botao(d, "&Confirmar (ESC)").PerformClick();
            });
            Menu("DAV: identificar e abrir");
            Assert.Equal(2, Convert.ToInt32(Um("SELECT TIPODAV FROM DAV_ABRECUPOM ORDER BY ID DESC LIMIT 1")));
        }

        [Fact]
        public void Fatura_abastecimentos_no_cupom_e_o_gerente_cancela_um_com_F9()
        {
            Banco.Sql("INSERT INTO MERCADORIA (CODIGO, CODIGO_CBC, DESCRICAO, ESPECIAL, SITUACAOTRIBUTARIA, UNIDADE) VALUES (1001, '01', 'GASOLINA COMUM', 'P', 'F', 'L');\n" +
                "INSERT INTO CONFIG_DADOS (CODIGO, DEFINICAO) VALUES (88, '1')");
            // Three fuelings: nozzle 1001 twice (10,5 L and 10 L) and nozzle 1002 once. Their
            // codes are taken as consecutive from the smallest, in insert order.
            Banco.Sql("INSERT INTO POSTO_COMPANYTEC (BICO, LITRAGEM, PRECOUNITARIO, VALORPAGAR) VALUES (1001, 10.5, 5.899, 61.94), (1002, 20, 4.599, 91.98), (1001, 10, 5.899, 58.99)", "DBRede.ini");
            int primeiro = Convert.ToInt32(Banco.Sql("SELECT MIN(CODIGO) FROM POSTO_COMPANYTEC", "DBRede.ini"));
            int[] codigos = { primeiro, primeiro + 1, primeiro + 2 };
            Abre();
            Menu("Abrir cupom");

            List<string> bicos = null;
            List<int> listados = null, depois = null;
            Janela.Responder<ImportaPostoFiltra>(f =>
            {
                ListBox lista = f.Controls.OfType<ListBox>().First();
                bicos = lista.Items.Cast<string>().ToList();
                // Picking 1001 must leave only that nozzle's two fuelings in the next grid.
                lista.SelectedItem = "1001";
                // ImportaPosto counts as shown while its Load still waits on this dialog.
                Janela.Responder<ImportaPosto>(ip =>
                {
                    DataGridView grade = ip.Controls.OfType<DataGridView>().First();
                    listados = grade.Rows.Cast<DataGridViewRow>().Select(r => Convert.ToInt32(r.Cells["CODIGO"].Value)).ToList();
                    // Row 1 is codigos[0], the older 1001 fueling, since the grid lists codigos[2]
                    // first.
                    grade.CurrentCell = grade.Rows[1].Cells[0];
                    Janela.Responder<GerenteLibera>(g => { g.txtSenha.Text = "4321"; g.btnOK.PerformClick(); });
                    // OnKeyDown is protected, so reflection raises F9 on the grid; the manager
                    // dialog answered just before must accept 4321 for the row to be removed.
                    typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grade, new object[] { new KeyEventArgs(Keys.F9) });
                    depois = grade.Rows.Cast<DataGridViewRow>().Select(r => Convert.ToInt32(r.Cells["CODIGO"].Value)).ToList();
                    Botao(ip, "Faturar").PerformClick();
                });
                Botao(f, "OK").PerformClick();
            });
            Menu("Abastecimentos");

            Assert.Equal(new[] { "1001", "1002" }, bicos);
            Assert.Equal(new[] { codigos[2], codigos[0] }, listados);
            Assert.Equal(new[] { codigos[2] }, depois);
            // The removed fueling is marked 999999, the billed one gets coupon 00000001, and
            // nozzle 1002's stays null.
            Assert.Equal("999999", Um("SELECT CUPOMFISCAL FROM POSTO_COMPANYTEC WHERE CODIGO = " + codigos[0], "DBRede.ini"));
            Assert.Equal("00000001", Um("SELECT CUPOMFISCAL FROM POSTO_COMPANYTEC WHERE CODIGO = " + codigos[2], "DBRede.ini"));
            Assert.Equal(DBNull.Value, Um("SELECT CUPOMFISCAL FROM POSTO_COMPANYTEC WHERE CODIGO = " + codigos[1], "DBRede.ini"));
            Assert.Equal("GASOLINA COMUM", Um("SELECT DESCRICAOITEM FROM ECF_VENDEITEM WHERE NUMEROCUPOM = '00000001' AND CODIGOITEM = '1001' AND QUANTIDADEITEM = 10 AND VLUNITARIOITEM = 5.899"));
            // 10 L × 5,899 = 58,99 on the coupon text.
            Assert.Contains("GASOLINA COMUM 10 L x 5,899 = 58,99", paf.Controls["txtCupom"].Text);
        }

        [Fact]
        public void Sat_as_opcoes_do_menu_Fiscal_perguntam_antes_de_imprimir_e_pela_segunda_via()
        {
            Banco.Sql("DELETE FROM TABELA_IMPOSTO;\nDELETE FROM SAT_CUPOMAUTORIZADO;\nDELETE FROM ECF_FECHACUPOM;\nINSERT INTO CONFIG_DADOS (CODIGO, DEFINICAO) VALUES (46, '1');\n" +
                "INSERT INTO MERCADORIA (CODIGO, codSIEM) VALUES (1, '10');\nINSERT INTO TABELA_IMPOSTO (Codigo, NCM, CFOPpreferencial, TIPO_ICMS, ORIGEM_ICMS, ALIQUOTA_ICMS, ALIQUOTA_BC_ICMS, " +
                "TIPO_PIS, ALIQUOTA_BC_PIS, ALIQUOTA_PIS, TIPO_COFINS, ALIQUOTA_BC_COFINS, ALIQUOTA_COFINS, Unidade) VALUES (10, '22021000', '102', '00', '0', 18, 100, '01', 100, 1.65, '01', 100, 7.6, 'UN')");
            Abre();
            // Both options are switched on through the menu before the sale.
            Menu("SAT: perguntar antes de imprimir");
            Menu("SAT: segunda via ao fechar");
            List<string> perguntas = new List<string>();
            // Sees each form as it appears: a Contagem form triggers Sat.EnviarPendentes, and each
            // Confirmacoes question is recorded, the first answered Sim and the second Não.
            op.Janela = f =>
            {
                if (f is ECF_Padrao.Contagem) Sat.EnviarPendentes();
                if (!(f is ECF_Padrao.Confirmacoes c)) return;
                perguntas.Add(c.Controls["lblPergunta"].Text);
                Botao(c, perguntas.Count == 1 ? "Sim" : "Não").PerformClick();
            };
            Menu("Abrir cupom");
            Vende("1", "PRODUTO 1", "1", "10,00");
            Menu("Iniciar fechamento");
            Menu("Pagamento");
            Menu("Fechar cupom");
            Assert.Equal(new[] { "Deseja imprimir cupom?", "Deseja imprimir segunda via do cupom?" }, perguntas);
        }

        [Fact]
        public void Aplica_a_promocao_Scanntech_ao_cupom_aberto()
        {
            // Promotion 3 has no payment rows; promotion 4 is met only by the last coupon.
            Banco.Sql("INSERT INTO SCANNTECH_PROMOCOES (Codigo, TipoProm, Descricao, QuantidadeCondicao, QuantidadeBeneficio, QuantidadeProdutoPago, LimitePorTicket) VALUES (1, 'LLEVA_PAGA', 'LEVE 3 PAGUE 2', 3, 0, 2, 0), " +
                "(3, 'DESCUENTO_FIJO', 'SUCO', 1, 0, 0, 0), (4, 'LLEVA_PAGA', 'LEVE 2 PAGUE 1', 2, 0, 1, 0);\n" +
                "INSERT INTO SCANNTECH_PROMOCOES_ITENS (CodigoBarras, CodigoPromocao, Tipo) VALUES ('789001', 1, 'Condicao'), ('789002', 3, 'Condicao'), ('789004', 4, 'Condicao'), ('789005', 4, 'Condicao');\n" +
                "INSERT INTO SCANNTECH_PROMOCOES_PAGAMENTO (CodigoPromocao, CodigoTipoPagamento, DescricaoPagamento) VALUES (1, 10, 'Cartao de Credito')");
            Abre();
            Menu("Abrir cupom");
            // 3 × 4,00 = 12,00 under LEVE 3 PAGUE 2, so one unit, 4,00, is free; with the 10,00
            // juice the total of 22,00 becomes 18,00.
            Vende("789001", "BISCOITO", "3", "4,00");
            Vende("789002", "SUCO", "1", "10,00");

            // A click on the check box (Mono commits bool true), then Confirmar. The promotion with
            // no payment rows stays shown beside the one that asks for a card.
            int listadas = 0;
            bool semPagamentoVisivel = false;
            Janela.Responder<SelectPromocao>(s =>
            {
                DataGridView grade = s.Controls.OfType<DataGridView>().First();
                // Only promotions with items on the coupon are listed: 1 and 3, not 4.
                listadas = grade.Rows.Count;
                grade.Rows[0].Cells[0].Value = true;
                semPagamentoVisivel = grade.Rows[1].Visible;
                Botao(s, "CONFIRMAR").PerformClick();
            });
            Menu("Promoções Scanntech");
            Assert.Equal(2, listadas);
            Assert.True(semPagamentoVisivel);
            Assert.Equal(4m, Um("SELECT VLDESCONTO FROM ECF_VENDEITEM WHERE CODIGOITEM = '789001'"));
            Assert.Equal("LEVE 3 PAGUE 2", Um("SELECT PromocaoScanntech FROM ECF_VENDEITEM WHERE CODIGOITEM = '789001'"));
            // Promotion 3 was not ticked, so the juice gets no discount.
            Assert.Equal(0m, Um("SELECT VLDESCONTO FROM ECF_VENDEITEM WHERE CODIGOITEM = '789002'"));
            Assert.Contains("NOVO TOTAL:  R$18,00", paf.Controls["txtCupom"].Text);
            // The payment choices narrow to the card named by promotion 1's payment row.
            Assert.Equal(new[] { "Cartão de Crédito" }, paf.GetComboBoxPagamentos().Items.Cast<object>().Select(i => i.ToString()));

            // Reopened, the promotion comes back ticked and is applied once.
            bool marcada = false;
            Janela.Responder<SelectPromocao>(s =>
            {
                marcada = Convert.ToBoolean(s.Controls.OfType<DataGridView>().First().Rows[0].Cells[0].Value);
                Botao(s, "CONFIRMAR").PerformClick();
            });
            Menu("Promoções Scanntech");
            Assert.True(marcada);
            // Still 4,00 rather than 8,00: confirming again does not discount twice.
            Assert.Equal(4m, Um("SELECT VLDESCONTO FROM ECF_VENDEITEM WHERE CODIGOITEM = '789001'"));

            // Its item cancelled, the promotion is no longer met: confirmed again, it no longer
            // limits the payments.
            Digita("txtCodigo", "1");
            Menu("Cancelar item");
            Janela.Responder<SelectPromocao>(s => Botao(s, "CONFIRMAR").PerformClick());
            Menu("Promoções Scanntech");
            Assert.Empty(paf.GetPromoSelecionadas());
            // All three seeded payment methods come back.
            Assert.Equal(3, paf.GetComboBoxPagamentos().Items.Count);

            // A new coupon starts with no promotion and every payment method.
            Menu("Abrir cupom");
            Assert.Empty(paf.GetPromoSelecionadas());
            Assert.Equal(3, paf.GetComboBoxPagamentos().Items.Count);

            // Buy 2 pay 1 over 10,00 and 1,00: the 1,00 line cannot take its 5,00 share, so the
            // split ends with the first line's.
            Vende("789004", "CAFE", "1", "10,00");
            Vende("789005", "BALA", "1", "1,00");
            Janela.Responder<SelectPromocao>(s =>
            {
                s.Controls.OfType<DataGridView>().First().Rows[0].Cells[0].Value = true;
                Botao(s, "CONFIRMAR").PerformClick();
            });
            Menu("Promoções Scanntech");
            Assert.Equal(5m, Um("SELECT VLDESCONTO FROM ECF_VENDEITEM WHERE CODIGOITEM = '789004'"));
            Assert.Equal(0m, Um("SELECT VLDESCONTO FROM ECF_VENDEITEM WHERE CODIGOITEM = '789005'"));
        }

        [Fact]
        public void Desconto_variavel_reparte_entre_as_linhas_que_completam_a_aplicacao()
        {
            // 30% on each 2 units: 3 units in two lines make one application of 2 units at the average
            // price (50,00 / 3), 10,00 off, shared by value between both lines.
            Banco.Sql("INSERT INTO SCANNTECH_PROMOCOES (Codigo, TipoProm, Descricao, QuantidadeCondicao, QuantidadeBeneficio, PercentualDescontoPromocao, LimitePorTicket) VALUES (2, 'DESCUENTO_VARIABLE', 'LEVE 2 COM 30%', 2, 0, 30, 0);\n" +
                "INSERT INTO SCANNTECH_PROMOCOES_ITENS (CodigoBarras, CodigoPromocao, Tipo) VALUES ('111', 2, 'Condicao'), ('222', 2, 'Condicao')");
            Abre();
            Menu("Abrir cupom");
            Vende("111", "PRODUTO A", "1", "10,00");
            Vende("222", "PRODUTO B", "2", "20,00");
            Janela.Responder<SelectPromocao>(s =>
            {
                s.Controls.OfType<DataGridView>().First().Rows[0].Cells[0].Value = true;
                Botao(s, "CONFIRMAR").PerformClick();
            });
            Menu("Promoções Scanntech");
            // Worked: 50,00 / 3 per unit makes two units 33,33, and 30% of that is 10,00. Split by
            // line value, 10/50 gives 2,00 and 40/50 gives 8,00, leaving 40,00.
            Assert.Equal(2m, Um("SELECT VLDESCONTO FROM ECF_VENDEITEM WHERE CODIGOITEM = '111'"));
            Assert.Equal(8m, Um("SELECT VLDESCONTO FROM ECF_VENDEITEM WHERE CODIGOITEM = '222'"));
            Assert.Contains("NOVO TOTAL:  R$40,00", paf.Controls["txtCupom"].Text);
        }
    }
}
