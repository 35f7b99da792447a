/*
 * Builds a fixed-size, screen-centred dialog titled "SAT" that shows the given text in large bold
 * red type above an OK button; the caller shows it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace sat_ecf
{
    /// <summary>A modal notice with a large red text and an OK button.</summary>
    public class Mensagem : Form
    {
        public Mensagem(string texto)
        {
            Text = "SAT";
            ClientSize = new Size(480, 180);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            // Because its DialogResult is OK, clicking the button closes a form opened with
            // ShowDialog, which then returns OK.
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(200, 140) };
            Controls.Add(new Label { Text = texto, Location = new Point(12, 12), Size = new Size(456, 120), ForeColor = Color.Red, Font = new Font("Microsoft Sans Serif", 12, FontStyle.Bold) });
            Controls.Add(ok);
            // Pressing Enter also triggers OK.
            AcceptButton = ok;
        }
    }
}
