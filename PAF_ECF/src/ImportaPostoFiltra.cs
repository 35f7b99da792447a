/*
 * A modal nozzle picker. The constructor reads the distinct BICO values whose CUPOMFISCAL is null
 * from the SQL Server database, lists them and preselects the first. OK stores the chosen value as
 * an int in BicoSelecionado.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace PAF_ECF
{
    /// <summary>
    /// Escolha do bico antes de listar os abastecimentos: lista os bicos com abastecimentos em aberto
    /// em POSTO_COMPANYTEC. BicoSelecionado fica com o bico escolhido, ou 0 quando nada foi escolhido.
    /// </summary>
    public class ImportaPostoFiltra : Form
    {
        public int BicoSelecionado = 0;

        private ListBox lstBicos = new ListBox();
        private Button btOK = new Button();
        private Button btCancel = new Button();

        public ImportaPostoFiltra()
        {
            Text = "Bico";
            ClientSize = new Size(220, 260);
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            lstBicos.SetBounds(10, 10, 200, 200);
            lstBicos.DoubleClick += (s, e) => btOK.PerformClick();
            btOK.Text = "OK";
            btOK.SetBounds(40, 220, 80, 28);
            btOK.Click += btOK_Click;
            btCancel.Text = "Cancelar";
            btCancel.SetBounds(130, 220, 80, 28);
            btCancel.DialogResult = DialogResult.Cancel;
            AcceptButton = btOK;
            CancelButton = btCancel;
            Controls.AddRange(new Control[] { lstBicos, btOK, btCancel });
            foreach (DataRow linha in new AcessoDados.ConexaoDB(AcessoDados.TipoDB.SQlServerPreferencial).Get_DS("SELECT DISTINCT BICO FROM POSTO_COMPANYTEC WHERE CUPOMFISCAL Is Null ORDER BY BICO").Tables[0].Rows)
            {
                lstBicos.Items.Add(linha["BICO"].ToString());
            }
            // With an empty list nothing is selected, and OK still closes with DialogResult.OK,
            // leaving BicoSelecionado at 0.
            if (lstBicos.Items.Count > 0)
            {
                lstBicos.SelectedIndex = 0;
            }
        }

        private void btOK_Click(object sender, EventArgs e)
        {
            if (lstBicos.SelectedItem != null)
            {
                // TryParse writes 0 on failure, so a non-numeric BICO also yields 0, which callers
                // cannot tell apart from no choice.
                int.TryParse(lstBicos.SelectedItem.ToString(), out BicoSelecionado);
            }
            // Set unconditionally, so OK always ends the dialog; only Cancel or closing the window
            // gives a different result.
            DialogResult = DialogResult.OK;
        }
    }
}
