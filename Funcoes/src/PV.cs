/*
 * Builds the text of a 48-column pre-sale slip and records each step as a row in SQL Server
 * tables. PVAbre starts a pre-sale: it sets nrPV and zeroes the running totals, and every later
 * call uses those values. PVVenderitem and PVCancelaItem add to or subtract from vlCupom. PVFecha
 * writes the final total. The slip text is passed by ref and grows across the calls, and PVAbre
 * clears it first. Each method returns 1 on success and 0 otherwise, and shows a message box
 * instead of throwing.
 */
using System;
using AcessoDados;
using Funcoes;
using System.Windows.Forms;
using System.Data;
using System.Drawing.Printing;
using Newtonsoft.Json;

namespace Funcoes
{
    /// <summary>
    /// Holds the state of one pre-sale at a time, so callers should use one instance per open
    /// pre-sale and call PVAbre before the other methods.
    /// </summary>
    public class PV
    {
        //Dados de Conexão com o Banco de Dados
        AcessoDados.ConexaoDB Dados = new ConexaoDB(TipoDB.SqlServer);
        /// <summary>
        /// Used only as the NUMEROCOO filter in the template queries of PVVenderitem and
        /// PVCancelaItem; this class never assigns it.
        /// </summary>
        public string nrCupom = "";
        /// <summary>
        /// Running net total of the open pre-sale, kept rounded to cents. PVAbre zeroes it,
        /// PVVenderitem adds to it, PVCancelaItem subtracts from it, and PVFecha prints and stores
        /// it.
        /// </summary>
        public float vlCupom = 0f;
        /// <summary>
        /// Count of items sold so far; PVVenderitem uses nrItem + 1 as the printed and stored item
        /// order.
        /// </summary>
        public int nrItem = 0;
        public float vlPago = 0f;
        public Int64 Usuario = 0;
        public Int64 Turno = 1;
        public string Serie = "";

        //CONTROLA NÚMERO DE PRÉ-VENDAS
        public string nrPV = "";

        /// <summary>
        /// Today's date as yyyyMMdd (for example 20240305), computed once when the instance is
        /// created, so an instance kept past midnight still writes the earlier date.
        /// </summary>
        public string Data = DateTime.Now.Year.ToString().PadLeft(4, '0') + DateTime.Now.Month.ToString().PadLeft(2, '0') + DateTime.Now.Day.ToString().PadLeft(2, '0');

