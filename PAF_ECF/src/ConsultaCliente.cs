/*
 * A modal client picker. The constructor loads every CLIENTE row from the Cadastro database into
 * the grid once, and typing in txtNome narrows the rows through the table's DefaultView. OK or a
 * double-click copies the current row's CODIGO into CodigoCliente.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PAF_ECF
{
    /// <summary>
    /// Busca de cliente para o DAV: lista CLIENTE (código, nome, CPF) filtrada pelo nome digitado.
    /// CodigoCliente fica com o código escolhido, ou "" quando nada foi escolhido.
    /// </summary>
    public class ConsultaCliente : Form
    {
        public string CodigoCliente = "";

        private TextBox txtNome = new TextBox();
        private DataGridView gridClientes = new DataGridView();
        private Button btOK = new Button();
        private Button btCancel = new Button();

        public ConsultaCliente()
        {
            Text = "Consulta de clientes";
            ClientSize = new Size(520, 330);
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            txtNome.SetBounds(10, 10, 500, 20);
            // Each keystroke rebuilds the RowFilter. Quotes are doubled, and [, % and * are
            // wrapped in brackets so they match literally; for example, D'Av becomes NOME LIKE
            // '%D''Av%'. The cast needs DataSource to already hold a DataTable, which the
            // constructor's last line assigns.
            txtNome.TextChanged += (s, e) => ((System.Data.DataTable)gridClientes.DataSource).DefaultView.RowFilter = "NOME LIKE '%" + txtNome.Text.Replace("'", "''").Replace("[", "[[]").Replace("%", "[%]").Replace("*", "[*]") + "%'";
            gridClientes.SetBounds(10, 38, 500, 245);
            gridClientes.ReadOnly = true;
            gridClientes.AllowUserToAddRows = false;
            gridClientes.MultiSelect = false;
            gridClientes.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            gridClientes.CellDoubleClick += (s, e) => btOK.PerformClick();
            btOK.Text = "OK";
            btOK.SetBounds(340, 292, 80, 28);
            btOK.Click += btOK_Click;
            btCancel.Text = "Cancelar";
            btCancel.SetBounds(430, 292, 80, 28);
            btCancel.DialogResult = DialogResult.Cancel;
            AcceptButton = btOK;
            CancelButton = btCancel;
            Controls.AddRange(new Control[] { txtNome, gridClientes, btOK, btCancel });
            gridClientes.DataSource = new AcessoDados.ConexaoDB(AcessoDados.TipoDB.Cadastro).Get_DS("SELECT CODIGO, NOME, CPF FROM CLIENTE ORDER BY NOME").Tables[0];
        }

        private void btOK_Click(object sender, EventArgs e)
        {
            // With no current row the click does nothing and the dialog stays open.
            if (gridClientes.CurrentRow == null)
            {
                return;
            }
            // btOK has no DialogResult, so the assignment below is what closes the form with OK.
            CodigoCliente = gridClientes.CurrentRow.Cells["CODIGO"].Value.ToString();
            DialogResult = DialogResult.OK;
        }
    }
}
