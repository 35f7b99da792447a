/*
 * A modal password dialog. Each OK click reads the manager password from the local database and
 * compares it with the typed text. A match sets Liberado and closes the dialog with OK; a mismatch
 * shows an error, clears the box and keeps the dialog open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AcessoDados;

namespace Funcoes
{
    /// <summary>
    /// Autorização do gerente: libera quando a senha digitada é igual à senha do gerente gravada em
    /// CONFIG_DADOS código 107 (banco local). Sem senha gravada nada é liberado.
    /// </summary>
    public class GerenteLibera : Form
    {
        public const int CodigoSenha = 107;

        public long Turno = 0;
        public bool Liberado = false;

        public Label lblMensagem = new Label();
        public TextBox txtSenha = new TextBox();
        public Button btnOK = new Button();
        public Button btnCancela = new Button();

        public string Mensagem { get { return lblMensagem.Text; } set { lblMensagem.Text = value; } }

        public GerenteLibera()
        {
            Text = "Liberação do gerente";
            ClientSize = new Size(420, 130);
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            lblMensagem.SetBounds(10, 10, 400, 40);
            Label lblSenha = new Label { Text = "Senha do gerente:", AutoSize = true, Location = new Point(10, 60) };
            txtSenha.SetBounds(130, 57, 180, 20);
            txtSenha.PasswordChar = '*';
            btnOK.Text = "OK";
            btnOK.SetBounds(240, 95, 80, 25);
            // btnOK has no DialogResult of its own, so a wrong password does not close the form.
            // Only btnOK_Click closes it, by setting DialogResult.
            btnOK.Click += btnOK_Click;
            btnCancela.Text = "Cancelar";
            btnCancela.SetBounds(330, 95, 80, 25);
            btnCancela.DialogResult = DialogResult.Cancel;
            AcceptButton = btnOK;
            CancelButton = btnCancela;
            Controls.AddRange(new Control[] { lblMensagem, lblSenha, txtSenha, btnOK, btnCancela });
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // The password is read on every click, so a value changed in CONFIG_DADOS applies
            // without reopening the dialog.
            string Senha = new ConexaoDB(TipoDB.Local).Configuracao_string(CodigoSenha);
            // The comparison is exact and case-sensitive. An empty stored password makes Liberado
            // false whatever is typed, and a failed attempt resets Liberado to false.
            Liberado = Senha.Length > 0 && txtSenha.Text == Senha;
            if (Liberado)
            {
                DialogResult = DialogResult.OK;
                return;
            }
            lblMensagem.Text = "Senha inválida!";
            txtSenha.Text = "";
        }
    }
}