        //ABRE PV
        public int PVAbre(float NumPV, ref string ImpCupom)
        {
            // Starts at 1, so the method returns 1 unless the catch runs.
            int funcinicio = 1;
            try
            {
                // Lookups for configuration and company data use this Access connection, while
                // pre-sale rows go through the SQL Server connection in Dados.
                ConexaoDB Conexao = new ConexaoDB(TipoDB.Access);

                //INFORMANDO O NUMERO DE PV
                if (Convert.ToInt64(Conexao.Configuracao_int(10)) == 1)
                {
                    PV_InfoTicket IT = new PV_InfoTicket();

                    // The dialog is modal, so IT.PV is read only after the user closes it.
                    IT.ShowDialog();

                    // If the text does not parse, TryParse sets NumPV to 0, and the next number is
                    // taken from PV_NUMERO below.
                    float.TryParse(IT.PV, out NumPV);

                }

                nrPV = "";

                string Emitente;
                Emitente = "";

                string Cnpj;
                Cnpj = "";

                Emitente = Conexao.Exec_MAX_String("SELECT EMPRESA.RAZAOSOCIAL FROM (EMPRESA INNER JOIN CAIXA ON EMPRESA.CODIGO = CAIXA.EMPRESA) INNER JOIN TURNO ON CAIXA.CODIGO = TURNO.CAIXA WHERE (((TURNO.CODIGO)=" + Turno + "))");
                Cnpj = Conexao.Exec_MAX_String("SELECT EMPRESA.CNPJ FROM (EMPRESA INNER JOIN CAIXA ON EMPRESA.CODIGO = CAIXA.EMPRESA) INNER JOIN TURNO ON CAIXA.CODIGO = TURNO.CAIXA WHERE (((TURNO.CODIGO)=" + Turno + "))");

                // Caixa stays 0, so the stored box and the three-digit prefix of nrPV are 0 and
                // "000".
                Int64 Caixa = 0;
                float lCupom = 0;

                // A positive number, either passed in or typed in the dialog, is used as given;
                // otherwise the highest stored number for the box plus one is used.
                if (NumPV > 0)
                {
                    lCupom = NumPV;
                }
                else
                {
                    lCupom = Dados.Exec_MAX_Float("SELECT Max(PV_NUMERO.Numero) AS MáxDeNumero FROM PV_NUMERO WHERE (((PV_NUMERO.Caixa)=" + Caixa.ToString() + "))");
                    lCupom = lCupom + 1;
                }

                string cPV = "PRÉ-VENDA";

                ImpCupom = "";
                // cPV has 9 characters, so (48 - 9) / 2 = 19 by integer division, and the title
                // line is 19 spaces + 9 + 19 spaces = 47 characters.
                ImpCupom = ImpCupom + "".PadLeft((48 - cPV.Length) / 2, ' ') + cPV + "".PadLeft((48 - cPV.Length) / 2, ' ') + "\r\n";
                ImpCupom = ImpCupom + "".PadLeft(48, '-') + "\r\n";
                ImpCupom = ImpCupom + "Numero PV: " + Caixa.ToString().PadLeft(3, '0') + lCupom.ToString().PadLeft(10, '0') + "\r\n";
                ImpCupom = ImpCupom + "Emitente: " + Emitente + "\r\n";
                ImpCupom = ImpCupom + "CPF/CNPJ Emitente: " + Cnpj + "\r\n";
                // The column headings match the widths in PVVenderitem: 3, 22, 5, 7 and 7
                // characters with single spaces between them, 48 in all.
                ImpCupom = ImpCupom + "ITM DESCRIÇÃO              QUANT V.UNIT. V.TOTAL\r\n";
                ImpCupom = ImpCupom + "--- ---------------------- ----- ------- -------\r\n";

                string Erro = "";

                Erro = Dados.Exec_SQL("Insert into PV_NUMERO (CAIXA, NUMERO) VALUES (" + Caixa + "," + lCupom + ")");

                if (Erro != "OK")
                {
                    Dados.Exec_SQL("Insert into PV_NUMERO (CAIXA, NUMERO) VALUES (" + Caixa + "," + lCupom + ")");
                }

                // For example, Caixa 0 and lCupom 57 give "000" + "0000000057" = "0000000057"
                // prefixed to 13 characters, "0000000000057".
                nrPV = Caixa.ToString().PadLeft(3, '0') + lCupom.ToString().PadLeft(10, '0');

                vlCupom = 0;
                nrItem = 0;
                vlPago = 0;

                String Msg = "";

                // The query supplies the table's columns for NewRow. Set_DS reports success with
                // the exact text "Salvo com sucesso", and any other text is shown to the user.
                DataSet ds = Dados.Get_DS("SELECT SERIE, TURNO, USUARIO, NUMEROPV, COO, DATAHORAECF, CPFCNPJ, NOMECLIENTE, DATA, TIPOPV, EXPORTADO, VENDEDOR, CLIENTE FROM PV_ABRECUPOM WHERE DATA = " + DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Day.ToString());

                DataRow DR = ds.Tables[0].NewRow();
                DR["USUARIO"] = Usuario.ToString();
                DR["NUMEROPV"] = nrPV;
                DR["DATAHORAECF"] = DateTime.Now.ToString();
                DR["DATA"] = Data.ToString();

                ds.Tables[0].Rows.Add(DR);

                Msg = Dados.Set_DS(ds.Tables[0]);

                if (Msg != "Salvo com sucesso")
                {
                    MessageBox.Show("Não foi possivel inserir este registro no banco de dados!" + Environment.NewLine + "Erro original: " + Msg);
                }

                funcinicio = 1;
            }

            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message.ToString());
                funcinicio = 0;
                return funcinicio;
            }
           
