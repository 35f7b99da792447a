using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PAF_ECF;

namespace PAF_ECF
{
    /// <summary>
    /// Modal dialog that identifies the customer on a pre-sale document. The caller reads the
    /// result from Dav_Tipo, Dav_IdCliente, Dav_CPF and Dav_Nome after the dialog closes.
    /// </summary>
    public class DAV_Identifica : Form
    {
        private Funcoes.DAV MeuDAV;

        private ECF_Padrao.Configuracoes configDefine;

        public int Dav_Tipo = 0;

        public int Dav_IdCliente = 0;

        public string Dav_CPF = "";

        public string Dav_Nome = "";

        private Label label1;

        private ComboBox comboBox1;

        private TextBox idCli;

        private Label label4;

        private Button button1;

        private Button btConfirmar;

        private Label label5;

        private TextBox textBox2;

        private Label label6;

        private TextBox textBox1;

        private IContainer components = null;

        public DAV_Identifica(ECF_Padrao.Configuracoes config)
        {
            InitializeComponent();
            configDefine = config;
        }

        private void DAV_Identifica_Load(object sender, EventArgs e)
        {
            MeuDAV = new Funcoes.DAV();
            AcessoDados.ConexaoDB cdb = new AcessoDados.ConexaoDB(AcessoDados.TipoDB.firebird);
            comboBox1.ValueMember = "CODIGO";
            comboBox1.DisplayMember = "TIPO";
            comboBox1.DataSource = cdb.Get_DS("SELECT CODIGO, TIPO FROM DAV_TIPO ORDER BY CODIGO").Tables[0];
            // DAV_TIPO must return at least one row. On an empty list, setting index 0 throws.
            comboBox1.SelectedIndex = 0;
            idCli.Text = "";
            // The designer leaves the error text visible, so it is cleared until a tax ID fails
            // validation.
            label4.Text = "";
        }

        private void DAV_Identifica_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F1)
            {
                button1.PerformClick();
            }
            // Escape confirms instead of cancelling. With ControlBox off, this and the confirm
            // button are the only ways to close the dialog.
            if (e.KeyCode == Keys.Escape)
            {
                btConfirmar_Click(sender, e);
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            ConsultaCliente consultaCliente = new ConsultaCliente();
            consultaCliente.ShowDialog();
            string codigoCliente = "";
            codigoCliente = consultaCliente.CodigoCliente;
            long codigoNumero;
            // If no customer was picked, the code parses to 0, and only that number is placed into
            // the queries.
            long.TryParse(codigoCliente, out codigoNumero);
            AcessoDados.ConexaoDB cdb = new AcessoDados.ConexaoDB(AcessoDados.TipoDB.Cadastro);
            textBox1.Text = cdb.Exec_MAX_String("SELECT CPF FROM CLIENTE WHERE CODIGO = " + codigoNumero);
            textBox2.Text = cdb.Exec_MAX_String("SELECT NOME FROM CLIENTE WHERE CODIGO = " + codigoNumero);
            // Blank input masks and all-zero CPF/CNPJ values are cleared, so they skip ValidaDOC
            // and count as no tax ID.
            if (textBox1.Text == "___.___.___-__")
                textBox1.Text = "";
            if (textBox1.Text == "__.___.___/____-__")
                textBox1.Text = "";
            if (textBox1.Text == "000.000.000-00")
                textBox1.Text = "";
            if (textBox1.Text == "00000000000")
                textBox1.Text = "";
            if (textBox1.Text == "00.000.000/0000-00")
                textBox1.Text = "";
            if (textBox1.Text == "00000000000000")
                textBox1.Text = "";
            // When config_17 is 1, a customer other than the walk-in record stays locked to its
            // stored data.
            if (codigoNumero != 0L && textBox2.Text.Trim().ToUpper() != "AO CONSUMIDOR" && configDefine.config_17 == 1L)
            {
                textBox1.Enabled = false;
                textBox2.Enabled = false;
                button1.Enabled = false;
            }
            // The hidden idCli box carries the picked code. If it is empty, confirming falls
            // through to the walk-in default.
            idCli.Text = codigoCliente.ToString();
            btConfirmar.Focus();
        }

