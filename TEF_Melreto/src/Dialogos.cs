/*
 * Builds small modal forms on one base class. Each subclass adds its fields in its constructor
 * through Campo, which stacks them downward, and Dialogo.OnLoad then places the OK button under
 * the last field and sizes the window to fit. Values the caller sets before ShowDialog are copied
 * into the controls in the subclasses' OnLoad overrides. Clicking OK runs the subclass's Confirma,
 * which normalizes the entries into public fields, while Esc just closes the form.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace TEF_Melreto
{
    /// <summary>
    /// Base of the Amplacard dialogs: a column of labelled fields and an OK button. The values are
    /// taken only on OK (Confirma); closed any other way (Esc, X), a dialog keeps its safe defaults.
    /// </summary>
    public class Dialogo : Form
    {
        /// <summary>
        /// The vertical position of the next label. Campo advances it, and OnLoad uses its final
        /// value for the button and the window height.
        /// </summary>
        private int Topo = 12;
        private Button btOK = new Button();

        protected Dialogo(string titulo)
        {
            Text = titulo;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            btOK.Text = "OK";
            btOK.DialogResult = DialogResult.OK;
            // Confirma runs during the click, before the modal loop closes the form with the
            // button's OK result.
            btOK.Click += (s, e) => Confirma();
            AcceptButton = btOK;
        }

        protected T Campo<T>(string rotulo, T controle) where T : Control
        {
            Controls.Add(new Label { Text = rotulo, Left = 12, Top = Topo, AutoSize = true });
            // The control sits 18 pixels below its label and keeps its own height, with the width
            // fixed at 420.
            controle.SetBounds(12, Topo + 18, 420, controle.Height);
            Controls.Add(controle);
            // Example: starting at 12, a 20-pixel TextBox puts its label at 12 and itself at 30,
            // then moves Topo to 60 for the next field.
            Topo += controle.Height + 28;
            return controle;
        }

        protected override void OnLoad(EventArgs e)
        {
            // The button is placed here rather than in the constructor because Topo only reaches
            // its final value after the subclass constructor has added every field.
            btOK.SetBounds(357, Topo, 75, 25);
            Controls.Add(btOK);
            // The extra 37 is the 25-pixel button plus a 12-pixel bottom margin.
            ClientSize = new Size(444, Topo + 37);
            base.OnLoad(e);
        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            // There is no CancelButton, so Esc is handled here. The form closes without calling
            // Confirma, and the public fields keep their defaults.
            if (keyData == Keys.Escape) { Close(); return true; }
            return base.ProcessDialogKey(keyData);
        }

        protected virtual void Confirma() { }

        /// <summary>
        /// Keeps only the digit characters; for example, "12.345-6" gives "123456", and a text with
        /// no digits gives "".
        /// </summary>
        protected static string Digitos(string texto)
        {
            string d = "";
            foreach (char c in texto) if (char.IsDigit(c)) d += c;
            return d;
        }
    }

    /// <summary>The customer's WinGuest card number, zero-padded to the 16 digits the requests send; "" on cancel.</summary>
    public class EntraCartao : Dialogo
    {
        public String CartaoNum = "";
        private TextBox txtCartao;

        public EntraCartao() : base("Cartão Amplacard")
        {
            txtCartao = Campo("Número do cartão:", new TextBox { MaxLength = 16 });
        }

        protected override void Confirma()
        {
            string d = Digitos(txtCartao.Text);
            // Example: "123" becomes "0000000000000123", while a text with no digits stays "" even
            // on OK.
            CartaoNum = d == "" ? "" : d.PadLeft(16, '0');
        }
    }

    /// <summary>Shows a text (card data, sale type, receipt, items) for the operator to check.</summary>
    public class Conferencia : Dialogo
    {
        public String Texto = "";
        private TextBox txtTexto;

        public Conferencia() : base("Conferência")
        {
            txtTexto = Campo("", new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Height = 300, Font = new Font(FontFamily.GenericMonospace, 9) });
        }

        protected override void OnLoad(EventArgs e)
        {
            // Copied at load, so the caller can assign Texto after construction and before
            // ShowDialog.
            txtTexto.Text = Texto;
            base.OnLoad(e);
        }
    }

    /// <summary>Picks one of the three sale types; Retorno is the chosen name unchanged, "" on cancel.</summary>
    public class Selecao : Dialogo
    {
        public String Item1 = "", Item2 = "", Item3 = "";
        public String Retorno = "";
        private ListBox lstTipos;

        public Selecao() : base("Tipo de venda")
        {
            lstTipos = Campo("Selecione o tipo de venda:", new ListBox { Height = 60 });
            // A double-click confirms directly; setting DialogResult closes the modal form just as
            // OK would.
            lstTipos.DoubleClick += (s, e) => { Confirma(); DialogResult = DialogResult.OK; };
        }

        protected override void OnLoad(EventArgs e)
        {
            // The three names are added at load, so they must be set before ShowDialog. The first
            // is preselected, so OK without a choice returns Item1.
            lstTipos.Items.AddRange(new object[] { Item1, Item2, Item3 });
            lstTipos.SelectedIndex = 0;
            base.OnLoad(e);
        }

        protected override void Confirma()
        {
            Retorno = (string)lstTipos.SelectedItem ?? "";
        }
    }

    /// <summary>The customer's password, 6 digits (zero-padded); "000000" on cancel.</summary>
    public class Senha : Dialogo
    {
        public String Pasw = "000000";
        private TextBox txtSenha;

        public Senha() : base("Senha do cliente")
        {
            txtSenha = Campo("Senha:", new TextBox { MaxLength = 6, PasswordChar = '*' });
        }

        protected override void Confirma()
        {
            // Unlike EntraCartao, an empty entry still becomes "000000", and "12" becomes
            // "000012".
            Pasw = Digitos(txtSenha.Text).PadLeft(6, '0');
        }
    }

    /// <summary>Optional prescription data; all "" when left blank or on cancel.</summary>
    public class Receita : Dialogo
    {
        public String sData = "", ReceitaN = "", Tipo = "", Doc = "", Medico = "";
        private TextBox txtData, txtReceita, txtTipo, txtDoc, txtMedico;

        public Receita() : base("Receita")
        {
            txtData = Campo("Data da receita (dd/mm/aaaa):", new TextBox { MaxLength = 10 });
            txtReceita = Campo("Número da receita:", new TextBox { MaxLength = 10 });
            txtTipo = Campo("Tipo do documento do prescritor (ex.: CRM):", new TextBox { MaxLength = 8 });
            txtDoc = Campo("Número do documento:", new TextBox { MaxLength = 8 });
            txtMedico = Campo("Médico:", new TextBox { MaxLength = 40 });
        }

        protected override void Confirma()
        {
            sData = txtData.Text.Trim();
            ReceitaN = txtReceita.Text.Trim();
            Tipo = txtTipo.Text.Trim();
            Doc = txtDoc.Text.Trim();
            Medico = txtMedico.Text.Trim();
        }
    }

    /// <summary>Number of instalments, 1 to ParcelaMax (at least 1); 1 on cancel.</summary>
    public class Parcela : Dialogo
    {
        public int ParcelaMax = 1;
        public int ParcelaEsc = 1;
        private NumericUpDown numParcelas;

        public Parcela() : base("Parcelas")
        {
            numParcelas = Campo("Quantidade de parcelas:", new NumericUpDown { Minimum = 1, Maximum = 1 });
        }

        protected override void OnLoad(EventArgs e)
        {
            // Raised here because ParcelaMax is set after construction. Math.Max keeps the maximum
            // at 1 or more, so a ParcelaMax of 0 still allows 1.
            numParcelas.Maximum = Math.Max(1, ParcelaMax);
            base.OnLoad(e);
        }

        protected override void Confirma()
        {
            ParcelaEsc = (int)numParcelas.Value;
        }
    }

    /// <summary>Authorization number and amount of the sale to cancel; "" and 0 on cancel.</summary>
    public class Autorizacao : Dialogo
    {
        public String nAutorizacao = "";
        public float VlVenda = 0;
        private TextBox txtAutorizacao, txtValor;

        public Autorizacao() : base("Cancelar venda")
        {
            txtAutorizacao = Campo("Número da autorização:", new TextBox { MaxLength = 10 });
            txtValor = Campo("Valor da venda:", new TextBox());
        }

        protected override void Confirma()
        {
            nAutorizacao = Digitos(txtAutorizacao.Text);
            // Parsed with the current culture, so under a culture with comma decimals "1.234,56"
            // reads as 1234.56. Text that cannot be parsed leaves VlVenda at 0, because TryParse
            // writes 0 on failure.
            float.TryParse(txtValor.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out VlVenda);
        }
    }
}
