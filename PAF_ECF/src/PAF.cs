/*
 * Runs a checkout window that passes each operator action to a fiscal printer object and echoes
 * the results as text in a read-only receipt box. The constructor builds the input boxes and the
 * menu. Load creates the printer from configuration, fills the payment methods from the database
 * and, when a concentrator port is set, starts the fuel-pump reader on a background thread. Menu
 * actions read the text boxes only when clicked, so the operator fills the fields first and then
 * picks a task. Card payments leave a pending marker that closing or cancelling the cupom later
 * consumes, so a sale must go through open, sell, start closing, pay and close in that order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AcessoDados;
using ECF_Padrao;
using PAF_Posto;
using TEF_Melreto;
using TEF_Padrao;

namespace PAF_ECF
{
    /// <summary>
    /// Tela principal do caixa: o cupom na tela, as formas de pagamento, as caixas de digitação e um
    /// item de menu por tarefa. Cria a ImpressoraECF do modelo em Configuracoes.config_1 e, quando
    /// CONFIG_DADOS 108 dá a porta do concentrador, deixa o Companytec lendo em segundo plano.
    /// </summary>
    public class PAF : Form
    {
        /// <summary>
        /// CONFIG_DADOS key whose integer value is the concentrator's serial port. PAF_Load reads
        /// it, and Concentrador quotes it when no port is configured.
        /// </summary>
        public const int ConfigPortaConcentrador = 108;

        /// <summary>
        /// Loaded in PAF_Load. Its numbered settings choose the printer model, the print flag, the
        /// credit lookup argument and the fuel import option.
        /// </summary>
        private Configuracoes configDefine;
        /// <summary>
        /// Created in PAF_Load and used by almost every menu action. The TEF helpers receive it by
        /// ref, so those calls can replace the instance held in this field.
        /// </summary>
        private ImpressoraECF MinhaECF;
        private modeloECF modelo;
        /// <summary>
        /// Stays null when no concentrator port is configured; Concentrador checks for that. It is
        /// also the object locked while a concentrator command runs.
        /// </summary>
        private Companytec posto;
        /// <summary>
        /// Current DAV document. Its text is built through the ref parameter textoDAV, and AbreDAV
        /// replaces both with fresh values.
        /// </summary>
        private Funcoes.DAV dav = new Funcoes.DAV();
        private Funcoes.PV pv = new Funcoes.PV();
        private string textoDAV = "";
        /// <summary>
        /// Pre-sale text filled by the PV calls through ref and redrawn by MostraPV.
        /// </summary>
        private string textoPV = "";
        /// <summary>
        /// Promotions picked in the Scanntech dialog, which reaches them through the public getter
        /// and setter. AbreCupom starts a new list.
        /// </summary>
        private List<DataGridViewRow> promoSelecionadas = new List<DataGridViewRow>();
        /// <summary>
        /// One entry per item sold through Vende, in sale order. CancelaItem treats item number n
        /// as index n - 1, so a cancelled entry is set to null instead of removed, which keeps
        /// later positions. PagamentoAmplacard skips the nulls.
        /// </summary>
        private List<EspelhoItens> itensCupom = new List<EspelhoItens>();
        // TEF aprovado neste cupom (1 discado, 2 TecBan): comprovante e confirmação após o fechamento.
        private int tefPendente = 0;
        /// <summary>
        /// Name of the payment method charged by the pending TEF transaction. FechaCupom uses it to
        /// print the card receipt.
        /// </summary>
        private string formaTef = "";
        /// <summary>
        /// Receipt text returned by an approved Amplacard sale. It is printed as a management
        /// report when the cupom closes; empty means there is none to print.
        /// </summary>
        private string comprovanteAmplacard = "";

        private MenuStrip menu = new MenuStrip();
        private TextBox txtCupom = new TextBox();
        private ComboBox cbPagamentos = new ComboBox();
        private Label lblCupom = new Label();
        private TextBox txtCodigo, txtDescricao, txtAliquota, txtQuantidade, txtPreco, txtDesconto, txtValor, txtCPF, txtNome;

        /// <summary>
        /// Builds a fixed layout. Menus() runs here, before Load has created MinhaECF. That works
        /// because every menu action is a lambda that reads the fields only when clicked.
        /// </summary>
        public PAF()
        {
            Text = "PAF-ECF";
            ClientSize = new Size(900, 620);
            StartPosition = FormStartPosition.CenterScreen;
            // Each Caixa call places a caption and its box; the code, description, rate, quantity,
            // price, discount and value boxes form the first row.
            txtCodigo = Caixa("txtCodigo", "Código / item", 10, 30, 110);
            txtDescricao = Caixa("txtDescricao", "Descrição", 130, 30, 250);
            txtAliquota = Caixa("txtAliquota", "Alíquota", 390, 30, 70);
            txtQuantidade = Caixa("txtQuantidade", "Quantidade", 470, 30, 80);
            txtPreco = Caixa("txtPreco", "Preço", 560, 30, 80);
            txtDesconto = Caixa("txtDesconto", "Desconto", 650, 30, 80);
            txtValor = Caixa("txtValor", "Valor", 740, 30, 80);
            txtCPF = Caixa("txtCPF", "CPF/CNPJ", 10, 75, 150);
            txtNome = Caixa("txtNome", "Nome", 170, 75, 250);
            Controls.Add(new Label { Text = "Forma de pagamento", Location = new Point(430, 75), AutoSize = true });
            cbPagamentos.Name = "cbPagamentos";
            cbPagamentos.DropDownStyle = ComboBoxStyle.DropDownList;
            cbPagamentos.SetBounds(430, 91, 210, 21);
            lblCupom.SetBounds(650, 91, 240, 21);
            txtCupom.Name = "txtCupom";
            txtCupom.Multiline = true;
            txtCupom.ReadOnly = true;
            txtCupom.ScrollBars = ScrollBars.Vertical;
            txtCupom.Font = new Font(FontFamily.GenericMonospace, 9f);
            txtCupom.SetBounds(10, 125, 880, 485);
            Controls.AddRange(new Control[] { cbPagamentos, lblCupom, txtCupom, menu });
            // Registering the strip as MainMenuStrip makes it the form's main menu for keyboard
            // access.
            MainMenuStrip = menu;
            Menus();
            Load += PAF_Load;
        }

        /// <summary>
        /// Adds the caption at (x, y) and the box 16 pixels below it. For example, txtCodigo's
        /// caption sits at y = 30 and its box at y = 46.
        /// </summary>
        private TextBox Caixa(string nome, string rotulo, int x, int y, int largura)
        {
            Controls.Add(new Label { Text = rotulo, Location = new Point(x, y), AutoSize = true });
            TextBox caixa = new TextBox { Name = nome, Location = new Point(x, y + 16), Width = largura };
            Controls.Add(caixa);
            return caixa;
        }

        /// <summary>
        /// Finds the top-level menu whose text equals grupo, or creates it. Groups therefore appear
        /// in the order of their first use in Menus.
        /// </summary>
        private void Tarefa(string grupo, string texto, Action acao)
        {
            ToolStripMenuItem item = menu.Items.OfType<ToolStripMenuItem>().FirstOrDefault(m => m.Text == grupo);
            if (item == null)
            {
                item = new ToolStripMenuItem(grupo);
                menu.Items.Add(item);
            }
            // Every task runs inside a try block, so a failing call or a bad parse inside acao
            // becomes a message box titled with the task text instead of an unhandled exception.
            item.DropDownItems.Add(texto, null, (s, e) =>
            {
                try
                {
                    acao();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(texto + ": " + ex.Message);
                }
                // Runs after both success and failure, so the label always shows the printer's
                // current cupom number and total after a task.
                lblCupom.Text = "Cupom: " + MinhaECF.nrCupom + "   Total: " + MinhaECF.vlCupom.ToString("0.00");
            });
        }

        // Item marcável do menu: cada clique troca a opção.
        private void Opcao(string grupo, string texto, Action<bool> define)
        {
            // Uses First rather than FirstOrDefault, so the group must already exist. That is why
            // the Opcao calls come after the Fiscal tasks in Menus.
            ToolStripMenuItem item = new ToolStripMenuItem(texto) { CheckOnClick = true };
            // CheckedChanged fires on both checking and unchecking, so define receives true or
            // false on each click. The printer flags stay untouched until the first click.
            item.CheckedChanged += (s, e) => define(item.Checked);
            menu.Items.OfType<ToolStripMenuItem>().First(m => m.Text == grupo).DropDownItems.Add(item);
        }

        private void Menus()
        {
            // Numero turns unparsable or empty boxes into 0, so these calls still run with a zero
            // amount.
            Tarefa("Caixa", "Abertura do dia", () => MinhaECF.Aberturadodia(Numero(txtValor), cbPagamentos.Text));
            Tarefa("Caixa", "Suprimento", () => MinhaECF.CaixaSuprimento(Numero(txtValor), cbPagamentos.Text, txtDescricao.Text));
            Tarefa("Caixa", "Sangria", () => MinhaECF.CaixaSangria(Numero(txtValor), txtDescricao.Text));
            Tarefa("Caixa", "Fechamento do dia", () => MinhaECF.Fechamentododia());
            Tarefa("Caixa", "Gaveta", () => MinhaECF.Gaveta());

            Tarefa("Venda", "Abrir cupom", AbreCupom);
            Tarefa("Venda", "Identificar consumidor", () => MinhaECF.IdentificaConsumidor(txtCPF.Text, txtNome.Text, ""));
            Tarefa("Venda", "Vender item", () => Vende(txtCodigo.Text, txtDescricao.Text, txtAliquota.Text, "UN", Numero(txtQuantidade), Numero(txtPreco), Numero(txtDesconto)));
            // Each weighing variant only asks for a port and fills the quantity box. The operator
            // then uses "Vender item" to sell with that weight.
            Tarefa("Venda", "Pesar (balança P05)", () => Pesa(porta => new Funcoes.CapturaPeso { Porta = porta }.Pesa()));
            Tarefa("Venda", "Pesar (balança na porta serial)", () => Pesa(porta => new Funcoes.CapturaPeso { Porta = porta }.PesaDireto("Aguardando pesagem do produto na balança!", 0, false)));
            Tarefa("Venda", "Pesar (balança contínua)", () => Pesa(PesaContinuo));
            Tarefa("Venda", "Cancelar item", CancelaItem);
            Tarefa("Venda", "Promoções Scanntech", Promocoes);
            Tarefa("Venda", "Total", () => { MinhaECF.totalCupom(); Escreve("TOTAL R$ " + MinhaECF.vlCupom.ToString("0.00")); });
            Tarefa("Venda", "Iniciar fechamento", IniciaFechamento);
            Tarefa("Venda", "Pagamento", () => Pagamento(cbPagamentos.Text, Numero(txtValor)));
            Tarefa("Venda", "Fechar cupom", FechaCupom);
            Tarefa("Venda", "Cancelar cupom", CancelaCupom);
            Tarefa("Venda", "Segunda via SAT", () => MinhaECF.SatSegundaVia());
            // The code box doubles as the customer number here; the cast to int drops any
            // fractional part.
            Tarefa("Venda", "Crédito do cliente", () => Escreve("CRÉDITO DO CLIENTE " + txtCodigo.Text + ": " + MinhaECF.consultaCredito((int)Numero(txtCodigo)).ToString("0.00") +
                "  UTILIZADO: " + MinhaECF.creditoUtilizado((int)Numero(txtCodigo), configDefine.config_104).ToString("0.00")));

            Tarefa("Posto", "Abastecimentos", ImportaAbastecimentos);
            Tarefa("Posto", "Status do concentrador", () => Concentrador(() => posto.LeituraStatus()));
            Tarefa("Posto", "Enviar preços", () => Concentrador(() => posto.MudaPreco()));
            Tarefa("Posto", "Ler encerrantes", () => Concentrador(() => { posto.LeTotal("L"); posto.LeTotal("$"); }));
            Tarefa("Posto", "Acertar relógio", () => Concentrador(() => posto.Hora()));
            Tarefa("Posto", "Liberar bicos", () => Concentrador(() => posto.Modo()));

            Tarefa("DAV/PV", "DAV: identificar e abrir", AbreDAV);
            Tarefa("DAV/PV", "DAV: vender item", () => MostraDAV(dav.DAVVenderitem(txtCodigo.Text, txtDescricao.Text, txtAliquota.Text, Numero(txtQuantidade), Numero(txtPreco), "UN", Numero(txtDesconto), ref textoDAV, 2, "")));
            Tarefa("DAV/PV", "DAV: cancelar item", () => MostraDAV(dav.DAVCancelaItem((int)Numero(txtCodigo), ref textoDAV)));
            Tarefa("DAV/PV", "DAV: pagamento", () => MostraDAV(dav.DAVFormaPagamento(cbPagamentos.Text, Numero(txtValor), dav.nrDAV, 0, 0)));
            Tarefa("DAV/PV", "DAV: fechar e imprimir", FechaDAV);
            Tarefa("DAV/PV", "PV: abrir", () => MostraPV(pv.PVAbre(0, ref textoPV)));
            Tarefa("DAV/PV", "PV: vender item", () => MostraPV(pv.PVVenderitem(txtCodigo.Text, txtDescricao.Text, txtAliquota.Text, Numero(txtQuantidade), Numero(txtPreco), "UN", Numero(txtDesconto), ref textoPV)));
            Tarefa("DAV/PV", "PV: cancelar item", () => MostraPV(pv.PVCancelaItem((int)Numero(txtCodigo), ref textoPV)));
            // The PV ticket is printed only when PVFecha reports success (1).
            Tarefa("DAV/PV", "PV: fechar e emitir ticket", () => { if (MostraPV(pv.PVFecha("", ref textoPV)) == 1) MinhaECF.EmiteTicketPV(pv.nrPV); });

            // A foreach loop variable is fresh on each pass, so the lambdas of the first group
            // capture false (dial-up) and those of the second capture true (TecBan).
            foreach (bool tecban in new[] { false, true })
            {
                string grupo = tecban ? "TEF TecBan" : "TEF discado";
                Tarefa(grupo, "Pagamento com cartão", () => PagamentoTef(tecban, false));
                Tarefa(grupo, "Pagamento com cheque", () => PagamentoTef(tecban, true));
                Tarefa(grupo, "Funções administrativas", () => AdministrativoTef(tecban));
                Tarefa(grupo, "Cancelar transação", () => CancelaTransacaoTef(tecban));
                Tarefa(grupo, "Verificar gerenciador", () => Escreve("GERENCIADOR TEF ATIVO: " + (tecban ? TEF_tecban.VerificaGerenciadorTEF() : TEF_discado.VerificaGerenciadorTEF())));
                Tarefa(grupo, "Última transação", () => { if (tecban) TEF_tecban.VerificaUltimaTransacao(); else TEF_discado.VerificaUltimaTransacao(); });
                Tarefa(grupo, "Recuperar após queda de energia", () => { if (tecban) TEF_tecban.QuedaEnergia(ref MinhaECF); else TEF_discado.QuedaEnergia(ref MinhaECF); });
            }
            Tarefa("Amplacard", "Pagamento com cartão", PagamentoAmplacard);
            // The cancellation receipt comes back in cupom and is printed as a management report
            // only when CancelarVenda returns 1.
            Tarefa("Amplacard", "Cancelar venda", () => { string cupom = ""; if (new TEF_Amplacard().CancelarVenda(ref cupom) == 1) MinhaECF.ComprovanteGerencial(cupom); });
            Tarefa("Amplacard", "Saldo", () => { float saldo = 0; if (new TEF_Amplacard().Saldo(ref saldo) == 1) Escreve("SALDO AMPLACARD R$ " + saldo.ToString("0.00")); });
            Tarefa("Amplacard", "Itens conveniados", () => new TEF_Amplacard().ConsultaConveniado());

            // A local copy is passed by ref, so anything ComprovanteVinculado writes back does not
            // change the description box.
            Tarefa("Fiscal", "Comprovante vinculado", () => { string texto = txtDescricao.Text; MinhaECF.ComprovanteVinculado(cbPagamentos.Text, ref texto); });
            Tarefa("Fiscal", "Relatório gerencial", () => MinhaECF.ComprovanteGerencial(txtDescricao.Text));
            Tarefa("Fiscal", "Status da impressora", () => Escreve("IMPRESSORA LIGADA: " + MinhaECF.VerificaECFLigada(true)));
            Tarefa("Fiscal", "Reiniciar impressora", () => MinhaECF.ResetaImpresora());
            Tarefa("Fiscal", "Número do cupom", () => { string cupom = ""; MinhaECF.NumeroCupom(ref cupom); Escreve("NÚMERO DO CUPOM: " + cupom); });
            Tarefa("Fiscal", "Leitura X", () => MinhaECF.LeituraX());
            Tarefa("Fiscal", "Redução Z", () => MinhaECF.ReducaoZ());
            Tarefa("Fiscal", "Dados da redução Z", () => MinhaECF.DadosReducaoZ());
            Tarefa("Fiscal", "Sintegra 60M/60A", () => MinhaECF.DadosReducaoZsintegra());
            // LMFC and LMFS receive the output option chosen in MemoriaFiscal. The MFD wrappers
            // below drop that first argument because no option is asked for them.
            Tarefa("Fiscal", "LMFC", () => MemoriaFiscal(MinhaECF.LMFC, true));
            Tarefa("Fiscal", "LMFS", () => MemoriaFiscal(MinhaECF.LMFS, true));
            Tarefa("Fiscal", "Espelho MFD", () => MemoriaFiscal((t, f, i, fim) => MinhaECF.MFDEspelho(f, i, fim), false));
            Tarefa("Fiscal", "Arquivo MFD Cotepe", () => MemoriaFiscal((t, f, i, fim) => MinhaECF.MFDCotepe(f, i, fim), false));
            Tarefa("Fiscal", "Leitura X serial", () => MinhaECF.LeituraXSerial());
            Tarefa("Fiscal", "Tabela de mercadorias", () => MinhaECF.TabMercadoria(""));
            Tarefa("Fiscal", "Estoque", () => MinhaECF.Estoque(""));
            Tarefa("Fiscal", "Movimento por ECF", () =>
            {
                // A null answer to the first question skips the second one and no movement is
                // printed. DateTime.Parse uses the current culture and throws on bad text; Tarefa
                // shows that as a message.
                string inicio = Pergunta("Data inicial (dd/mm/aaaa):", DateTime.Today.ToString("dd/MM/yyyy")), fim = inicio == null ? null : Pergunta("Data final (dd/mm/aaaa):", inicio);
                if (fim != null) MinhaECF.MovimentoECF(DateTime.Parse(inicio), DateTime.Parse(fim));
            });
            Tarefa("Fiscal", "Movimento do dia", () => MinhaECF.EmiteMovimentoDia());
            // The report is loaded with today's date written month first (MM/dd/yyyy).
            Tarefa("Fiscal", "Relação do dia", () => { ExibeRelacaoDia relacao = new ExibeRelacaoDia(); relacao.carregaRelatorio(DateTime.Today.ToString("MM/dd/yyyy")); relacao.Emitir(); });
            // The three SAT toggles write printer flags directly, so they take effect on the next
            // print.
            Opcao("Fiscal", "SAT: perguntar antes de imprimir", marcado => MinhaECF.impressao_Confirma = marcado);
            Opcao("Fiscal", "SAT: segunda via ao fechar", marcado => MinhaECF.impressao_SegVia = marcado);
            Opcao("Fiscal", "SAT: cupom na tela", marcado => MinhaECF.impressao_Tela = marcado);
        }

        /// <summary>
        /// Order matters here: the printer needs the configuration and the model, and the status
        /// label shows the model.
        /// </summary>
        private void PAF_Load(object sender, EventArgs e)
        {
            configDefine = new Configuracoes();
            // config_1 is cast straight to the modeloECF enum, so its stored number selects the
            // printer driver.
            modelo = (modeloECF)configDefine.config_1;
            MinhaECF = new ImpressoraECF(modelo, configDefine);
            // Printing is on only when config_46 equals 1; any other value turns it off.
            MinhaECF.impressao = configDefine.config_46 == 1;
            CarregaPagamentos();
            lblCupom.Text = "Impressora: " + modelo;
            // Zero or a negative value means no concentrator. The pump tasks then only show the
            // message from Concentrador.
            long porta = new ConexaoDB(TipoDB.Local).Configuracao_int(ConfigPortaConcentrador);
            if (porta > 0)
            {
                posto = new Companytec(porta, configDefine);
                // A background thread does not keep the process alive after the window closes, so
                // Fluxo can loop for the life of the form.
                new Thread(posto.Fluxo) { IsBackground = true }.Start();
            }
        }

        public string GetNumeroCupom()
        {
            return MinhaECF.nrCupom;
        }

        /// <summary>
        /// Returns the list itself, not a copy, so changes the caller makes are seen here.
        /// </summary>
        public List<DataGridViewRow> GetPromoSelecionadas()
        {
            return promoSelecionadas;
        }

        public void SetPromoSelecionadas(List<DataGridViewRow> promocoes)
        {
            promoSelecionadas = promocoes;
        }

        /// <summary>
        /// Line breaks are normalised in two steps so that \r\n and a lone \n both become one
        /// Environment.NewLine without doubling. For example, "A\r\nB\nC" becomes "A\nB\nC" and
        /// then A, B and C on separate lines.
        /// </summary>
        public void EscreveCupom(string texto)
        {
            txtCupom.AppendText(texto.Replace("\r\n", "\n").Replace("\n", Environment.NewLine));
        }

        public ComboBox GetComboBoxPagamentos()
        {
            return cbPagamentos;
        }

        private void Escreve(string linha)
        {
            EscreveCupom(linha + Environment.NewLine);
        }

        /// <summary>
        /// Parses with the current culture. On failure valor is 0, so an empty box or "abc" yields
        /// 0 rather than an error.
        /// </summary>
        private static float Numero(TextBox caixa)
        {
            float valor = 0;
            float.TryParse(caixa.Text, out valor);
            return valor;
        }

        /// <summary>
        /// Shows a modal prompt pre-filled with valor and returns whatever the dialog leaves in
        /// Resultado. The callers treat null as the operator giving up.
        /// </summary>
        private static string Pergunta(string mensagem, string valor)
        {
            using (Funcoes.Informe informe = new Funcoes.Informe { Mensagem = mensagem, Resultado = valor })
            {
                informe.ShowDialog();
                return informe.Resultado;
            }
        }

        private void CarregaPagamentos()
        {
            // Clearing the source first lets the display and value members be set before the table
            // is bound again. The list is reloaded after each open, close and cancel, ordered by
            // INDICE.
            cbPagamentos.DataSource = null;
            cbPagamentos.DisplayMember = "DESCRICAO";
            cbPagamentos.ValueMember = "DESCRICAO";
            cbPagamentos.DataSource = new ConexaoDB(TipoDB.Firebird).Get_DS("Select DESCRICAO from FORMAPAGAMENTO order by INDICE").Tables[0];
        }

        private void AbreCupom()
        {
            // Screen state is reset only when the printer reports success (1). A failed open
            // leaves the previous receipt and mirror untouched.
            if (MinhaECF.Abrecupom(txtCPF.Text, txtNome.Text) != 1)
            {
                return;
            }
            promoSelecionadas = new List<DataGridViewRow>();
            itensCupom.Clear();
            CarregaPagamentos();
            txtCupom.Clear();
            Escreve("CUPOM " + MinhaECF.nrCupom + "   " + DateTime.Now);
            if (txtCPF.Text.Length + txtNome.Text.Length > 0)
            {
                Escreve("CONSUMIDOR: " + txtCPF.Text + " " + txtNome.Text);
            }
            // 48 dashes match the width used for the other separators on screen.
            Escreve("".PadLeft(48, '-'));
        }

        private int Vende(string codigo, string descricao, string aliquota, string unidade, float quantidade, float preco, float desconto)
        {
            // Only the first seven arguments come from the caller; the remaining printer
            // parameters are passed as fixed empty or zero values.
            int resultado = MinhaECF.Venderitem(codigo, descricao, aliquota, quantidade, preco, unidade, desconto, "", 0, 0, DateTime.Today, "", "", "", "", "", "", 0, 0, 0, 0, 0, 0, "", "", 0);
            if (resultado == 1)
            {
                // The gross line total is rounded half away from zero. For example, 1.235 L at
                // 4.99 gives 6.16265, which rounds to 6.16; with a 0.50 discount the net total is
                // 5.66.
                float total = (float)Math.Round(quantidade * preco, 2, MidpointRounding.AwayFromZero);
                // The mirror takes the net total before the gross total. The quantity is rounded
                // up to a whole number, so 1.235 is stored as 2.
                itensCupom.Add(new EspelhoItens(codigo, (int)Math.Ceiling(quantidade), total - desconto, total, descricao));
                Escreve(MinhaECF.nrItem.ToString("000") + " " + codigo + " " + descricao + " " + quantidade.ToString("0.###") + " " + unidade + " x " + preco.ToString("0.00#") + " = " + (total - desconto).ToString("0.00"));
            }
            return resultado;
        }

        /// <summary>
        /// Fills the quantity box, with three decimals, only when the port answer parses as an
        /// integer. A cancel or non-numeric answer changes nothing.
        /// </summary>
        private void Pesa(Func<int, float> balanca)
        {
            int porta;
            if (int.TryParse(Pergunta("Porta da balança (n de COMn):", "1"), out porta))
            {
                txtQuantidade.Text = balanca(porta).ToString("0.000");
            }
        }

        private static float PesaContinuo(int porta)
        {
            Funcoes.BalancaContinuo balanca = new Funcoes.BalancaContinuo();
            balanca.Pesar("COM" + porta, 2, 0, 1);
            // Polls up to 50 times at 100 ms, about five seconds, for the scale to deliver a
            // frame.
            for (int i = 0; i < 50 && balanca.peso == ""; i++)
            {
                Thread.Sleep(100);
            }
            // O quadro repetido vem como "...<mcu>1.250kg...".
            int inicio = balanca.peso.IndexOf("<mcu>"), fim = balanca.peso.IndexOf("kg");
            float peso = 0;
            if (inicio >= 0 && fim > inicio)
            {
                // Reads the text between the marker and "kg" with the invariant culture. For
                // "<mcu>1.250kg", inicio is 0 and fim is 10, so Substring(5, 5) is "1.250", which
                // parses to 1.25. Without both markers the weight stays 0.
                float.TryParse(balanca.peso.Substring(inicio + 5, fim - inicio - 5), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out peso);
            }
            return peso;
        }

        private void CancelaItem()
        {
            // The item number is read from the code box and truncated to an int.
            int item = (int)Numero(txtCodigo);
            if (MinhaECF.CancelaItem(item) == 1)
            {
                itensCupom[item - 1] = null;
                Escreve("ITEM " + item.ToString("000") + " CANCELADO");
            }
        }

        private void Promocoes()
        {
            // The dialog receives this form so it can use the public getters and setters for the
            // cupom number, the promotions and the payment list.
            using (Scanntech.SelectPromocao promocao = new Scanntech.SelectPromocao(this))
            {
                promocao.ShowDialog();
            }
        }

        private void IniciaFechamento()
        {
            // A positive value is a discount and a negative value a surcharge; the Math.Max pair
            // below splits it.
            float desconto = Numero(txtDesconto);
            // A SAT leva os descontos das promoções item a item (ECF_VENDEITEM); as impressoras os
            // recebem no subtotal.
            if (modelo != modeloECF.Sat)
            {
                // Sums the Scanntech discounts of this cupom's rows that are not cancelled. Quotes
                // in the cupom number are doubled to keep the filter literal valid, and Compute
                // returns DBNull when no row matches.
                object promocoes = new ConexaoDB(TipoDB.Local).Get_DS("SELECT NUMEROCUPOM, VLDESCONTO, CANCELADO FROM ECF_VENDEITEM WHERE PromocaoScanntech Is Not Null").Tables[0]
                    .Compute("Sum(VLDESCONTO)", "NUMEROCUPOM = '" + MinhaECF.nrCupom.Replace("'", "''") + "' AND CANCELADO = false");
                desconto += promocoes is DBNull ? 0 : Convert.ToSingle(promocoes);
            }
            // The total is computed before closing starts. For example, a box value of 3 plus 1.50
            // in promotions sends a 4.50 discount and no surcharge, while -2 sends a 2.00
            // surcharge.
            MinhaECF.totalCupom();
            if (MinhaECF.IniciaFechamentoCupom(Math.Max(desconto, 0), Math.Max(-desconto, 0)) == 1)
            {
                Escreve("".PadLeft(48, '-'));
                Escreve("TOTAL A PAGAR R$ " + MinhaECF.vlCupom.ToString("0.00"));
                // Putting the amount due in the value box lets a following "Pagamento" pay the
                // whole cupom without typing.
                txtValor.Text = MinhaECF.vlCupom.ToString("0.00");
            }
        }

        private int Pagamento(string forma, float valor)
        {
            int resultado = MinhaECF.FormaPagamento(forma, valor);
            if (resultado == 1)
            {
                Escreve(forma.PadRight(36) + " R$ " + valor.ToString("0.00"));
                // Leaves the remaining balance, never below zero, ready for the next payment. For
                // example, a 50.00 total with 30.00 paid leaves 20.00, and paying 60.00 leaves
                // 0.00.
                txtValor.Text = Math.Max(MinhaECF.vlCupom - MinhaECF.vlPago, 0).ToString("0.00");
            }
            return resultado;
        }

        /// <summary>
        /// The card steps run only after the printer has closed the cupom. The card receipt is
        /// printed with the stored payment method, and the session is closed only when the
        /// confirmation returns true.
        /// </summary>
        private void FechaCupom()
        {
            if (MinhaECF.FechaCupom() != 1)
            {
                return;
            }
            Escreve("CUPOM " + MinhaECF.nrCupom + " FECHADO");
            CarregaPagamentos();
            // A failed confirmation keeps the session and its files for the power-failure recovery.
            if (tefPendente == 1)
            {
                MinhaECF.ImprimeTEF(formaTef, false);
                if (TEF_discado.ConfirmaTef(ref MinhaECF))
                    TEF_discado.EncerraTEF();
            }
            if (tefPendente == 2)
            {
                MinhaECF.ImprimeTEFtecban(formaTef, false);
                if (TEF_tecban.ConfirmaTef(ref MinhaECF))
                    TEF_tecban.EncerraTEF();
            }
            if (comprovanteAmplacard.Length > 0)
            {
                MinhaECF.ComprovanteGerencial(comprovanteAmplacard);
            }
            // Cleared once the cupom has closed, so the next cupom starts with no pending card
            // work.
            tefPendente = 0;
            comprovanteAmplacard = "";
        }

        /// <summary>
        /// After the printer cancels the cupom, any TEF transaction recorded for it is undone and
        /// its session ended.
        /// </summary>
        private void CancelaCupom()
        {
            string cupom = "";
            if (MinhaECF.CancelaCupom(ref cupom, 1) != 1)
            {
                return;
            }
            Escreve("CUPOM " + cupom + " CANCELADO");
            CarregaPagamentos();
            if (tefPendente == 1)
            {
                TEF_discado.CancelaTef(ref MinhaECF);
                TEF_discado.EncerraTEF();
            }
            if (tefPendente == 2)
            {
                TEF_tecban.CancelaTef(ref MinhaECF);
                TEF_tecban.EncerraTEF();
            }
            tefPendente = 0;
        }

        private void PagamentoTef(bool tecban, bool cheque)
        {
            float valor = Numero(txtValor);
            string forma = cbPagamentos.Text;
            Form tela = this;
            // Builds the amount in cents whatever the decimal separator is. For example, 12.50
            // becomes "1250".
            string centavos = valor.ToString("0.00").Replace(",", "").Replace(".", "");
            // The result is 0 when the TEF manager cannot be started, so no transaction exists to
            // undo. Otherwise 1 means approved.
            int transacao = tecban ? (TEF_tecban.IniciaTEF() ? TEF_tecban.TransacaoTEF("", MinhaECF.nrCupom, centavos, cheque, ref tela) : 0)
                                   : (TEF_discado.IniciaTEF() ? TEF_discado.TransacaoTEF("", MinhaECF.nrCupom, centavos, cheque, ref tela) : 0);
            // The payment reaches the printer only for an approved transaction. The pending marker
            // is set only when both the card and the printer accept.
            if (transacao == 1 && Pagamento(forma, valor) == 1)
            {
                tefPendente = tecban ? 2 : 1;
                formaTef = forma;
                return;
            }
            // Desfeita a transação recusada (2) e a aprovada (1) cujo pagamento a impressora recusou.
            if (tecban)
            {
                if (transacao != 0) TEF_tecban.CancelaTef(ref MinhaECF);
                TEF_tecban.EncerraTEF();
            }
            else
            {
                if (transacao != 0) TEF_discado.CancelaTef(ref MinhaECF);
                TEF_discado.EncerraTEF();
            }
        }

        /// <summary>
        /// After a successful administrative operation, its receipt is printed when the manager
        /// asks for one. The operation is confirmed only if that printing succeeds or no printing
        /// was needed.
        /// </summary>
        private void AdministrativoTef(bool tecban)
        {
            bool imprime = false;
            if ((tecban ? TEF_tecban.Administrativo(ref imprime) : TEF_discado.Administrativo(ref imprime)) != 1)
            {
                return;
            }
            if (imprime && !(tecban ? MinhaECF.ImprimeTEFtecban(" ", true) : MinhaECF.ImprimeTEF(" ", true)))
            {
                return;
            }
            if (tecban)
            {
                TEF_tecban.ConfirmaTef(ref MinhaECF);
            }
            else
            {
                TEF_discado.ConfirmaTef(ref MinhaECF);
            }
        }

        private void CancelaTransacaoTef(bool tecban)
        {
            // The amount is sent in cents, built the same way as in PagamentoTef.
            string valor = Numero(txtValor).ToString("0.00").Replace(",", "").Replace(".", "");
            // The document number, the date and the time are asked one after another. A null
            // answer to any of them skips the rest and returns before contacting the manager.
            string documento = Pergunta("Número do documento (NSU) da transação:", txtCodigo.Text);
            string data = documento == null ? null : Pergunta("Data da transação (ddmmaaaa):", DateTime.Today.ToString("ddMMyyyy"));
            string hora = data == null ? null : Pergunta("Hora da transação (hhmmss):", "");
            if (hora == null)
            {
                return;
            }
            if (tecban ? TEF_tecban.CancelaTransacao(valor, txtDescricao.Text, documento, data, hora) : TEF_discado.CancelaTransacao(valor, txtDescricao.Text, documento, data, hora))
            {
                // Confirmation follows only when both the cancellation and the printing of its
                // receipt succeed.
                if (tecban ? MinhaECF.ImprimeTEFtecban(" ", true) : MinhaECF.ImprimeTEF(" ", true))
                {
                    if (tecban)
                    {
                        TEF_tecban.ConfirmaTef(ref MinhaECF);
                    }
                    else
                    {
                        TEF_discado.ConfirmaTef(ref MinhaECF);
                    }
                }
            }
        }

        private void PagamentoAmplacard()
        {
            float valor = Numero(txtValor);
            TEF_Amplacard amplacard = new TEF_Amplacard();
            // Both the manager check and the card check must return 1 before the sale is
            // attempted.
            if (amplacard.VerificaGP() != 1 || amplacard.VerificaCartao() != 1)
            {
                return;
            }
            amplacard.ValorVenda = valor;
            // Cancelled items are null in the mirror and are left out of the list sent to
            // Amplacard.
            amplacard.Itens.AddRange(itensCupom.Where(i => i != null));
            string cupom = "";
            // Pagamento runs only after Vender returns 1. The receipt is kept for FechaCupom only
            // when the printer also accepts the payment.
            if (amplacard.Vender(ref cupom) == 1 && Pagamento(cbPagamentos.Text, valor) == 1)
            {
                comprovanteAmplacard = cupom;
            }
        }

        private void MemoriaFiscal(Func<int, int, string, string, int> leitura, bool tipo)
        {
            // Only the LMFC and LMFS tasks ask for an output option; the MFD tasks pass "0", which
            // their wrappers ignore.
            string opcao = tipo ? Pergunta("1 - impressa, 2 - espelho, 3 - arquivo Cotepe:", "1") : "0";
            string inicio = opcao == null ? null : Pergunta("Início (data dd/mm/aaaa ou número da redução):", DateTime.Today.ToString("dd/MM/yyyy"));
            string fim = inicio == null ? null : Pergunta("Fim (data dd/mm/aaaa ou número da redução):", inicio);
            if (fim != null)
            {
                // The second argument is 0 when the start value contains a slash, meaning a date,
                // and 1 otherwise; for example, a reduction number such as 15 gives 1. int.Parse
                // throws on a non-numeric option, and Tarefa shows that as a message.
                leitura(int.Parse(opcao), inicio.Contains("/") ? 0 : 1, inicio, fim);
            }
        }

        private void AbreDAV()
        {
            using (DAV_Identifica identifica = new DAV_Identifica(configDefine))
            {
                identifica.ShowDialog();
                // A new DAV and empty text are created each time the dialog closes, and the
                // document is then opened with the data collected by the dialog.
                dav = new Funcoes.DAV();
                textoDAV = "";
                MostraDAV(dav.DAVAbre(identifica.Dav_Tipo, identifica.Dav_Nome, identifica.Dav_CPF, identifica.Dav_IdCliente, ref textoDAV));
            }
        }

        private void FechaDAV()
        {
            if (MostraDAV(dav.DAVFecha("", ref textoDAV, Numero(txtDesconto))) == 1)
            {
                // The DAV text and then its second copy (SegVia) are printed only when DAVFecha
                // returns 1.
                dav.Dav_ImprimeCupom(textoDAV);
                dav.Dav_ImprimeCupom(dav.SegVia);
            }
        }

        private int MostraDAV(int resultado)
        {
            // Replaces, rather than appends to, the receipt box with the whole DAV text. The
            // result is passed through so callers can test it in the same expression.
            txtCupom.Text = textoDAV.Replace("\r\n", "\n").Replace("\n", Environment.NewLine) + Environment.NewLine;
            return resultado;
        }

        private int MostraPV(int resultado)
        {
            txtCupom.Text = textoPV.Replace("\r\n", "\n").Replace("\n", Environment.NewLine) + Environment.NewLine;
            return resultado;
        }

        private void ImportaAbastecimentos()
        {
            using (ImportaPosto importa = new ImportaPosto { lngTurno = MinhaECF.Turno, config88 = configDefine.config_88 })
            {
                importa.ShowDialog();
                // Nothing is sold when the dialog returns no selected fuelling codes.
                if (importa.valores == null || importa.valores.Count == 0)
                {
                    return;
                }
                ConexaoDB dadosPosto = new ConexaoDB(TipoDB.SQlServerPreferencial);
                // Loads every fuelling not yet tied to a cupom, together with all goods. Only the
                // rows the operator selected are sold.
                DataTable abastecimentos = dadosPosto.Get_DS("SELECT CODIGO, BICO, LITRAGEM, PRECOUNITARIO, CUPOMFISCAL, SERIE, TURNO, USUARIO FROM POSTO_COMPANYTEC WHERE CUPOMFISCAL Is Null").Tables[0];
                DataTable mercadorias = new ConexaoDB(TipoDB.Firebird).Get_DS("SELECT CODIGO, DESCRICAO, SITUACAOTRIBUTARIA, UNIDADE FROM MERCADORIA").Tables[0];
                foreach (DataRow abastecimento in abastecimentos.Rows)
                {
                    // The nozzle number is looked up as a goods CODIGO. Rows with no matching
                    // goods, or not selected, are skipped and keep a null CUPOMFISCAL, so they are
                    // offered again next time.
                    DataRow mercadoria = mercadorias.Select("CODIGO = " + Convert.ToInt32(abastecimento["BICO"])).FirstOrDefault();
                    if (!importa.valores.Contains(Convert.ToInt32(abastecimento["CODIGO"])) || mercadoria == null)
                    {
                        continue;
                    }
                    if (Vende(mercadoria["CODIGO"].ToString(), mercadoria["DESCRICAO"].ToString(), mercadoria["SITUACAOTRIBUTARIA"].ToString(), mercadoria["UNIDADE"].ToString(),
                        Convert.ToSingle(abastecimento["LITRAGEM"]), Convert.ToSingle(abastecimento["PRECOUNITARIO"]), 0) == 1)
                    {
                        // Each fuelling sold is counted on the printer and stamped with the cupom,
                        // series, shift and user of the sale.
                        MinhaECF.QtAbastecida++;
                        abastecimento["CUPOMFISCAL"] = MinhaECF.nrCupom;
                        abastecimento["SERIE"] = MinhaECF.Serie;
                        abastecimento["TURNO"] = MinhaECF.Turno;
                        abastecimento["USUARIO"] = MinhaECF.Usuario;
                    }
                }
                // Writes the stamped rows back to the fuel database in one call after the loop.
                dadosPosto.Set_DS(abastecimentos);
            }
        }

        private void Concentrador(Action comando)
        {
            if (posto == null)
            {
                MessageBox.Show("Concentrador não configurado (CONFIG_DADOS " + ConfigPortaConcentrador + ").");
                return;
            }
            // Cada comando pausa o Fluxo e usa a porta; um de cada vez.
            new Thread(() => { lock (posto) comando(); }) { IsBackground = true }.Start();
        }
    }
}
