/*
 * A one-field input dialog whose Resultado is both input and output: the caller sets it before
 * showing the form, Load copies it into the box, and FormClosed overwrites it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Funcoes
{
    /// <summary>Pede um valor ao operador, já preenchido com Resultado. Cancelar devolve null.</summary>
    public class Informe : Form
    {
        public string Resultado = "";

        public Label lblMensagem = new Label();
        public TextBox txtValor = new TextBox();

        public string Mensagem { get { return lblMensagem.Text; } set { lblMensagem.Text = value; } }

        public Informe()
        {
            Text = "Informe";
            ClientSize = new Size(420, 110);
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            lblMensagem.SetBounds(10, 10, 400, 35);
            txtValor.SetBounds(10, 48, 400, 20);
            Button btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK };
            btnOK.SetBounds(240, 78, 80, 25);
            Button btnCancela = new Button { Text = "Cancelar", DialogResult = DialogResult.Cancel };
            btnCancela.SetBounds(330, 78, 80, 25);
            AcceptButton = btnOK;
            CancelButton = btnCancela;
            Controls.AddRange(new Control[] { lblMensagem, txtValor, btnOK, btnCancela });
            // Runs at Load, so a Resultado assigned after construction but before ShowDialog still
            // appears in the box.
            Load += (s, e) => txtValor.Text = Resultado;
            // Any close other than OK, whether Cancel, Esc or the window's X, sets Resultado to
            // null, so callers must test for null before using it.
            FormClosed += (s, e) => Resultado = DialogResult == DialogResult.OK ? txtValor.Text : null;
        }
    }
}