            return funcinicio;
        }

        //VENDE ITEM
        public int PVVenderitem(string Codigo, string Descricao, string Aliquota, float Quantidade, float ValorUnitario, string Unidade, float VlDesconto, ref string ImpCupom)
        {
            int funcvenda = 0;
            try
            {

            // Each field is padded and then cut to a fixed width, so a long description or value
            // cannot shift the columns. For example, quantity 2 and unit 1.5 print "2.0  ", "1.500
            // " and "3.00   ".
            ImpCupom = ImpCupom + (nrItem + 1).ToString().PadLeft(3, '0').Substring(0, 3) + " " + Descricao.PadRight(23, ' ').Substring(0, 22) + " " + string.Format("{0:0.0}", Quantidade).PadRight(6,' ').Substring(0, 5) + " " + string.Format("{0:0.000}", ValorUnitario).PadRight(8, ' ').Substring(0, 7) + " " + string.Format("{0:0.00}", Quantidade * ValorUnitario).PadRight(8, ' ').Substring(0, 7) + "\r\n";
            // A discount line is added only above one cent: 32 characters of label, "-", the
            // 7-character discount, a space and the 7-character net value.
            if (VlDesconto > 0.01)
            {
                ImpCupom = ImpCupom + "Desconto e Vl.Liquido do item".PadRight(32, ' ') + "-" + string.Format("{0:0.00}",VlDesconto).PadRight(8, ' ').Substring(0, 7) + " " + string.Format("{0:0.00}", (Quantidade * ValorUnitario) - VlDesconto).PadRight(8, ' ').Substring(0, 7) + "\r\n";
            }

            // Set before the insert, so a failed Set_DS is shown but still returns 1; only an
            // exception leaves 0.
            funcvenda = 1;

            vlCupom += (Quantidade * ValorUnitario) - VlDesconto;
            // Rounding through decimal keeps float error from piling up. For example, 0.1 + 0.2
            // becomes 0.30 rather than 0.3000000x.
            vlCupom = (float)Math.Round((decimal)vlCupom, 2);

            nrItem++;

            string Msg = "";

            DataSet ds = Dados.Get_DS("SELECT SERIE, TURNO, USUARIO, CONTADOR, NUMEROPV, NUMEROCOO, DATAHORAECF, ITEMORDEM, CODIGOITEM, DESCRICAOITEM, ALIQUOTAITEM, QUANTIDADEITEM, VLUNITARIOITEM, VLTOTALITEM, VLDESCONTO, EXPORTADO FROM PV_VENDEITEM WHERE NUMEROCOO = '" + nrCupom.ToString().Replace("'", "''") + "'");

            DataRow DR = ds.Tables[0].NewRow();
            DR["USUARIO"] = Usuario.ToString();
            DR["NUMEROPV"] = nrPV;
            DR["DATAHORAECF"] = DateTime.Now.ToString();
            // nrItem has already been incremented, so the first item is stored with order 1,
            // matching the printed "001" and the Item number PVCancelaItem looks up.
            DR["ITEMORDEM"] = nrItem;
            DR["CODIGOITEM"] = Codigo.ToString();
            DR["DESCRICAOITEM"] = Descricao.ToString();
            DR["ALIQUOTAITEM"] = Aliquota.ToString();
            DR["QUANTIDADEITEM"] = Quantidade;
            DR["VLUNITARIOITEM"] = ValorUnitario;
            DR["VLTOTALITEM"] = Quantidade * ValorUnitario;
            DR["VLDESCONTO"] = VlDesconto;
            ds.Tables[0].Rows.Add(DR);

            Msg = Dados.Set_DS(ds.Tables[0]);

            if (Msg != "Salvo com sucesso")
            {
                MessageBox.Show("Não foi possivel inserir este registro no banco de dados!" + Environment.NewLine + "Erro original: " + Msg);
            }

            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }

            return funcvenda;
        }

        //FECHA CUPOM PV
        public int PVFecha(string Vinculo, ref string ImpCupom)
        {
            int funcfecha = 0;
            try
            {
                ImpCupom = ImpCupom + "".PadLeft(48, '-') + "\r\n";
                // The label is cut to 37 characters, then a space and a 10-character right-aligned
                // total make 48. No line break is added after the total.
                ImpCupom = ImpCupom + "TOTAL (R$): ".PadRight(38, ' ').Substring(0, 37) + " " + string.Format("{0:0.00}", vlCupom).PadLeft(10, ' ');

                funcfecha = 1;

                string Msg = "";

                // The WHERE clause selects by the current nrPV, but only the new row added below
                // is filled.
                DataSet ds = Dados.Get_DS("SELECT SERIE, TURNO, USUARIO, NUMEROPV, COO, DATAHORAECF, VLTOTAL, OBSERVACAO, VINCULOPV, EXPORTADO FROM PV_FECHACUPOM  WHERE NUMEROPV = '" + nrPV.Replace("'", "''") + "'");

                DataRow DR = ds.Tables[0].NewRow();
                DR["USUARIO"] = Usuario.ToString();
                DR["NUMEROPV"] = nrPV.ToString();
                DR["DATAHORAECF"] = DateTime.Now.ToString();
                DR["VLTOTAL"] = vlCupom;
                DR["VINCULOPV"] = Vinculo.ToString();
                ds.Tables[0].Rows.Add(DR);

                Msg = Dados.Set_DS(ds.Tables[0]);

                if (Msg != "Salvo com sucesso")
                {
                    MessageBox.Show("Não foi possivel inserir este registro no banco de dados!" + Environment.NewLine + "Erro original: " + Msg);
                }
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message.ToString());
                funcfecha = 0;
                return funcfecha;
            }
            return funcfecha;
        }

        //CANCELA ITEM PV
        public int PVCancelaItem(int Item, ref string ImpCupom)
        {
            int cancela = 0;

            try
            {
                string xcodigoitem = "";
                float xvalor = 0;
                float xdesconto = 0;

                System.Data.DataTable Tabela = new DataTable();
                // Looks up the item by pre-sale number and item order, the same order PVVenderitem
                // stored. If nothing is found, the values stay empty and zero.
                Tabela = Dados.Get_DS("SELECT NUMEROPV, NUMEROCOO, ITEMORDEM, CODIGOITEM, VLTOTALITEM, VLDESCONTO FROM PV_VENDEITEM WHERE (((NUMEROPV)='" + nrPV.Replace("'", "''") + "') AND ((ITEMORDEM)=" + Item.ToString() + "))").Tables[0];

                if (Tabela.Rows.Count > 0)
                {
                    DataRow DR = Tabela.Rows[0];
                    xcodigoitem = DR["CODIGOITEM"].ToString();
                    float.TryParse(DR["VLTOTALITEM"].ToString(), out xvalor);
                    float.TryParse(DR["VLDESCONTO"].ToString(), out xdesconto);
                }

                float xcancelado = 0;
                // Any earlier cancellation of this item stores a positive VALORCANCELADO, so a
                // value above one cent stops a second cancellation and returns 0.
                xcancelado = Dados.Exec_MAX_Float("SELECT PV_CANCELAITEM.VALORCANCELADO FROM PV_CANCELAITEM WHERE (((PV_CANCELAITEM.NUMEROPV)='" + nrPV.Replace("'", "''") + "') AND ((PV_CANCELAITEM.ITEMORDEM)=" + Item.ToString() + "))");
                if (xcancelado > 0.01)
                {
                    MessageBox.Show("Item já cancelado!");
                    return 0;
                }

                // A missing item or an item worth one cent or less is skipped without printing or
                // storing anything, and the method returns 0.
                if (xcodigoitem.Length > 0 && xvalor > 0.01)
                {
                    // The net value is printed. For example, a total of 10.00 with a discount of
                    // 1.00 prints "-9.00".
                    ImpCupom = ImpCupom + "Cancelado item " + Item.ToString().PadLeft(3, '0') + "                      -" + String.Format("{0:0.00}", xvalor - xdesconto).PadRight(7, ' ') + "\r\n";
                    cancela = 1;

                    // Subtracts the same net value that PVVenderitem added and rounds the total
                    // to cents, as PVVenderitem does.
                    vlCupom -= (xvalor - xdesconto);
                    vlCupom = (float)Math.Round((decimal)vlCupom, 2);

                    string Msg = "";

                    DataSet ds = Dados.Get_DS("SELECT SERIE, TURNO, USUARIO, NUMEROPV, NUMEROCOO, ITEMORDEM, ITEM, VALORCANCELADO, DATAHORAECF, EXPORTADO FROM PV_CANCELAITEM WHERE NUMEROCOO = '" + nrCupom.Replace("'", "''") + "'");

                    DataRow DR = ds.Tables[0].NewRow();
                    DR["USUARIO"] = Usuario.ToString();
                    DR["NUMEROPV"] = nrPV;
                    DR["ITEMORDEM"] = Item;
                    DR["ITEM"] = xcodigoitem;
                    // The stored net value is the value the cancellation check above reads on the
                    // next attempt.
                    DR["VALORCANCELADO"] = (xvalor - xdesconto);
                    DR["DATAHORAECF"] = DateTime.Now.ToString();
                    ds.Tables[0].Rows.Add(DR);

                    Msg = Dados.Set_DS(ds.Tables[0]);

                    if (Msg != "Salvo com sucesso")
                    {
                        MessageBox.Show("Não foi possivel inserir este registro no banco de dados!" + Environment.NewLine + "Erro original: " + Msg);
                    }

                }
            }

            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message.ToString());
                cancela = 0;
                return cancela;
            }

           
            return cancela;
        }
    }
}
