/*
 * Handles the sale-lookup screen of the Gerenciador form. The locate button calls Lista with
 * vlRBPDV and then sets up the dgVendas grid columns. RecuperaDataSelecionada turns the two date
 * pickers into integer, zero-padded string and DateTime form fields. limpaVariavelProduto resets
 * the coupon and item string fields.
 */
using System;
using System.Windows.Forms;
using AcessoDados;

namespace sat_ecf
{
    public partial class Gerenciador : Form
    {
        /// <summary>
        /// Each field is set to an empty string, not null, so later string use of these fields does
        /// not meet a null.
        /// </summary>
        void limpaVariavelProduto()
        {
            NPDV = "";
            EnderecoXML = "";
            NumeroCFe = "";
            CodItem = "";
            DescricaoItem = "";
            CFOPItem = "";
            QntItem = "";
            TItem = "";
            CSTICMSItem = "";
            VlBCICMSItem = "";
            AliqICMSItem = "";
            VlICMSItem = "";
            CSTPISItem = "";
            VlPISItem = "";
            VLPISSTItem = "";
            CSTCOFINSItem = "";
            VlCOFINSItem = "";
            VLCOFINSSTItem = "";
    }
        private void btnEnviaXMLEmail_Click(object sender, EventArgs e)
        {


        }


        private void btnLocalizar_Click(object sender, EventArgs e)
        {
            // ordenaDataGrid runs after Lista because it indexes columns 0 to 9 of dgVendas; with
            // fewer than ten columns, the indexing throws.
            Lista(vlRBPDV);
            ordenaDataGrid();
        }

        public void ordenaDataGrid()
        {
            // Any exception, such as a missing column, is swallowed, so every setting after the
            // failing line is skipped without notice.
            try
            {
                dgVendas.Columns[0].HeaderText = "Cupom";
                dgVendas.Columns[0].SortMode = DataGridViewColumnSortMode.NotSortable;

                dgVendas.Columns[1].HeaderText = "Data";
                dgVendas.Columns[1].SortMode = DataGridViewColumnSortMode.NotSortable;

                dgVendas.Columns[2].HeaderText = "Valor";
                dgVendas.Columns[2].SortMode = DataGridViewColumnSortMode.NotSortable;
                // "C2" shows the value as currency with two decimals in the current culture, so
                // 12.5 shows as 12.50 with the culture's currency symbol.
                dgVendas.Columns[2].DefaultCellStyle.Format = "C2";

                dgVendas.Columns[3].HeaderText = "Chave";
                dgVendas.Columns[3].SortMode = DataGridViewColumnSortMode.NotSortable;

                // Columns 4 to 9 stay in the grid but hidden, so their cell values can still be
                // read from the rows.
                dgVendas.Columns[4].Visible = false;
                dgVendas.Columns[5].Visible = false;
                dgVendas.Columns[6].Visible = false;
                dgVendas.Columns[7].Visible = false;
                dgVendas.Columns[8].Visible = false;
                dgVendas.Columns[9].Visible = false;

                dgVendas.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
                dgVendas.AllowUserToAddRows = false;
                dgVendas.AllowUserToDeleteRows = false;
                dgVendas.ReadOnly = true;
                dgVendas.AllowUserToResizeRows = false;
                dgVendas.AllowUserToResizeColumns = false;
                dgVendas.AllowUserToOrderColumns = false;
            }
            catch (Exception)
            { }

        }

        public void RecuperaDataSelecionada()
        {
            // The digits depend on the current culture's short date. With dd/MM/yyyy, 05/03/2024
            // becomes "05032024" and then the int 5032024, losing the leading zero. A separator
            // other than "/" stays in the string, and int.Parse then throws FormatException.
            dtInicial = int.Parse(DataInicial.Value.ToShortDateString().Replace("/", ""));
            dtFinal = int.Parse(DataFinal.Value.ToShortDateString().Replace("/", ""));

            diaInicial = "";
            mesInicial = "";
            anoInicial = "";
            diaFinal = "";
            mesFinal = "";
            anoFinal = "";

            diaInicial = Convert.ToString(DataInicial.Value.Day);

            // Pads a one-digit day to two characters, so 7 becomes "07". Months and the final date
            // get the same padding below.
            if (diaInicial == "1" || diaInicial == "2" || diaInicial == "3" || diaInicial == "4" || diaInicial == "5" || diaInicial == "6" || diaInicial == "7" || diaInicial == "8" || diaInicial == "9")
            {
                diaInicial = "0" + diaInicial;
            }
            mesInicial = Convert.ToString(DataInicial.Value.Month);

            if (mesInicial == "1" || mesInicial == "2" || mesInicial == "3" || mesInicial == "4" || mesInicial == "5" || mesInicial == "6" || mesInicial == "7" || mesInicial == "8" || mesInicial == "9")
            {
                mesInicial = "0" + mesInicial;
            }
            anoInicial = Convert.ToString(DataInicial.Value.Year);

            diaFinal = Convert.ToString(DataFinal.Value.Day);
            if (diaFinal == "1" || diaFinal == "2" || diaFinal == "3" || diaFinal == "4" || diaFinal == "5" || diaFinal == "6" || diaFinal == "7" || diaFinal == "8" || diaFinal == "9")
            {
                diaFinal = "0" + diaFinal;
            }

            mesFinal = Convert.ToString(DataFinal.Value.Month);
            if (mesFinal == "1" || mesFinal == "2" || mesFinal == "3" || mesFinal == "4" || mesFinal == "5" || mesFinal == "6" || mesFinal == "7" || mesFinal == "8" || mesFinal == "9")
            {
                mesFinal = "0" + mesFinal;
            }

            anoFinal = Convert.ToString(DataFinal.Value.Year);
            // Rebuilds the dates from year, month and day strings such as "2024/03/05", so the
            // results carry no time of day.
            datainicialMontada = DateTime.Parse(anoInicial + "/" + mesInicial + "/" + diaInicial);
            datafinalMontada = DateTime.Parse(anoFinal + "/" + mesFinal + "/" + diaFinal);
        }

    }
}
