using System;
using System.IO;
using System.Windows.Forms;

namespace AcessoDados
{
    /// <summary>
    /// Asks for the connection string of a database whose .ini file is missing and writes it as
    /// the first line of that file. Closing without confirming writes nothing.
    /// </summary>
    public class Servidor : Form
    {
        private readonly string nomeArq;
        public TextBox txtConexao = new TextBox();
        public Button btnGravar = new Button();

        public Servidor(string nomeArq, TipoDB Tipo)
        {
            this.nomeArq = nomeArq;
            Text = "Conexão com o banco de dados " + Tipo;
            ClientSize = new System.Drawing.Size(520, 90);
            StartPosition = FormStartPosition.CenterScreen;
            Label lblConexao = new Label { Text = "String de conexão (" + Path.GetFileName(nomeArq.Replace('\\', '/')) + "):", Location = new System.Drawing.Point(10, 10), AutoSize = true };
            txtConexao.SetBounds(10, 30, 500, 20);
            btnGravar.Text = "Gravar";
            btnGravar.SetBounds(430, 58, 80, 25);
            btnGravar.Click += btnGravar_Click;
            AcceptButton = btnGravar;
            Controls.AddRange(new Control[] { lblConexao, txtConexao, btnGravar });
        }

        private void btnGravar_Click(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(txtConexao.Text.Trim())) return;
            File.WriteAllText(nomeArq, txtConexao.Text.Trim() + Environment.NewLine);
            Close();
        }
    }
}