        private void btConfirmar_Click(object sender, EventArgs e)
        {
            string nomenovo = "";
            // Punctuation is stripped from the name, so "J.P. (ME)" becomes "JP ME".
            nomenovo = textBox2.Text.Replace(".", "");
            nomenovo = nomenovo.Replace(",", "");
            nomenovo = nomenovo.Replace("/", "");
            nomenovo = nomenovo.Replace(":", "");
            nomenovo = nomenovo.Replace(";", "");
            nomenovo = nomenovo.Replace("*", "");
            nomenovo = nomenovo.Replace("(", "");
            nomenovo = nomenovo.Replace(")", "");
            nomenovo = nomenovo.Replace(">", "");
            nomenovo = nomenovo.Replace("<", "");
            nomenovo = nomenovo.Replace("&", "");
            nomenovo = nomenovo.Replace("+", "");
            if (textBox1.Text.Length > 0)
            {
                bool z = false;
                Funcoes.Funcoes funcoes = new Funcoes.Funcoes();
                z = funcoes.ValidaDOC(textBox1.Text);
                if (z)
                {
                    Dav_CPF = textBox1.Text;
                    _ = int.TryParse(comboBox1.SelectedValue.ToString(), out Dav_Tipo);
                    _ = int.TryParse(idCli.Text.ToString(), out Dav_IdCliente);
                    // An empty name box leaves Dav_Nome at its previous value.
                    if (textBox2.Text.Length > 0)
                    {
                        Dav_Nome = nomenovo;
                    }
                    _ = int.TryParse(idCli.Text, out MeuDAV.idCli);
                    Close();
                }
                else
                {
                    // The dialog stays open until the tax ID is corrected or cleared.
                    label4.Text = "* CPF invalido!";
                    return;
                }
            }
            if (idCli.Text.Length > 0)
            {
                _ = int.TryParse(comboBox1.SelectedValue.ToString(), out Dav_Tipo);
                _ = int.TryParse(idCli.Text.ToString(), out Dav_IdCliente);
                if (textBox2.Text.Length > 0)
                {
                    Dav_Nome = nomenovo;
                }
                _ = int.TryParse(idCli.Text, out MeuDAV.idCli);
                Dav_CPF = textBox1.Text.ToString();
                Close();
            }
            else
            {
                // The type picked in the box is used. Code 1 is used only when none is picked.
                _ = int.TryParse(comboBox1.SelectedValue.ToString(), out Dav_Tipo);
                if (Dav_Tipo == 0)
                    Dav_Tipo = 1;
                Dav_IdCliente = 1;
                Dav_Nome = nomenovo;
                Close();
            }
        }

