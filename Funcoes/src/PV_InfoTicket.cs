/*
 * A single-field dialog for the pre-sale number; PV returns the text box exactly as typed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Funcoes
{
    /// <summary>Pede o número da pré-venda (PV) ao operador.</summary>
    public class PV_InfoTicket : Form
    {
        public TextBox txtPV = new TextBox();

        /// <summary>
        /// Read live and not validated, so it can be empty or non-numeric. It still holds the typed
        /// text if the window is closed with X, and with no cancel button Esc does not close it.
        /// </summary>
        public string PV { get { return txtPV.Text; } }

        public PV_InfoTicket()
        {
            Text = "Pré-venda";
            ClientSize = new Size(300, 85);
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Label lblPV = new Label { Text = "Número da pré-venda:", AutoSize = true, Location = new Point(10, 15) };
            txtPV.SetBounds(150, 12, 140, 20);
            Button btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK };
            btnOK.SetBounds(210, 50, 80, 25);
            AcceptButton = btnOK;
            Controls.AddRange(new Control[] { lblPV, txtPV, btnOK });
        }
    }
}
