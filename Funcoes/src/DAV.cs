/*
 * Records a DAV sale in the Bancodecupom database and builds its printable text alongside. A
 * caller opens a DAV with DAVAbre, which reserves the next number and resets the totals. It then
 * adds or cancels items, registers payments, optionally adds observation lines, and closes with
 * DAVFecha. Each step appends fixed-width lines to the caller's ImpCupom string, passed by ref,
 * and inserts a row into the matching DAV_ table. The instance carries state between calls (nrDAV,
 * vlCupom, nrItem, vlPago, Observacao, SegVia), so one object handles one DAV at a time, and
 * Dav_ImprimeCupom sends finished text to the printer.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;
using AcessoDados;
using System.Data;


namespace Funcoes
{
    public class DAV
    {
        /// <summary>
        /// Connection used for every DAV table; DAVAbre also opens a separate BancoPadrao
        /// connection to read company data.
        /// </summary>
        private ConexaoDB Dados = new ConexaoDB(TipoDB.Bancodecupom);

        public int editaVL = 0;

        public string nrCupom = "";
        /// <summary>
        /// Running item total: each sale adds quantity times unit price minus discount, rounded to
        /// two decimals, and each confirmed cancellation subtracts the item's net value.
        /// </summary>
        public float vlCupom = 0;
        /// <summary>
        /// Count of items sold in this DAV, reset by DAVAbre; cancellations do not lower it, so
        /// order numbers are not reused within a DAV.
        /// </summary>
        public int nrItem = 0;
        /// <summary>
        /// Sum of payments registered by DAVFormaPagamento since DAVAbre reset it; compared with
        /// vlCupom to decide how each payment row is split.
        /// </summary>
        public float vlPago = 0;
        /// <summary>
        /// Reset to zero by DAVAbre, subtracted from VALORPAGO in DAVFormaPagamento and printed as
        /// TROCO by DAVFecha.
        /// </summary>
        public float vlTroco = 0;
        public float vlDesconto = 0;

        public string nomeFormaPagto = "";

        public long Usuario = 0;
        public string NomeUsuario = "";
        /// <summary>
        /// Written as TURNO in every row, used to find the company through CAIXA and TURNO, and
        /// also stored as CAIXA in DAV_NUMERO.
        /// </summary>
        public long Turno = 1;
        public string Serie = "";
        /// <summary>
        /// Thirteen-digit number of the open DAV; while it is empty, the item, cancellation and
        /// payment methods return -1 without touching the database.
        /// </summary>
        public string nrDAV = "";

        /// <summary>
        /// Date as year padded to four digits followed by month and day padded to two, computed
        /// once when the object is constructed and written as DATA by DAVAbre.
        /// </summary>
        public string Data = System.DateTime.Now.Year.ToString().PadLeft(4, '0') + System.DateTime.Now.Month.ToString().PadLeft(2, '0') + System.DateTime.Now.Day.ToString().PadLeft(2, '0');
        public int idCli = 0;

        /// <summary>
        /// Second copy built by DAVFecha: the whole receipt plus a debt acknowledgement and a
        /// customer signature line; DAVAbre clears it.
        /// </summary>
        public string SegVia = "";

        /// <summary>
        /// Set by DAVAbre from its arguments; DAVFecha replaces an empty name and clears a
        /// mask-only CPF before printing.
        /// </summary>
        public string nomeCliente = "";

        public string cpfCliente = "";

        public string PrimeiraVia = "";

        /// <summary>
        /// When true, DAVAbre adds a line with NomeUsuario to the header.
        /// </summary>
        public bool informaUsuario = false;
      
        public long nCaixaS=1;
        /// <summary>
        /// Printed together with nomeTurno on the header line below the title.
        /// </summary>
        public string nomeCaixa = "";
        public string nomeTurno = "";
        /// <summary>
        /// Written to DAV_ABRECUPOM.VENDEDOR when the DAV is closed, so it must be set before
        /// DAVFecha.
        /// </summary>
        public int VendedorCODIGO = 0;


        /// <summary>
        /// Starts a new DAV: clears nrDAV and Observacao, reserves the next number, replaces
        /// ImpCupom with the header, resets the totals and inserts the DAV_ABRECUPOM row. Returns
        /// 1, also when the final save reports a failure, and 0 when an exception is caught.
        /// </summary>
        public int DAVAbre(int Tipo, string Nome, string CPF,int idCliente, ref string ImpCupom)
        {
            int retorno = 1;

            try
            {
                nrDAV = "";
                Observacao = "";
                nomeCliente = Nome;
                cpfCliente = CPF;

                ConexaoDB DadosECF = new ConexaoDB(TipoDB.BancoPadrao);
                string nomeAux = "";
                // DAV type name used as the title; when the lookup yields null the title becomes
                // "1".
                nomeAux = Dados.Exec_MAX_String("SELECT TIPO FROM DAV_TIPO WHERE CODIGO = " + Tipo.ToString());
                if (nomeAux == null) nomeAux = "1";

                string NomeLoja = "";
                string CpfCnpj = "";
                // Company trade name and CNPJ come from BancoPadrao by joining EMPRESA to the
                // CAIXA of the current Turno.
                NomeLoja = DadosECF.Exec_MAX_String("SELECT EMPRESA.FANTASIA FROM (EMPRESA INNER JOIN CAIXA ON EMPRESA.CODIGO = CAIXA.EMPRESA) INNER JOIN TURNO ON CAIXA.CODIGO = TURNO.CAIXA WHERE (((TURNO.CODIGO)=" + Turno + "))");
                CpfCnpj = DadosECF.Exec_MAX_String("SELECT EMPRESA.CNPJ FROM (EMPRESA INNER JOIN CAIXA ON EMPRESA.CODIGO = CAIXA.EMPRESA) INNER JOIN TURNO ON CAIXA.CODIGO = TURNO.CAIXA WHERE (((TURNO.CODIGO)=" + Turno + "))");
                long codCaixa = 0;
                codCaixa = Turno;

                float numero = 0;
                // The next number is the highest DAV_NUMERO.Numero plus one; a maximum of 41 gives
                // 42.
                numero = Dados.Exec_MAX_Float("SELECT Max(DAV_NUMERO.Numero) AS MáxDeNumero FROM DAV_NUMERO");
                numero++;

                ImpCupom = "";
                // Centres the title in 47 columns: a 7-character title gets (47-7)/2 = 20 spaces
                // on each side. A title longer than 47 makes PadLeft throw, which reaches the
                // catch and returns 0.
                ImpCupom = ImpCupom + "".PadLeft((47 - nomeAux.Length) / 2, ' ') + nomeAux + "".PadLeft((47 - nomeAux.Length) / 2, ' ') + Environment.NewLine;
                ImpCupom = ImpCupom + "".PadLeft(47, '-') + Environment.NewLine;
                ImpCupom = ImpCupom + nomeCaixa + " | " + nomeTurno + Environment.NewLine;
                // Printed with 10 digits here, while nrDAV uses 13: number 42 prints as 0000000042
                // and is stored as 0000000000042.
                ImpCupom = ImpCupom + "Numero DAV: " + numero.ToString().PadLeft(10, '0') + Environment.NewLine;
                ImpCupom = ImpCupom + "Emitente: " + NomeLoja + Environment.NewLine;
                ImpCupom = ImpCupom + "CPF/CNPJ Emitente: " + CpfCnpj + Environment.NewLine;
                // Date and time appear in the current culture's default format.
                ImpCupom = ImpCupom + "Data: " + DateTime.Now + Environment.NewLine;
                if (informaUsuario) ImpCupom = ImpCupom + "Usuario: " + NomeUsuario + Environment.NewLine;
                ImpCupom = ImpCupom + " " + Environment.NewLine;

                SegVia = "";

                // Column header matching the item lines from DAVVenderitem: 3-digit order,
                // description, quantity, unit price and total.
                ImpCupom = ImpCupom + "ORD DESCRICAO                    QT UNIT  TOTAL" + Environment.NewLine;
                ImpCupom = ImpCupom + "--- ---------------------------- -- ----- -----" + Environment.NewLine;

                string resultadoAux = "";
                // Reserves the number for this caixa; if the first insert does not return "OK",
                // the same insert is issued once more and its result is not checked.
                resultadoAux = Dados.Exec_SQL("Insert into DAV_NUMERO (CAIXA, NUMERO) VALUES (" + codCaixa + "," + numero + ")");
                if (resultadoAux != "OK")
                {
                    Dados.Exec_SQL("Insert into DAV_NUMERO (CAIXA, NUMERO) VALUES (" + codCaixa + "," + numero + ")");
                }

                // nrDAV is set only after the number is reserved, so an exception before this
                // point leaves it empty and blocks the item and payment methods.
                nrDAV = numero.ToString().PadLeft(13, '0');
                vlCupom = 0;
                nrItem = 0;
                vlPago = 0;
                vlTroco = 0;

                string resultado = "";
                // The select supplies a DataTable with the DAV_ABRECUPOM columns; a new row is
                // added to it and Set_DS writes it. EXPORTADO, COO and VENDEDOR are left unset
                // here, and VENDEDOR is filled in by DAVFecha.
                DataSet DS = Dados.Get_DS("SELECT SERIE, TURNO, USUARIO, NUMERODAV, COO, DATAHORAECF, CPFCNPJ, NOMECLIENTE, DATA, TIPODAV, EXPORTADO, VENDEDOR, CLIENTE FROM DAV_ABRECUPOM WHERE DATA = " + DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Day.ToString());
                DataRow row1 = DS.Tables[0].NewRow();

                row1["SERIE"] = "DAV";
                row1["TURNO"] = Turno;
                row1["USUARIO"] = Usuario.ToString();
                row1["NUMERODAV"] = nrDAV;
                row1["DATAHORAECF"] = DateTime.Now.ToString();
                row1["CLIENTE"] = idCliente;
                row1["CPFCNPJ"] = CPF.ToString();
                row1["NOMECLIENTE"] = Nome.ToString();
                row1["DATA"] = Data.ToString();
                row1["TIPODAV"] = Tipo;
                DS.Tables[0].Rows.Add(row1);
                resultado = Dados.Set_DS(DS.Tables[0]);
                // A failed save only shows the message; the method still returns 1 and the DAV
                // stays open in memory.
                if (resultado != "Salvo com sucesso")
                {
                    MessageBox.Show("Não foi possivel inserir este registro no banco de dados!" + Environment.NewLine + "Erro original: " + resultado);
                }
                retorno = 1;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message.ToString());
                retorno = 0;
                return retorno;
            }

            return retorno;
        }

        /// <summary>
        /// Adds one item. It prints the item line, plus a discount line when VlDesconto exceeds
        /// 0.01, adds the net value to vlCupom, advances nrItem and inserts a DAV_VENDEITEM row.
        /// Returns -1 without an open DAV and 0 when an exception is raised while the lines are
        /// built. Otherwise it returns 1, even if the save reports a failure.
        /// </summary>
        public int DAVVenderitem(string Codigo, string Descricao, string Aliquota, float Quantidade, float ValorUnitario, string Unidade, float VlDesconto, ref string ImpCupom, long casaDecimal, string nomeTabela)
        {
            if (nrDAV == "") return -1;

            int retorno = 0;

            try
            {
                int numItem = 0;
                // Order number for this item; nrItem itself is incremented only after the line is
                // printed.
                numItem = nrItem+1;
                
                string despaux = "";
                // despaux is a trial line used only to measure width: with minimum field widths it
                // is 3+1+28+1+2+1+5+1+5 = 47 characters plus the two-character newline, 49 in all.
                // difco is how far wider fields push past 49, and the printed line cuts that many
                // characters from the description. A unit price of 12.5 printed as 12.500 takes 6
                // columns, so the trial line is 50, difco is 1 and the description is cut to 27.
                int difco = 0;

                // With casaDecimal 2 the unit price is printed with three decimals; any other
                // value prints it with two.
                if (casaDecimal == 2)
                {
                    despaux = "";
                    despaux = despaux + numItem.ToString().PadLeft(3, '0') + " " + Descricao.PadRight(30, ' ').Substring(0, 28) + " " + Quantidade.ToString().PadLeft(2, '0') + " " + String.Format("{0:0.000}", ValorUnitario).ToString().PadLeft(5, ' ') + " " + String.Format("{0:0.00}", (Quantidade * ValorUnitario)).ToString().PadLeft(5, ' ') + Environment.NewLine;
                    difco = 0;
                    difco = Convert.ToInt32(despaux.Length) - 49;
                    // If difco exceeds 28, Substring gets a negative length and throws, so the
                    // item is neither totalled nor saved and 0 is returned.
                    ImpCupom = ImpCupom + numItem.ToString().PadLeft(3, '0') + " " + Descricao.PadRight(30, ' ').Substring(0, 28 - difco) + " " + Quantidade.ToString().PadLeft(2, '0') + " " + String.Format("{0:0.000}", ValorUnitario).ToString().PadLeft(5, ' ') + " " + String.Format("{0:0.00}", (Quantidade * ValorUnitario)).ToString().PadLeft(5, ' ') + Environment.NewLine;
                }
                else
                {
                    despaux = "";
                    despaux = despaux + numItem.ToString().PadLeft(3, '0') + " " + Descricao.PadRight(30, ' ').Substring(0, 28) + " " + Quantidade.ToString().PadLeft(2, '0') + " " + String.Format("{0:0.00}", ValorUnitario).ToString().PadLeft(5, ' ') + " " + String.Format("{0:0.00}", (Quantidade * ValorUnitario)).ToString().PadLeft(5, ' ') + Environment.NewLine;
                    difco = 0;
                    difco = Convert.ToInt32(despaux.Length) - 49;
                    ImpCupom = ImpCupom + numItem.ToString().PadLeft(3, '0') + " " + Descricao.PadRight(30, ' ').Substring(0, 28 - difco) + " " + Quantidade.ToString().PadLeft(2, '0') + " " + String.Format("{0:0.00}", ValorUnitario).ToString().PadLeft(5, ' ') + " " + String.Format("{0:0.00}", (Quantidade * ValorUnitario)).ToString().PadLeft(5, ' ') + Environment.NewLine;

                }
                // Discount line: the discount after a minus sign, then the net item value, each
                // cut to 7 characters; quantity 2 at 5.00 with 1.00 off prints -1.00 and 9.00.
                if (VlDesconto > 0.01)
                {
                    ImpCupom = ImpCupom + "Desconto e Vl.Liquido do item".PadRight(30, ' ') + "-" + String.Format("{0:0.00}", VlDesconto).PadRight(8, ' ').Substring(0, 7) + " " + String.Format("{0:0.00}", (Quantidade * ValorUnitario) - VlDesconto).PadRight(8, ' ').Substring(0, 7) + Environment.NewLine;
                }
                retorno = 1;

                // The cumulative total is rounded through decimal to two places after each item,
                // so vlCupom always holds a two-decimal value.
                vlCupom = vlCupom + (Quantidade * ValorUnitario) - VlDesconto;
                vlCupom = (float)Math.Round((decimal)vlCupom, 2);

                // Incremented before the row is built, so ITEMORDEM equals the printed order
                // number; DAVCancelaItem finds items by this value.
                nrItem++;
                string resultado = "";
                // Used to obtain a DataTable with the DAV_VENDEITEM columns for the new row.
                DataSet DS = Dados.Get_DS("SELECT SERIE, TURNO, USUARIO, CONTADOR, NUMERODAV, NUMEROCOO, DATAHORAECF, ITEMORDEM, CODIGOITEM, DESCRICAOITEM, ALIQUOTAITEM, QUANTIDADEITEM, VLUNITARIOITEM, VLTOTALITEM, VLDESCONTO, EXPORTADO, TABELA FROM DAV_VENDEITEM WHERE NUMEROCOO = '" + nrCupom.ToString().Replace("'", "''") + "'");
                
                DataRow row1 = DS.Tables[0].NewRow();

                row1["SERIE"] = "DAV";
                row1["TURNO"] = Turno;
                row1["USUARIO"] = Usuario.ToString();
                row1["NUMERODAV"] = nrDAV;
                row1["DATAHORAECF"] = DateTime.Now.ToString();
                row1["ITEMORDEM"] = nrItem;
                row1["CODIGOITEM"] = Codigo.ToString();
                row1["DESCRICAOITEM"] = Descricao.ToString();
                row1["ALIQUOTAITEM"] = Aliquota.ToString();
                row1["QUANTIDADEITEM"] = Quantidade;
                row1["VLUNITARIOITEM"] = ValorUnitario;
                // VLTOTALITEM is the gross quantity times price rounded to two decimals; the
                // discount goes separately to VLDESCONTO, and DAVCancelaItem subtracts one from
                // the other.
                row1["VLTOTALITEM"] = decimal.Round((decimal)(Quantidade * ValorUnitario), 2);
                row1["VLDESCONTO"] = VlDesconto;
                row1["TABELA"] = nomeTabela;
                DS.Tables[0].Rows.Add(row1);
                resultado = Dados.Set_DS(DS.Tables[0]);
                if (resultado != "Salvo com sucesso")
                {
                    MessageBox.Show("Não foi possivel inserir este registro no banco de dados!" + Environment.NewLine + "Erro original: " + resultado);
                }



            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
            return retorno;
        }

        /// <summary>
        /// Closes the open DAV. It appends the totals, Observacao, each DAV_PAGAMENTO row with a
        /// positive gross value, the change and the customer data to ImpCupom, then builds SegVia.
        /// It inserts DAV_FECHACUPOM and stores VendedorCODIGO; it neither checks nor resets nrDAV.
        /// The vlDesconto parameter hides the field of that name. Returns 1, also when the save
        /// reports a failure, and 0 when an exception reaches the outer catch.
        /// </summary>
        public int DAVFecha(string Vinculo, ref string ImpCupom, float vlDesconto)
        {
            int retorno = 0;
            float vlpc = 0;
            float troco = 0;
            try
            {
                ImpCupom = ImpCupom + "".PadLeft(47, '-') + Environment.NewLine;
                // Each label is padded and then cut to 33 characters, followed by " R$" and the
                // amount right-aligned in 10, giving 46-column lines; vlCupom 123.4 prints as
                // 123.40, with the decimal separator of the current culture.
                ImpCupom = ImpCupom + "TOTAL DOS ITENS ".PadRight(36, ' ').Substring(0, 33) + " R$" + String.Format("{0:0.00}", vlCupom).PadLeft(10, ' ') + Environment.NewLine;
                // The surcharge is the literal text 0,00; a numeric format string has no effect on
                // a string argument.
                ImpCupom = ImpCupom + "TOTAL ACRESCIMO ".PadRight(36, ' ').Substring(0, 33) + " R$" + String.Format("{0:0.00}", ("0,00")).PadLeft(10, ' ') + Environment.NewLine;
                ImpCupom = ImpCupom + "TOTAL DESCONTO ".PadRight(36, ' ').Substring(0, 33) + " R$" + String.Format("{0:0.00}", vlDesconto).PadLeft(10, ' ') + Environment.NewLine;
                // The amount due is the item total minus the discount argument; the same value is
                // saved as VLTOTAL.
                ImpCupom = ImpCupom + "TOTAL ".PadRight(36, ' ').Substring(0, 33) + " R$" + String.Format("{0:0.00}", (vlCupom - vlDesconto)).PadLeft(10, ' ') + Environment.NewLine + Environment.NewLine;
                // Observation lines gathered by Observar and ObservarAntes since DAVAbre cleared
                // them; with none, this adds a blank line.
                ImpCupom = ImpCupom + Observacao + Environment.NewLine;

                ImpCupom = ImpCupom + "PAGAMENTO(S):" + Environment.NewLine;

                DataTable DSP = new DataTable();
                // Payments are read back by nrDAV, Usuario and Turno, so only rows saved with the
                // same DAV number, user and shift are printed.
                DSP = Dados.Get_DS("SELECT DAV_PAGAMENTO.VLPAGOBRUTO, DAV_PAGAMENTO.FORMAPAGAMENTO, DAV_PAGAMENTO.VLDESCONTO FROM DAV_PAGAMENTO WHERE(((DAV_PAGAMENTO.NUMERODAV) = '" + nrDAV + "') AND((DAV_PAGAMENTO.USUARIO) = " + Usuario + ") AND((DAV_PAGAMENTO.TURNO) = " + Turno + "));").Tables[0];
                float vlFinaliza = 0;
                foreach (DataRow item in DSP.Rows)
                {
                    if (Convert.ToDouble(item[0].ToString()) > 0)
                    {
                        Console.Write("PAGAMENTO:" + item[1].ToString() + " VALOR:" + item[0].ToString());
                        vlpc = float.Parse(item[0].ToString());
                        vlFinaliza = vlFinaliza + vlpc;
                        ImpCupom = ImpCupom + item[1].ToString().PadRight(36, ' ').Substring(0, 33) + " R$" + String.Format("{0:0.00}", Convert.ToDouble(vlpc)).PadLeft(10, ' ') + Environment.NewLine;
                    }
                }

                ImpCupom = ImpCupom + Environment.NewLine;

                // Labels are padded to 37 here but still cut to 33, so these lines match the
                // layout of the totals.
                ImpCupom = ImpCupom + "PAGAMENTO TOTAL ".PadRight(37, ' ').Substring(0, 33) + " R$" + String.Format("{0:0.00}", vlFinaliza).PadLeft(10, ' ') + Environment.NewLine;
                // The change printed is the vlTroco field, not a value computed from the payments
                // listed above.
                ImpCupom = ImpCupom + "TROCO ".PadRight(37, ' ').Substring(0, 33) + " R$" + String.Format("{0:0.00}", vlTroco).PadLeft(10, ' ') + Environment.NewLine;


                SegVia = SegVia + " " + Environment.NewLine;
                // An empty customer name prints as AO CONSUMIDOR, and a CPF or CNPJ that is only
                // the empty input mask is treated as not given and omitted.
                if (nomeCliente.Length == 0) nomeCliente = "AO CONSUMIDOR";
                if (cpfCliente == "___.___.___-__" || cpfCliente == "__.___.___/___-__")
                {
                    cpfCliente = "";
                }
                if (cpfCliente.Length > 0) ImpCupom = ImpCupom + "CPF/CNPJ: " + cpfCliente + Environment.NewLine;

                ImpCupom = ImpCupom + Environment.NewLine + "Cliente: " + nomeCliente + Environment.NewLine;

                // SegVia gets a blank line, the whole receipt so far, then the acknowledgement
                // text and the signature line; ImpCupom itself ends with the customer name.
                SegVia = SegVia + ImpCupom;

                SegVia = SegVia + " " + Environment.NewLine;
                SegVia = SegVia + "Reconheço e pagarei esta divida.";

                SegVia = SegVia + " " + Environment.NewLine;
                SegVia = SegVia + " " + Environment.NewLine;
                SegVia = SegVia + " " + Environment.NewLine;

                SegVia = SegVia + "ASS.CLIENTE:---------------------------------" + Environment.NewLine;

                retorno = 1;

                String resultado = "";
                // Used to obtain a DAV_FECHACUPOM table for the new row; COO and EXPORTADO are
                // left unset.
                DataSet DS = Dados.Get_DS("SELECT SERIE, TURNO, USUARIO, NUMERODAV, COO, DATAHORAECF, VLTOTAL, OBSERVACAO, VINCULODAV, EXPORTADO FROM DAV_FECHACUPOM  WHERE NUMERODAV = '" + nrDAV + "'");
                DataRow row1 = DS.Tables[0].NewRow();

                row1["SERIE"] = "DAV";
                row1["TURNO"] = Turno;
                row1["USUARIO"] = Usuario.ToString();
                row1["NUMERODAV"] = nrDAV.ToString();
                row1["DATAHORAECF"] = DateTime.Now.ToString();
                row1["VLTOTAL"] = (vlCupom - vlDesconto);
              
                row1["VINCULODAV"] = Vinculo.ToString();
                row1["OBSERVACAO"] = Observacao;
               
                DS.Tables[0].Rows.Add(row1);
                resultado = Dados.Set_DS(DS.Tables[0]);
                if (resultado != "Salvo com sucesso")
                {
                    MessageBox.Show("Não foi possivel inserir este registro no banco de dados!" + Environment.NewLine + "Erro original: " + resultado);
                }

                // Sets the salesperson on the opening row; the same update is issued twice, each
                // with any exception ignored, and neither result is checked.
                try
                {
                    Dados.Exec_SQL("UPDATE DAV_ABRECUPOM SET DAV_ABRECUPOM.VENDEDOR = " + VendedorCODIGO + " WHERE (((DAV_ABRECUPOM.NUMERODAV)='" + this.nrDAV + "'))");
                }
                catch
                {
                }
                try
                {
                    Dados.Exec_SQL("UPDATE DAV_ABRECUPOM SET DAV_ABRECUPOM.VENDEDOR = " + VendedorCODIGO + " WHERE (((DAV_ABRECUPOM.NUMERODAV)='" + this.nrDAV + "'))");
                }
                catch
                {
                }

            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message.ToString());
                retorno = 0;
                return retorno;
            }

            return retorno;
        }

        /// <summary>
        /// Cancels item number Item of the open DAV. It reads the item row, refuses if
        /// DAV_CANCELAITEM already holds more than 0.01 for it, writes a cancellation row for the
        /// net value, then marks the item CANCELADO and confirms this by reading it back. On
        /// confirmation it prints a line, deducts the value from vlCupom and returns 1. Otherwise
        /// it returns 0, or -1 when no DAV is open.
        /// </summary>
        public int DAVCancelaItem(int Item, ref string ImpCupom)
        {
            if (nrDAV == "") return -1;

            int retorno = 0;
            string resultado = "";
            string descr = "";
            string items = "";
            bool blnCanc = false;

            float vlCance = 0.0F;
            float vlDescontoC = 0.0F;
            try
            {
                DataTable retAux2 = new DataTable();
                retAux2 = Dados.Get_DS("SELECT NUMERODAV, NUMEROCOO, ITEMORDEM, CODIGOITEM, VLTOTALITEM, VLDESCONTO FROM DAV_VENDEITEM WHERE (((NUMERODAV)='" + this.nrDAV + "') AND ((ITEMORDEM)=" + Item.ToString() + "))").Tables[0];
                if (retAux2.Rows.Count > 0)
                {
                    DataRow row1 = retAux2.Rows[0];
                    items = row1["CODIGOITEM"].ToString();
                    // A value that fails to parse leaves zero, which keeps the item from passing
                    // the value check below.
                    float.TryParse(row1["VLTOTALITEM"].ToString(), out vlCance);
                    float.TryParse(row1["VLDESCONTO"].ToString(), out vlDescontoC);
                }

                float vlCancelados = 0;

                // Sum of earlier cancellations for this item; anything above 0.01 means it is
                // already cancelled, and the method returns 0 before writing anything.
                vlCancelados = Dados.Exec_MAX_Float("SELECT Sum(DAV_CANCELAITEM.VALORCANCELADO) AS SomaDeVALORCANCELADO FROM DAV_CANCELAITEM WHERE(((DAV_CANCELAITEM.NUMERODAV) = '" + this.nrDAV + "') AND((DAV_CANCELAITEM.ITEMORDEM) = " + Item.ToString() + "));");
                if (vlCancelados > 0.01)
                {
                    MessageBox.Show("Item já cancelado!");
                    return 0;
                }

                // A cancellation row is written only when the item exists and its gross value
                // exceeds 0.01. VALORCANCELADO is gross minus discount, so 10.00 with 1.50 off
                // records 8.50.
                if ((items.Length > 0) && (vlCance > 0.01))
                {
                    string resultadoAux = "";
                    DataSet DS = Dados.Get_DS("SELECT SERIE, TURNO, USUARIO, NUMERODAV, NUMEROCOO, ITEMORDEM, ITEM, VALORCANCELADO, DATAHORAECF, EXPORTADO FROM DAV_CANCELAITEM WHERE NUMEROCOO = '" + (nrCupom ?? "").Replace("'", "''") + "'");

                    DataRow row1 = DS.Tables[0].NewRow();

                    row1["SERIE"] = "DAV";
                    row1["TURNO"] = Turno;
                    row1["USUARIO"] = Usuario.ToString();
                    row1["NUMERODAV"] = nrDAV;
                    row1["ITEMORDEM"] = Item;
                    row1["ITEM"] = items;
                    row1["VALORCANCELADO"] = vlCance - vlDescontoC;
                    row1["DATAHORAECF"] = DateTime.Now.ToString();

                    DS.Tables[0].Rows.Add(row1);
                    resultadoAux = Dados.Set_DS(DS.Tables[0]);
                    if (resultadoAux != "Salvo com sucesso")
                    {
                        MessageBox.Show("Não foi possivel inserir este registro no banco de dados!" + Environment.NewLine + "Erro original: " + resultadoAux);
                    }

                    resultado = "";
                    // The CANCELADO flag is set twice here, each attempt ignoring exceptions; the
                    // loop below is what checks the result.
                    try
                    {
                        resultado = Dados.Exec_SQL("UPDATE DAV_VENDEITEM SET DAV_VENDEITEM.CANCELADO = True WHERE (((DAV_VENDEITEM.NUMERODAV)='" + this.nrDAV + "') AND ((DAV_VENDEITEM.ITEMORDEM)=" + Item.ToString() + "));");
                    }
                    catch
                    {
                    }
                    try
                    {
                        resultado = Dados.Exec_SQL("UPDATE DAV_VENDEITEM SET DAV_VENDEITEM.CANCELADO = True WHERE (((DAV_VENDEITEM.NUMERODAV)='" + this.nrDAV + "') AND ((DAV_VENDEITEM.ITEMORDEM)=" + Item.ToString() + "));");
                    }
                    catch
                    {
                    }


                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message.ToString());
                retorno = 0;
                return retorno;
            }

            blnCanc = false;
           

            

            // Re-reads CANCELADO up to ten times, reissuing the update while it reads false;
            // setting i to 10 ends the loop as soon as it reads true. If the item row does not
            // exist, the flag stays false through all ten passes and 0 is returned. This part also
            // runs when no cancellation row was written above.
            for (int i = 0; i < 10; i++)
            {
                DataTable retAux3 = new DataTable();
                retAux3 = Dados.Get_DS("SELECT CANCELADO FROM DAV_VENDEITEM WHERE (((NUMERODAV)='" + this.nrDAV + "') AND ((ITEMORDEM)=" + Item.ToString() + "))").Tables[0];
                if (retAux3.Rows.Count > 0)
                {
                    DataRow row1 = retAux3.Rows[0];
                    // A null CANCELADO becomes an empty string, which TryParse reads as false.
                    bool.TryParse(row1["CANCELADO"].ToString(), out blnCanc);
                }
                if (blnCanc==false)
                {
                    try
                    {
                        resultado = Dados.Exec_SQL("UPDATE DAV_VENDEITEM SET DAV_VENDEITEM.CANCELADO = True WHERE (((DAV_VENDEITEM.NUMERODAV)='" + this.nrDAV + "') AND ((DAV_VENDEITEM.ITEMORDEM)=" + Item.ToString() + "));");
                    }
                    catch
                    {
                    }

                }
                else
                {
                    i = 10;
                }
            }
            if (blnCanc)
            {
                // Prints the net cancelled value after a minus sign and takes it off vlCupom; in
                // the 8.50 example, vlCupom drops by 8.50.
                ImpCupom = ImpCupom + "Cancelado item " + Item.ToString().PadLeft(3, '0') + "                      -" + String.Format("{0:0.00}", (vlCance - vlDescontoC)).PadRight(7, ' ') + Environment.NewLine;
                retorno = 1;
                vlCupom = vlCupom - (vlCance - vlDescontoC);
            }

            return retorno;
        }

        /// <summary>
        /// Registers one payment. It adds ValorPago to vlPago and splits it into a net VALORPAGO
        /// and a gross VLPAGOBRUTO, depending on whether payments now exceed, fall short of or
        /// equal vlCupom. The row goes to DAV_PAGAMENTO under nDav, and DAVFecha reads payments by
        /// nrDAV, so nDav must equal nrDAV for the payment to be printed. Returns 1 on success, 0
        /// on a failed save or an exception, and -1 when no DAV is open.
        /// </summary>
        public int DAVFormaPagamento(string FormaPagamento, float ValorPago, string nDav, float ValorTroco, float ValorDesconto)
        {
            if (nrDAV == "") return -1;
            int retorno = 0;
            float vlPagoAnterior = vlPago;
            try
            {

                string TEF = "";
                if (TEF == "")
                {

                    retorno = 1;
                    vlPago = vlPago + ValorPago;
                    // Rounded to two decimals after each payment, before it is compared with
                    // vlCupom.
                    vlPago = (float)Math.Round(vlPago, 2);

                    string resultado = "";

                    DataSet DS = Dados.Get_DS("SELECT SERIE, TURNO, USUARIO, NUMERODAV, DATAHORAECF, FORMAPAGAMENTO, VALORPAGO, VLPAGOBRUTO, TROCO, VLDESCONTO FROM DAV_PAGAMENTO WHERE NUMERODAV = '" + (nDav ?? "").Replace("'", "''") + "'");
                    DataRow row1 = DS.Tables[0].NewRow();

                    row1["SERIE"] = "DAV";
                    row1["TURNO"] = Turno.ToString();
                    row1["USUARIO"] = Usuario.ToString();
                    row1["NUMERODAV"] = nDav;
                    row1["DATAHORAECF"] = DateTime.Now.ToString();
                    row1["FORMAPAGAMENTO"] = FormaPagamento;
                    // Overpayment: only the part that reaches vlCupom counts as paid. With vlCupom
                    // 50.00, no earlier payments and ValorPago 60.00, vlPago is 60.00 and VPA = 60
                    // - (60 - 50) = 50.00, so VALORPAGO is 50.00 minus vlTroco and VLPAGOBRUTO is
                    // 60.00.
                    if (vlPago > vlCupom)
                    {
                        float VPA = 0;
                        VPA = ValorPago - (vlPago - vlCupom);
                        row1["VALORPAGO"] = (VPA - vlTroco);
                        row1["VLPAGOBRUTO"] = ValorPago;
                    }
                    else
                    {
                        // Partial payment: VALORPAGO is the amount given and VLPAGOBRUTO adds
                        // ValorDesconto, so 20.00 with a 2.00 discount records 20.00 and 22.00.
                        if (vlPago < vlCupom)
                        {
                            row1["VALORPAGO"] = ValorPago;
                            row1["VLPAGOBRUTO"] = ValorPago + ValorDesconto;
                        }
                        else
                        {
                            // Exact payment: VALORPAGO is the amount less vlTroco, and VLPAGOBRUTO
                            // is the amount itself.
                            row1["VALORPAGO"] = ValorPago - vlTroco;
                            row1["VLPAGOBRUTO"] = ValorPago;
                        }
                    }
                    // TROCO and VLDESCONTO are stored as passed; the vlTroco used above is the
                    // field, not ValorTroco.
                    row1["TROCO"] = ValorTroco;
                    row1["VLDESCONTO"] = ValorDesconto;

                    DS.Tables[0].Rows.Add(row1);
                    resultado = Dados.Set_DS(DS.Tables[0]);
                    if (resultado != "Salvo com sucesso")
                    {
                        retorno = 0;
                        MessageBox.Show("Não foi possivel inserir este registro no banco de dados!" + Environment.NewLine + "Erro original: " + resultado);
                    }


                }
                else
                {
                    retorno = 0;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message.ToString());
                // Only an exception restores vlPago; when Set_DS reports a failure, the amount
                // stays added although 0 is returned.
                vlPago = vlPagoAnterior;
                retorno = 0;
            }
            return retorno;
        }

        /// <summary>
        /// Prints texto on the default printer in Courier New 7 bold, a fixed-width font, starting
        /// at the page's top-left corner. HasMorePages is never set, so text longer than one page
        /// is not continued.
        /// </summary>
        public string Dav_ImprimeCupom(string texto)
        {

            System.Drawing.Printing.PrintDocument documento = new System.Drawing.Printing.PrintDocument();
            documento.PrintPage += new System.Drawing.Printing.PrintPageEventHandler((f, e) =>
            {
                e.Graphics.DrawString(texto, new System.Drawing.Font("Courier New", 7, FontStyle.Bold), new SolidBrush(Color.Black), new PointF(0,0));
            });
            documento.Print();
            return "";
        }

        /// <summary>
        /// Observation text printed by DAVFecha between the totals and the payments, and saved as
        /// OBSERVACAO; DAVAbre clears it, so observations must be added after opening and before
        /// closing.
        /// </summary>
        private string Observacao = "";

        public bool impressao_Confirma = false;
        public bool impressao = false;
        public bool impressao_SegVia = false;
        public bool impressao_Tela = false;
       

        /// <summary>
        /// Puts Texto on its own line ahead of the existing observations: with "B" already held,
        /// ObservarAntes("A") gives A, newline, B, newline. Always returns 1.
        /// </summary>
        public int ObservarAntes(string Texto)
        {
            string temp = "";
            temp = Observacao;
            Observacao = Texto + Environment.NewLine + temp;
            return 1;
        }

        /// <summary>
        /// Appends Texto as a new line after the existing observations; always returns 1.
        /// </summary>
        public int Observar(string Texto)
        {


            Observacao = Observacao + Texto + Environment.NewLine;

            return 1;
        }


    }
}