        private void btConfirmar_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                textBox2.Focus();
            }
        }

        private void textBox2_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                btConfirmar.Focus();
            }
            if (e.KeyCode == Keys.Escape)
            {
                textBox1.Focus();
            }
        }

        private void textBox1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                textBox2.Focus();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            label1 = new Label();
            comboBox1 = new ComboBox();
            idCli = new TextBox();
            label4 = new Label();
            button1 = new Button();
            btConfirmar = new Button();
            label5 = new Label();
            textBox2 = new TextBox();
            label6 = new Label();
            textBox1 = new TextBox();
            SuspendLayout();
            label1.AutoSize = true;
            label1.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            label1.Location = new Point(31, 18);
            label1.Name = "label1";
            label1.Size = new Size(83, 13);
            label1.TabIndex = 0;
            label1.Text = "Tipo de DAV:";
            comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBox1.Font = new Font("Microsoft Sans Serif", 18f, FontStyle.Regular, GraphicsUnit.Point, 0);
            comboBox1.FormattingEnabled = true;
            comboBox1.Location = new Point(33, 34);
            comboBox1.Name = "comboBox1";
            comboBox1.Size = new Size(285, 37);
            comboBox1.TabIndex = 0;
            comboBox1.TabStop = false;
            idCli.Location = new Point(327, 34);
            idCli.Name = "idCli";
            idCli.Size = new Size(39, 20);
            idCli.TabIndex = 6;
            idCli.Visible = false;
            label4.AutoSize = true;
            label4.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Bold, GraphicsUnit.Point, 0);
            label4.ForeColor = Color.Red;
            label4.Location = new Point(324, 114);
            label4.Name = "label4";
            label4.Size = new Size(110, 16);
            label4.TabIndex = 7;
            label4.Text = "* CPF invalido!";
            button1.FlatStyle = FlatStyle.Popup;
            button1.Location = new Point(34, 233);
            button1.Name = "button1";
            button1.Size = new Size(125, 40);
            button1.TabIndex = 4;
            button1.Text = "Buscar cliente (F1)";
            button1.UseVisualStyleBackColor = true;
            button1.Click += new EventHandler(button1_Click);
            btConfirmar.FlatStyle = FlatStyle.Popup;
            btConfirmar.Location = new Point(268, 233);
            btConfirmar.Name = "btConfirmar";
            btConfirmar.Size = new Size(171, 40);
            btConfirmar.TabIndex = 3;
            btConfirmar.Text = "&Confirmar (ESC)";
            btConfirmar.UseVisualStyleBackColor = true;
            btConfirmar.Click += new EventHandler(btConfirmar_Click);
            btConfirmar.KeyDown += new KeyEventHandler(btConfirmar_KeyDown);
            label5.AutoSize = true;
            label5.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Bold, GraphicsUnit.Point, 0);
            label5.Location = new Point(29, 149);
            label5.Name = "label5";
            label5.Size = new Size(211, 20);
            label5.TabIndex = 13;
            label5.Text = "NOME / RAZÃO SOCIAL:";
            textBox2.Font = new Font("Microsoft Sans Serif", 18f, FontStyle.Regular, GraphicsUnit.Point, 0);
            textBox2.Location = new Point(33, 172);
            textBox2.MaxLength = 40;
            textBox2.Name = "textBox2";
            textBox2.Size = new Size(406, 35);
            textBox2.TabIndex = 2;
            textBox2.KeyDown += new KeyEventHandler(textBox2_KeyDown);
            label6.AutoSize = true;
            label6.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Bold, GraphicsUnit.Point, 0);
            label6.Location = new Point(29, 78);
            label6.Name = "label6";
            label6.Size = new Size(107, 20);
            label6.TabIndex = 12;
            label6.Text = "CPF / CNPJ:";
            textBox1.Font = new Font("Microsoft Sans Serif", 18f, FontStyle.Regular, GraphicsUnit.Point, 0);
            textBox1.Location = new Point(34, 101);
            textBox1.MaxLength = 14;
            textBox1.Name = "textBox1";
            textBox1.Size = new Size(284, 35);
            textBox1.TabIndex = 1;
            textBox1.KeyDown += new KeyEventHandler(textBox1_KeyDown);
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(480, 298);
            ControlBox = false;
            base.Controls.Add(label5);
            base.Controls.Add(textBox2);
            base.Controls.Add(label6);
            base.Controls.Add(textBox1);
            base.Controls.Add(button1);
            base.Controls.Add(btConfirmar);
            base.Controls.Add(label4);
            base.Controls.Add(idCli);
            base.Controls.Add(comboBox1);
            base.Controls.Add(label1);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            KeyPreview = true;
            MaximizeBox = false;
            MinimizeBox = false;
            base.Name = "DAV_Identifica";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Identificação do DAV";
            base.Load += new EventHandler(DAV_Identifica_Load);
            base.KeyDown += new KeyEventHandler(DAV_Identifica_KeyDown);
            ResumeLayout(performLayout: false);
            PerformLayout();
        }
    }
}
