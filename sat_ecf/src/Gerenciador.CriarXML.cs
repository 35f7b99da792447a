/*
 * Builds the XML request for one CFe-SAT receipt from the database of one terminal, saves it to
 * disk and returns it as a string. CriarXML reads the receipt's customer, closing totals, items,
 * each item's tax setup and payments through one of ten database objects chosen by nPDV. It
 * appends compact element text in a fixed order: ide, emit, dest, one det per item, total, then
 * pgto. The subtotal discount and surcharge are first spread across the item rows of a DataTable,
 * and those per-row shares then feed each item's net value and its PIS and COFINS bases. Each
 * section has its own try block that shows the error and carries on, and the call also sets the
 * NOMECLIENTE field.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;

namespace sat_ecf
{
    public partial class Gerenciador : Form
    {
        #region "FUNÃÃES DE CRIAÃÃO DE XML"

        /// <summary>
        /// Cupom is the receipt number used as a key in every query and in the output path. nPDV
        /// must be one of the strings "1" to "10" to pick a database; any other value makes every
        /// lookup come back empty or zero, and the method still writes a skeleton XML. Returns the
        /// finished XML text, or an empty string when the AC-SAT check fails or an exception
        /// reaches the outer catch.
        /// </summary>
        private string CriarXML(string Cupom, string nPDV)
        {
            // Stays empty unless every step down to the file write succeeds, so callers can treat
            // an empty result as failure.
            string retorno = "";

            // The outer catch only sees exceptions raised outside the per-section try blocks,
            // mainly the directory, file and path steps at the end.
            try
            {
                // VALOR DO CUPOM PREPARADO PARA USO NAS CONSULTAS
                string cupomSql = (Cupom ?? "").Replace("'", "''");

                // Inicio do XML
                string xml = "";
                // Every fragment is trimmed before it is appended, so the indentation inside the
                // literals is only for reading. The final string has no whitespace between tags,
                // for example "<CFe><infCFe versaoDadosEnt=...><ide>...".
                xml += "<?xml version=\"1.0\" encoding=\"UTF-8\"?>".Trim();
                xml += "<CFe>".Trim();
                // versaoLayout is written as the attribute value as it stands, and later also
                // decides whether the fuel observation block is emitted for an item.
                xml += ("   <infCFe versaoDadosEnt=\"" + versaoLayout + "\">").Trim();

                #region "ADICIONA OS ITENS DE IDENTIFICAÃÃO DOS AC SAT"

                // An exception here is only shown in a message box, and the method carries on
                // without an ide element.
                try
                {
                    // ACCNPJ must be exactly 14 characters and ACSIGN must be non-empty. Otherwise
                    // nothing else is built and the method returns an empty string without writing
                    // a file.
                    if ((ACCNPJ.Length != 14) || (ACSIGN.Length == 0))
                    {
                        MessageBox.Show("Configurar assinatura digital da AC-SAT é inválida!");
                        // This return leaves CriarXML itself, not just this block, so retorno is
                        // never set and no file is written.
                        return "";
                    }
                    else
                    {

                        // ACCNPJ and ACSIGN are inserted without escaping, so they must already be
                        // valid element text.
                        xml += "      <ide>".Trim();
                        // CNPJ DA AC SAT
                        xml += ("         <CNPJ>" + ACCNPJ + "</CNPJ>").Trim();
                        // ASSINATURA DA AC SAT
                        xml += ("         <signAC>" + ACSIGN + "</signAC>").Trim();
                        // The register number is a fixed literal and does not follow nPDV.
                        xml += "         <numeroCaixa>001</numeroCaixa>".Trim();
                        xml += "      </ide>".Trim();
                    }
                }
                catch (Exception ex)
                {
                    // The method carries on after this message, so the document can be missing its
                    // ide block but still be saved and returned.
                    MessageBox.Show("ERRO AC " + ex.Message);
                }

                #endregion

                #region "ADICIONA OS ITENS DE IDENTIFICAÃÃO DO EMITENTE"

                // The issuer values are form fields inserted as they stand, with no length or
                // format check at this point.
                try
                {
                    xml += "      <emit>".Trim();
                    // CNPJ DO EMITENTE
                    xml += ("         <CNPJ>" + EMCNPJ + "</CNPJ>").Trim();
                    // IE DO EMITENTE;
                    xml += ("         <IE>" + EMIE + "</IE>").Trim();
                    // IM DO EMITENTE;
                    xml += ("         <IM>" + EMIM + "</IM>").Trim();
                    // Fixed literal; it does not depend on any field or database value.
                    xml += "         <indRatISSQN>N</indRatISSQN>".Trim();
                    xml += "      </emit>".Trim();
                }
                catch (Exception ex)
                {
                    // As with the ide block, an exception leaves emit out and the method continues
                    // with the customer.
                    MessageBox.Show("ERRO EMITENTE " + ex.Message);
                }

                #endregion

                #region "ADICIONA OS ITENS DE IDENTIFICAÃÃO DO CLIENTE"
                // The customer section always emits a dest element, even when no customer row
                // exists, in which case it is an empty <dest></dest>.
                try
                {
                    // These stay empty when no row is found, and the checks below then skip the
                    // CPF, CNPJ and xNome elements.
                    string cnpjcpf = "";
                    string nomecliente = "";
                    // Starts as an empty table so that an nPDV outside "1" to "10" leaves
                    // Rows.Count at zero instead of a null reference.
                    DataTable dtb = new DataTable();
                    // Only rows of series 'CFe-SAT' for this receipt are read, and only the first
                    // row is used.
                    string strsql = "SELECT ECF_ABRECUPOM.CPFCNPJ, ECF_ABRECUPOM.NOMECLIENTE FROM ECF_ABRECUPOM WHERE (((ECF_ABRECUPOM.SERIE)='CFe-SAT') AND ((ECF_ABRECUPOM.NUMEROCUPOM)='" + cupomSql + "'));";
                    // The same ten-way choice on nPDV appears before every query in this method,
                    // and each branch differs only in which dbPAF object runs the query.
                    if (nPDV == "1") dtb = dbPAF1.Get_DS(strsql).Tables[0];
                    if (nPDV == "2") dtb = dbPAF2.Get_DS(strsql).Tables[0];
                    if (nPDV == "3") dtb = dbPAF3.Get_DS(strsql).Tables[0];
                    if (nPDV == "4") dtb = dbPAF4.Get_DS(strsql).Tables[0];
                    if (nPDV == "5") dtb = dbPAF5.Get_DS(strsql).Tables[0];
                    if (nPDV == "6") dtb = dbPAF6.Get_DS(strsql).Tables[0];
                    if (nPDV == "7") dtb = dbPAF7.Get_DS(strsql).Tables[0];
                    if (nPDV == "8") dtb = dbPAF8.Get_DS(strsql).Tables[0];
                    if (nPDV == "9") dtb = dbPAF9.Get_DS(strsql).Tables[0];
                    if (nPDV == "10") dtb = dbPAF10.Get_DS(strsql).Tables[0];

                    // With several matching rows only the first one counts; with none, NOMECLIENTE
                    // keeps whatever value it held before this call.
                    if (dtb.Rows.Count > 0)
                    {
                        // Dots, slashes and dashes are removed, so a formatted document number
                        // becomes a run of digits. Its length then picks the element below.
                        cnpjcpf = dtb.Rows[0]["CPFCNPJ"].ToString().Replace(".", "").Replace("/", "").Replace("-", "");
                        // These characters are removed from the name instead of being escaped; the
                        // cleaned name goes both into xNome and into the NOMECLIENTE field.
                        nomecliente = dtb.Rows[0]["NOMECLIENTE"].ToString().Replace("&", "").Replace("(", "").Replace(")", "").Replace("*", "").Replace("+", "").Replace("-", "");
                        // NOMECLIENTE is form-level state that other code can read after this
                        // call; here it gets the trimmed name.
                        NOMECLIENTE = nomecliente.Trim();
                    }

                    xml += "      <dest>".Trim();
                    // VERIFICANDO SE CPF OU CNPJ FORAM ADICIONADOS
                    if (cnpjcpf.Length > 0)
                    {
                        // A value longer than 11 characters after stripping, such as 14 digits,
                        // goes out as CNPJ. Anything of 1 to 11 characters goes out as CPF, and an
                        // empty value writes neither.
                        if (cnpjcpf.Length > 11)
                        {
                            xml += ("         <CNPJ>" + cnpjcpf.Trim() + "</CNPJ>").Trim();
                        }
                        else
                        {
                            xml += ("         <CPF>" + cnpjcpf + "</CPF>").Trim();
                        }
                    }

                    // VERIFICANDO SE O NOME DO CLIENTE FOI ADICIONADOS
                    if (nomecliente.Length > 0)
                    {
                        // The name is only emitted when non-empty after the character stripping
                        // above, so a name made only of stripped characters is left out.
                        xml += ("         <xNome>" + nomecliente + "</xNome>").Trim();
                    }
                    // dest is closed whether or not any child element was written.
                    xml += "      </dest>".Trim();
                }
                catch (Exception ex)
                {
                    // A failure in the customer query or parsing shows this message, and the
                    // document can be left with an unclosed dest if the failure happened after
                    // "<dest>" was appended.
                    MessageBox.Show("ERRO CLIENTE " + ex.Message);
                }

                #endregion

                // A single try covers the discount and surcharge spread, every item and the total
                // block. An exception anywhere inside skips the rest of these, but the text
                // already appended stays in xml.
                try
                {
                #region "CALCULO DE RATEIO DE DESCONTO E ACRÉSCIMO"

                // These stay zero when nPDV matches none of the ten branches, and zero turns off
                // both spreading passes below.
                float vrAcresTotalFechaSAT = 0;
                float vrDescTotalFechaSAT = 0;
                float vrTotalFechaSAT = 0;

                // Fraction of each item's base that goes to the subtotal discount or surcharge;
                // zero means that pass is skipped.
                float factorDesconto = 0;
                float factorAcrescimo = 0;

                // The three queries share the same filter and differ only in the column read from
                // the closing record of this receipt.
                string strsql1 = "SELECT ECF_INICIAFECHAMENTO.VLACRESCIMOTOTAL FROM ECF_INICIAFECHAMENTO WHERE (((ECF_INICIAFECHAMENTO.SERIE)='CFe-SAT') AND ((ECF_INICIAFECHAMENTO.NUMEROCUPOM)='" + cupomSql + "'));";
                string strsql2 = "SELECT ECF_INICIAFECHAMENTO.VLDESCONTOTOTAL FROM ECF_INICIAFECHAMENTO WHERE (((ECF_INICIAFECHAMENTO.SERIE)='CFe-SAT') AND ((ECF_INICIAFECHAMENTO.NUMEROCUPOM)='" + cupomSql + "'));";
                string strsql3 = "SELECT ECF_INICIAFECHAMENTO.VLTOTALCUPOM FROM ECF_INICIAFECHAMENTO WHERE (((ECF_INICIAFECHAMENTO.SERIE)='CFe-SAT') AND ((ECF_INICIAFECHAMENTO.NUMEROCUPOM)='" + cupomSql + "'));";
                if (nPDV == "1")
                {
                    // Order of the three reads does not matter; each result lands in its own
                    // variable.
                    vrDescTotalFechaSAT = dbPAF1.Exec_MAX_Float(strsql2);
                    vrAcresTotalFechaSAT = dbPAF1.Exec_MAX_Float(strsql1);
                    vrTotalFechaSAT = dbPAF1.Exec_MAX_Float(strsql3);
                }

                if (nPDV == "2")
                {
                    vrDescTotalFechaSAT = dbPAF2.Exec_MAX_Float(strsql2);
                    vrAcresTotalFechaSAT = dbPAF2.Exec_MAX_Float(strsql1);
                    vrTotalFechaSAT = dbPAF2.Exec_MAX_Float(strsql3);
                }

                if (nPDV == "3")
                {
                    vrDescTotalFechaSAT = dbPAF3.Exec_MAX_Float(strsql2);
                    vrAcresTotalFechaSAT = dbPAF3.Exec_MAX_Float(strsql1);
                    vrTotalFechaSAT = dbPAF3.Exec_MAX_Float(strsql3);
                }

                if (nPDV == "4")
                {
                    vrDescTotalFechaSAT = dbPAF4.Exec_MAX_Float(strsql2);
                    vrAcresTotalFechaSAT = dbPAF4.Exec_MAX_Float(strsql1);
                    vrTotalFechaSAT = dbPAF4.Exec_MAX_Float(strsql3);
                }

                if (nPDV == "5")
                {
                    vrDescTotalFechaSAT = dbPAF5.Exec_MAX_Float(strsql2);
                    vrAcresTotalFechaSAT = dbPAF5.Exec_MAX_Float(strsql1);
                    vrTotalFechaSAT = dbPAF5.Exec_MAX_Float(strsql3);
                }

                if (nPDV == "6")
                {
                    vrDescTotalFechaSAT = dbPAF6.Exec_MAX_Float(strsql2);
                    vrAcresTotalFechaSAT = dbPAF6.Exec_MAX_Float(strsql1);
                    vrTotalFechaSAT = dbPAF6.Exec_MAX_Float(strsql3);
                }

                if (nPDV == "7")
                {
                    vrDescTotalFechaSAT = dbPAF7.Exec_MAX_Float(strsql2);
                    vrAcresTotalFechaSAT = dbPAF7.Exec_MAX_Float(strsql1);
                    vrTotalFechaSAT = dbPAF7.Exec_MAX_Float(strsql3);
                }

                if (nPDV == "8")
                {
                    vrDescTotalFechaSAT = dbPAF8.Exec_MAX_Float(strsql2);
                    vrAcresTotalFechaSAT = dbPAF8.Exec_MAX_Float(strsql1);
                    vrTotalFechaSAT = dbPAF8.Exec_MAX_Float(strsql3);
                }

                if (nPDV == "9")
                {
                    vrDescTotalFechaSAT = dbPAF9.Exec_MAX_Float(strsql2);
                    vrAcresTotalFechaSAT = dbPAF9.Exec_MAX_Float(strsql1);
                    vrTotalFechaSAT = dbPAF9.Exec_MAX_Float(strsql3);
                }

                if (nPDV == "10")
                {
                    vrDescTotalFechaSAT = dbPAF10.Exec_MAX_Float(strsql2);
                    vrAcresTotalFechaSAT = dbPAF10.Exec_MAX_Float(strsql1);
                    vrTotalFechaSAT = dbPAF10.Exec_MAX_Float(strsql3);
                }

                // The discount factor divides by the total plus the discount. For example, a total
                // of 90 with a discount of 10 gives 10 / 100 = 0.1, applied later to each item's
                // value net of its own discount.
                if ((vrTotalFechaSAT > 0) && (vrDescTotalFechaSAT > 0))
                {
                    factorDesconto = vrDescTotalFechaSAT / (vrTotalFechaSAT + vrDescTotalFechaSAT);
                }
                // Both guards must hold, otherwise the factor stays 0 and no surcharge is spread.
                if ((vrTotalFechaSAT > 0) && (vrAcresTotalFechaSAT > 0))
                {
                    // The surcharge factor divides by the total minus the surcharge. For example,
                    // a total of 32 with a surcharge of 2 gives 2 / 30 ≈ 0.0667.
                    factorAcrescimo = vrAcresTotalFechaSAT / (vrTotalFechaSAT - vrAcresTotalFechaSAT);
                }

                // Incremented once per item row below, so det numbering starts at 1 and follows
                // the row order of the item query.
                long nItem = 0;
                DataTable dtb2 = new DataTable();
                // Only non-cancelled items of this receipt are read, ordered by ITEMORDEM. The two
                // constant '0' columns are placeholders that the spreading passes overwrite with
                // each row's share.
                string strsql4 = "SELECT ITEMORDEM, CODIGOITEM, DESCRICAOITEM, QUANTIDADEITEM, VLUNITARIOITEM, VLTOTALITEM, VLDESCONTO, VLACRESCIMO, vlAproxImpostos, vlAproxImpostosEstado, vlAproxImpostosMunicipio, vlAproxImpostosFonte, '0' as vlDescRat, '0' as vlAcrescRat FROM ECF_VENDEITEM WHERE (((SERIE)='CFe-SAT') AND ((NUMEROCUPOM)='" + cupomSql + "') AND ((CANCELADO)=False)) ORDER BY ITEMORDEM;";
                if (nPDV == "1") dtb2 = dbPAF1.Get_DS(strsql4).Tables[0];
                if (nPDV == "2") dtb2 = dbPAF2.Get_DS(strsql4).Tables[0];
                if (nPDV == "3") dtb2 = dbPAF3.Get_DS(strsql4).Tables[0];
                if (nPDV == "4") dtb2 = dbPAF4.Get_DS(strsql4).Tables[0];
                if (nPDV == "5") dtb2 = dbPAF5.Get_DS(strsql4).Tables[0];
                if (nPDV == "6") dtb2 = dbPAF6.Get_DS(strsql4).Tables[0];
                if (nPDV == "7") dtb2 = dbPAF7.Get_DS(strsql4).Tables[0];
                if (nPDV == "8") dtb2 = dbPAF8.Get_DS(strsql4).Tables[0];
                if (nPDV == "9") dtb2 = dbPAF9.Get_DS(strsql4).Tables[0];
                if (nPDV == "10") dtb2 = dbPAF10.Get_DS(strsql4).Tables[0];
                // Running sum of the rounded discount shares, compared with the closing discount
                // to find the rounding difference.
                float vlTotDescRat = 0;
                // Code of the item with the largest base seen so far; the rounding difference is
                // later applied to the row matching this code.
                string nomeRateio = "";
                float valorRateio = 0;

                // Worked example: discount 10 on items of 33.33, 33.33 and 33.34 gives factor 0.1
                // and shares of 3.33 each, summing to 9.99.
                if (factorDesconto > 0)
                {
                    if (dtb2.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dtb2.Rows)
                        {
                            float vlItem = 0;
                            float vlDescItem = 0;
                            float vlPrePRateio = 0;
                            float vlRateio = 0;
                            float.TryParse(dr["VLTOTALITEM"].ToString(), out vlItem);
                            float.TryParse(dr["VLDESCONTO"].ToString(), out vlDescItem);
                            vlPrePRateio = vlItem - vlDescItem;
                            // The share is rounded to two decimals by formatting with "f2" and
                            // parsing back. Both steps use the current culture, so the round trip
                            // also works where the decimal separator is a comma.
                            float.TryParse((vlPrePRateio * factorDesconto).ToString("f2"), out vlRateio);
                            vlTotDescRat += vlRateio;
                            // The share is stored back in the row, where the item loop below reads
                            // it again through vlDescRat.
                            dr["vlDescRat"] = vlRateio;

                            // LOCALIZA O MAIOR VALOR DO ITEM PARA APLICAR A DIFERENÇA DO RATEIO
                            if (vlPrePRateio > valorRateio)
                            {
                                valorRateio = vlPrePRateio;
                                nomeRateio = dr["CODIGOITEM"].ToString();
                            }
                        }

                        // Exact float comparison, so any difference left after rounding, however
                        // small, triggers the correction.
                        if (vlTotDescRat != vrDescTotalFechaSAT)
                        {
                            float difRateio = 0;
                            // A negative difference means the shares fall short. In the example,
                            // 9.99 minus 10 gives -0.01, and subtracting it raises the target
                            // share.
                            difRateio = vlTotDescRat - vrDescTotalFechaSAT;

                            foreach (DataRow dr in dtb2.Rows)
                            {
                                // The first row with the code of the largest base takes the
                                // difference. In the example, the 33.34 item goes from 3.33 to
                                // 3.34.
                                if (nomeRateio == dr["CODIGOITEM"].ToString())
                                {
                                    // The share is read back from the row rather than kept in a
                                    // variable, since it was stored per row during the first pass.
                                    float vlDescRat = 0;
                                    float.TryParse(dr["vlDescRat"].ToString(), out vlDescRat);
                                    dr["vlDescRat"] = vlDescRat - difRateio;
                                    Console.WriteLine("VALOR DESCONTO: " + dr["vlDescRat"].ToString());
                                    break;
                                }
                            }
                        }
                    }
                }

                // The tracking variables must be reset here; otherwise the surcharge pass would
                // start from the discount pass's largest base and item code.
                float vlTotAcrescRat = 0;
                nomeRateio = "";
                valorRateio = 0;

                if (factorAcrescimo > 0)
                {
                    if (dtb2.Rows.Count > 0)
                    {
                        // The same two-pass scheme as the discount, but the base is the item value
                        // plus its own surcharge.
                        foreach (DataRow dr in dtb2.Rows)
                        {
                            float vlItem = 0;
                            float vlAcresItem = 0;
                            float vlPrePRateio = 0;
                            float vlAcrRateio = 0;
                            float.TryParse(dr["VLTOTALITEM"].ToString(), out vlItem);
                            float.TryParse(dr["VLACRESCIMO"].ToString(), out vlAcresItem);
                            vlPrePRateio = vlItem + vlAcresItem;
                            // Worked example: factor 2 / 30 on three items of 10 gives 0.67 each,
                            // summing to 2.01.
                            float.TryParse((vlPrePRateio * factorAcrescimo).ToString("f2"), out vlAcrRateio);
                            vlTotAcrescRat += vlAcrRateio;
                            dr["vlAcrescRat"] = vlAcrRateio;

                            // LOCALIZA O MAIOR VALOR DO ITEM PARA APLICAR A DIFERENÇA DO RATEIO
                            if (vlPrePRateio > valorRateio)
                            {
                                valorRateio = vlPrePRateio;
                                nomeRateio = dr["CODIGOITEM"].ToString();
                            }
                        }

                        if (vlTotAcrescRat != vrAcresTotalFechaSAT)
                        {
                            float difRateio = 0;
                            // In the example 2.01 - 2 = 0.01 is subtracted from the first item,
                            // leaving its share at 0.66 so the shares add up to exactly 2.
                            difRateio = vlTotAcrescRat - vrAcresTotalFechaSAT;

                            foreach (DataRow dr in dtb2.Rows)
                            {
                                if (nomeRateio == dr["CODIGOITEM"].ToString())
                                {
                                    float vlAcrescRat = 0;
                                    float.TryParse(dr["vlAcrescRat"].ToString(), out vlAcrescRat);
                                    dr["vlAcrescRat"] = vlAcrescRat - difRateio;
                                    Console.WriteLine("VALOR RATEIO: " + dr["vlAcrescRat"].ToString());
                                    break;
                                }
                            }
                        }
                    }
                }

                #endregion

                // Sum of every item's approximate tax value, written as vCFeLei12741 in the total
                // block.
                float totAprroxImp = 0f;

                #region "ADICIONA OS ITENS DE SOLICITAÇÃO DO CUPOM"

                // When there are no item rows, no det element is written, a message is shown, and
                // the total block is still emitted.
                if (dtb2.Rows.Count > 0)
                {
                    foreach (DataRow dr in dtb2.Rows)
                    {
                        // Counts only the rows emitted here, so the numbering has no gaps for
                        // cancelled items, which the query already excluded.
                        nItem++;
                        string codproSIEM = "";
                        string codigo = "";
                        string descricao = "";
                        // Fallback values used when the tax lookup below finds no row for the
                        // item; the codes and rates then stay empty or zero.
                        string ncm = "99999999";
                        string cfop = "5102";
                        string unidade = "UN";
                        string codProdANP = "";
                        float quantidade = 0;
                        float valor = 0;
                        float desconto = 0;
                        float acrescimo = 0;
                        float preco = 0;
                        float flaproxImpostos = 0;
                        float flAproxImpostosEstado = 0;
                        float flAproxImpostosMunicipio = 0;
                        float approxImpostos = 0;
                        string ftApproxImpostos = "";
                        string codigoSEFAZ = "";
                        float aliqicms = 0;
                        float redicms = 0;
                        string aliqicmsR = "";
                        string aliqpis = "";
                        float aliqpisbasS = 0;
                        float vBCPis = 0;
                        float aliqpisbasN = 0;
                        float vBCPisST = 0;
                        float aliqpisR = 0;
                        float aliqpisS = 0;
                        string aliqcofins = "";
                        float aliqcofinsbasS = 0;
                        float vBCCofins = 0;
                        float aliqcofinsbasN = 0;
                        float vBCCofinsST = 0;
                        float aliqcofinsR = 0;
                        float aliqcofinsS = 0;
                        // These receive the shares stored by the spreading passes, or 0 when a
                        // pass did not run because the placeholder column holds "0".
                        float vlRatDesc = 0;
                        float vlRatAcre = 0;

                        codigo = dr["CODIGOITEM"].ToString();
                        descricao = dr["DESCRICAOITEM"].ToString();
                        // A value that fails to parse leaves the variable at 0 instead of raising
                        // an error, so bad data shows up as zero amounts in the XML.
                        float.TryParse(dr["QUANTIDADEITEM"].ToString(), out quantidade);
                        float.TryParse(dr["VLTOTALITEM"].ToString(), out valor);
                        float.TryParse(dr["VLDESCONTO"].ToString(), out desconto);
                        float.TryParse(dr["VLACRESCIMO"].ToString(), out acrescimo);
                        float.TryParse(dr["VLUNITARIOITEM"].ToString(), out preco);
                        float.TryParse(dr["vlAproxImpostos"].ToString(), out flaproxImpostos);
                        float.TryParse(dr["vlAproxImpostosEstado"].ToString(), out flAproxImpostosEstado);
                        float.TryParse(dr["vlAproxImpostosMunicipio"].ToString(), out flAproxImpostosMunicipio);
                        ftApproxImpostos = dr["vlAproxImpostosFonte"].ToString();
                        float.TryParse(dr["vlDescRat"].ToString(), out vlRatDesc);
                        float.TryParse(dr["vlAcrescRat"].ToString(), out vlRatAcre);
                        // Federal, state and municipal approximate taxes are added into one
                        // per-item figure.
                        approxImpostos = flaproxImpostos + flAproxImpostosEstado + flAproxImpostosMunicipio;

                        DataTable dtb3 = new DataTable();
                        // The item code is joined through MERCADORIA.codSIEM to the tax table, and
                        // only the first matching row is used. Its Codigo becomes cProd, so cProd
                        // is the tax-table code, not the sale's item code.
                        string strsql5 = "SELECT TABELA_IMPOSTO.Codigo, TABELA_IMPOSTO.Unidade, TABELA_IMPOSTO.NCM, TABELA_IMPOSTO.CFOPpreferencial, TABELA_IMPOSTO.TIPO_ICMS, TABELA_IMPOSTO.ORIGEM_ICMS, TABELA_IMPOSTO.ALIQUOTA_ICMS, TABELA_IMPOSTO.TIPO_PIS, TABELA_IMPOSTO.ALIQUOTA_BC_PIS, TABELA_IMPOSTO.ALIQUOTA_PIS, TABELA_IMPOSTO.ALIQUOTA_BC_PIS_SUB, TABELA_IMPOSTO.ALIQUOTA_PIS_SUB, TABELA_IMPOSTO.TIPO_COFINS, TABELA_IMPOSTO.ALIQUOTA_BC_COFINS, TABELA_IMPOSTO.ALIQUOTA_COFINS, TABELA_IMPOSTO.ALIQUOTA_BC_COFINS_SUB, TABELA_IMPOSTO.ALIQUOTA_COFINS_SUB, TABELA_IMPOSTO.ALIQUOTA_BC_ICMS, TABELA_IMPOSTO.Combust_codProdANP FROM MERCADORIA INNER JOIN TABELA_IMPOSTO ON MERCADORIA.codSIEM = TABELA_IMPOSTO.Codigo WHERE(((MERCADORIA.CODIGO) = '" + codigo.Replace("'", "''") + "'));";
                        if (nPDV == "1") dtb3 = dbPAF1.Get_DS(strsql5).Tables[0];
                        if (nPDV == "2") dtb3 = dbPAF2.Get_DS(strsql5).Tables[0];
                        if (nPDV == "3") dtb3 = dbPAF3.Get_DS(strsql5).Tables[0];
                        if (nPDV == "4") dtb3 = dbPAF4.Get_DS(strsql5).Tables[0];
                        if (nPDV == "5") dtb3 = dbPAF5.Get_DS(strsql5).Tables[0];
                        if (nPDV == "6") dtb3 = dbPAF6.Get_DS(strsql5).Tables[0];
                        if (nPDV == "7") dtb3 = dbPAF7.Get_DS(strsql5).Tables[0];
                        if (nPDV == "8") dtb3 = dbPAF8.Get_DS(strsql5).Tables[0];
                        if (nPDV == "9") dtb3 = dbPAF9.Get_DS(strsql5).Tables[0];
                        if (nPDV == "10") dtb3 = dbPAF10.Get_DS(strsql5).Tables[0];

                        if (dtb3.Rows.Count > 0)
                        {
                            DataRow dr3 = dtb3.Rows[0];
                            codproSIEM = dr3["Codigo"].ToString();
                            ncm = dr3["NCM"].ToString();
                            // Only a 3-character preferred value is used, prefixed with "5", so
                            // "405" becomes "5405". Any other length keeps the fallback value.
                            if (dr3["CFOPpreferencial"].ToString().Length == 3) cfop = "5" + dr3["CFOPpreferencial"].ToString();
                            unidade = dr3["Unidade"].ToString();
                            codigoSEFAZ = dr3["TIPO_ICMS"].ToString();
                            aliqicmsR = dr3["ORIGEM_ICMS"].ToString();
                            aliqpis = dr3["TIPO_PIS"].ToString();
                            aliqcofins = dr3["TIPO_COFINS"].ToString();
                            codProdANP = dr3["Combust_codProdANP"].ToString();

                            float.TryParse(dr3["ALIQUOTA_BC_ICMS"].ToString(), out redicms);
                            float.TryParse(dr3["ALIQUOTA_ICMS"].ToString(), out aliqicms);
                            float.TryParse(dr3["ALIQUOTA_BC_PIS"].ToString(), out aliqpisbasS);
                            float.TryParse(dr3["ALIQUOTA_PIS"].ToString(), out aliqpisR);
                            float.TryParse(dr3["ALIQUOTA_BC_PIS_SUB"].ToString(), out aliqpisbasN);
                            float.TryParse(dr3["ALIQUOTA_PIS_SUB"].ToString(), out aliqpisS);
                            float.TryParse(dr3["ALIQUOTA_BC_COFINS"].ToString(), out aliqcofinsbasS);
                            float.TryParse(dr3["ALIQUOTA_COFINS"].ToString(), out aliqcofinsR);
                            float.TryParse(dr3["ALIQUOTA_BC_COFINS_SUB"].ToString(), out aliqcofinsbasN);
                            float.TryParse(dr3["ALIQUOTA_COFINS_SUB"].ToString(), out aliqcofinsS);
                        }
                        else
                        {
                            // The item is still emitted after this message, with the fallback
                            // values and with an empty tax code, so its ICMS element stays empty.
                            MessageBox.Show("Não foi possivel localizar o cadastro e impostos do produto: " + descricao + " (EAN:" + codigo + ").");
                        }

                        float vlUnitTotal = 0;
                        vlUnitTotal = 0;

                        // CALCULO PARA APLICAR DESCONTOS E ACRÉSCIMOS RATEADOS NO VALOR TOTAL
                        vlUnitTotal = valor + vlRatAcre + acrescimo - (vlRatDesc + desconto);
                        // Flag value 1 makes the PIS and COFINS bases use the raw item total and
                        // ignore both the item's own and the spread discounts and surcharges. For
                        // example, a net value of 30.00 from 33.34 minus a 3.34 share reverts to
                        // 33.34.
                        if (incluirDescAcres == 1) vlUnitTotal = valor;

                        // nItem is written as a decimal attribute value, matching the running
                        // count kept above.
                        xml += ("      <det nItem=\"" + nItem + "\">").Trim();
                        xml += "         <prod>".Trim();
                        xml += ("            <cProd>" + codproSIEM + "</cProd>").Trim();
                        if (codEan)
                        {
                            // cEAN is written only when the flag is set and the code has 8, 12, 13
                            // or 14 characters; other codes leave cEAN out entirely.
                            if (((codigo.Length == 8) || (codigo.Length == 12) || (codigo.Length == 13) || (codigo.Length == 14))) xml += ("            <cEAN>" + codigo + "</cEAN>").Trim();
                        }
                        // SecurityElement.Escape turns <, >, &, quotes and apostrophes into
                        // entities, so the description cannot break the surrounding markup.
                        xml += ("            <xProd>" + System.Security.SecurityElement.Escape(descricao) + "</xProd>").Trim();
                        xml += ("            <NCM>" + ncm + "</NCM>").Trim();
                        xml += ("            <CFOP>" + cfop + "</CFOP>").Trim();
                        xml += ("            <uCom>" + unidade + "</uCom>").Trim();
                        // ToString uses the current culture, so the comma-to-dot replacement keeps
                        // output like "1.5000" where the separator would otherwise be a comma.
                        // Quantity has 4 decimals and unit price 3.
                        xml += ("            <qCom>" + quantidade.ToString("f4").Replace(",", ".") + "</qCom>").Trim();
                        xml += ("            <vUnCom>" + preco.ToString("f3").Replace(",", ".") + "</vUnCom>").Trim();
                        xml += ("            <indRegra>A</indRegra>").Trim();
                        float qTrib = 0;
                        float vTrib = 0;
                        float vItem = 0;
                        float.TryParse(quantidade.ToString(), out qTrib);
                        float.TryParse(preco.ToString(), out vTrib);
                        vItem = qTrib * vTrib;
                        // Only the item's own discount goes here, and only above 0.01. The spread
                        // subtotal discount is reported once in the total block instead of per
                        // item.
                        if (desconto > 0.01) xml += ("            <vDesc>" + desconto.ToString("f2").Replace(",", ".") + "</vDesc>").Trim();
                        // Emitted only when both the layout version and the CFOP match these
                        // literals exactly; an empty product code is replaced by the literal
                        // before writing.
                        if ((versaoLayout == "0.08") && (cfop == "5656"))
                        {
                            if (codProdANP.Length <= 0) codProdANP = "999999999";
                            xml += "                <obsFiscoDet xCampoDet='Cod. Produto ANP'>".Trim();
                            xml += ("                    <xTextoDet>" + codProdANP.Trim() + "</xTextoDet>").Trim();
                            xml += "                </obsFiscoDet>".Trim();
                        }
                        // vOutro carries the spread subtotal surcharge plus the item's own
                        // surcharge, matching the net value.
                        if ((vlRatAcre + acrescimo) > 0.01) xml += ("            <vOutro>" + (vlRatAcre + acrescimo).ToString("f2").Replace(",", ".") + "</vOutro>").Trim();
                        xml += "         </prod>".Trim();
                        xml += "         <imposto>".Trim();
                        // The per-item approximate tax is written here and also added to the
                        // receipt-wide sum that the total block uses.
                        xml += ("            <vItem12741>" + approxImpostos.ToString("f2").Replace(",", ".") + "</vItem12741>").Trim();
                        xml += "            <ICMS>".Trim();
                        totAprroxImp += approxImpostos;

                        // The tax code read from TIPO_ICMS picks one of four element shapes. A
                        // code outside these lists, including an empty one, leaves the ICMS
                        // element empty.
                        switch (codigoSEFAZ)
                        {
                            case "00":
                            case "20":
                            case "90":
                                xml += "               <ICMS00>".Trim();
                                xml += ("                  <Orig>" + aliqicmsR + "</Orig>").Trim();
                                xml += ("                  <CST>" + codigoSEFAZ + "</CST>").Trim();

                                // APLICA A REDUÇÃO QUANDO A BASE DE CALCULO FOR MENOR QUE 100%
                                float basICMS1 = 0;
                                // A base percentage below 100 scales the rate down, since rate
                                // minus (100 - base)/100 × rate equals rate × base / 100. For
                                // example, rate 18 with base 50 becomes 9. A base that parsed to 0
                                // makes the rate 0.
                                if ((redicms < 100))
                                {
                                    float reducao = 0;
                                    reducao = (100 - redicms) / 100 * aliqicms;
                                    basICMS1 = (aliqicms - reducao);
                                    // aliqicms is overwritten, so the ICMS amount taken out of the
                                    // PIS and COFINS bases below uses the reduced rate for these
                                    // three codes.
                                    aliqicms = basICMS1;
                                }

                                xml += ("                  <pICMS>" + aliqicms.ToString("f2").Replace(",", ".") + "</pICMS>").Trim();
                                xml += "               </ICMS00>".Trim();
                                break;
                            case "40":
                            case "41":
                            case "50":
                            case "60":
                                xml += "               <ICMS40>".Trim();
                                xml += ("                  <Orig>" + aliqicmsR + "</Orig>").Trim();
                                xml += ("                  <CST>" + codigoSEFAZ + "</CST>").Trim();
                                xml += "               </ICMS40>".Trim();
                                break;
                            case "102":
                            case "300":
                            case "500":
                                xml += "               <ICMSSN102>".Trim();
                                xml += ("                  <Orig>" + aliqicmsR + "</Orig>").Trim();
                                xml += ("                  <CSOSN>" + codigoSEFAZ + "</CSOSN>").Trim();
                                xml += "               </ICMSSN102>".Trim();
                                break;
                            case "900":
                                xml += "               <ICMSSN900>".Trim();
                                xml += ("                  <Orig>" + aliqicmsR + "</Orig>").Trim();
                                xml += ("                  <CSOSN>" + codigoSEFAZ + "</CSOSN>").Trim();
                                // This group writes the rate as loaded, without the reduction
                                // applied above for the other group.
                                xml += ("                  <pICMS>" + aliqicms.ToString("f2").Replace(",", ".") + "</pICMS>").Trim();
                                xml += "               </ICMSSN900>".Trim();
                                break;
                        }


                        xml += "            </ICMS>".Trim();
                        xml += "            <PIS>".Trim();

                        float valorBcPis = 0;
                        // The PIS base starts from the item's net value computed earlier, or from
                        // the raw total when incluirDescAcres is 1.
                        valorBcPis = vlUnitTotal;

                        // DESCONTA O VALOR RETIDO DE ICMS DA BASE DE PIS
                        float valorDifIcmsPis = 0;
                        // Computed once and reused for both the PIS and the COFINS base, so it
                        // must come before both switches. For example, 30.00 at 18% gives 5.40.
                        valorDifIcmsPis = vlUnitTotal * (aliqicms / 100);
                        switch (codigoSEFAZ)
                        {
                            case "900":
                            case "00":
                            case "20":
                            case "90":
                                // The ICMS amount is taken out only when the flag is set and both
                                // amounts are positive; in the example the PIS base becomes 24.60.
                                if ((desVlICMS_BCPIS) && (valorDifIcmsPis > 0) && (valorBcPis > 0))
                                {
                                    valorBcPis = vlUnitTotal - valorDifIcmsPis;
                                }
                                break;
                            default:
                                break;
                        }

                        // An empty or unlisted PIS code writes an empty PIS element. Codes 01, 02,
                        // 05 and 99 carry a base and rate, and the others carry only the CST.
                        switch (aliqpis)
                        {
                            case "01":
                                // The base percentage from the tax table scales the base. For
                                // example, a base of 30 at 100% gives vBC 30.00.
                                vBCPis = valorBcPis * (aliqpisbasS / 100);
                                xml += "               <PISAliq>".Trim();
                                xml += ("                  <CST>" + aliqpis + "</CST>").Trim();
                                xml += ("                  <vBC>" + vBCPis.ToString("f2").Replace(",", ".") + "</vBC>").Trim();
                                // The stored percentage is divided by 100 and written with four
                                // decimals, so 1.65 becomes 0.0165.
                                xml += ("                  <pPIS>" + (aliqpisR / 100).ToString("f4").Replace(",", ".") + "</pPIS>").Trim();
                                xml += "               </PISAliq>".Trim();
                                break;
                            case "02":
                                vBCPis = valorBcPis * (aliqpisbasS / 100);
                                xml += "               <PISAliq>".Trim();
                                xml += ("                  <CST>" + aliqpis + "</CST>").Trim();
                                xml += ("                  <vBC>" + vBCPis.ToString("f2").Replace(",", ".") + "</vBC>").Trim();
                                xml += ("                  <pPIS>" + (aliqpisR / 100).ToString("f4").Replace(",", ".") + "</pPIS>").Trim();
                                xml += "               </PISAliq>".Trim();
                                break;
                            case "05":
                                vBCPis = valorBcPis * (aliqpisbasS / 100);
                                xml += "               <PISAliq>".Trim();
                                xml += ("                  <CST>" + aliqpis + "</CST>").Trim();
                                xml += ("                  <vBC>" + vBCPis.ToString("f2").Replace(",", ".") + "</vBC>").Trim();
                                xml += ("                  <pPIS>" + (aliqpisR / 100).ToString("f4").Replace(",", ".") + "</pPIS>").Trim();
                                xml += "               </PISAliq>".Trim();
                                break;
                            // Only the CST is written for this code, with no quantity or amount
                            // elements.
                            case "03":
                                xml += "               <PISQtde>".Trim();
                                xml += ("                  <CST>" + aliqpis + "</CST>").Trim();
                                xml += "               </PISQtde>".Trim();
                                break;
                            case "04":
                                xml += "               <PISNT>".Trim();
                                xml += ("                  <CST>" + aliqpis + "</CST>").Trim();
                                xml += "               </PISNT>".Trim();
                                break;
                            case "06":
                                xml += "               <PISNT>".Trim();
                                xml += ("                  <CST>" + aliqpis + "</CST>").Trim();
                                xml += "               </PISNT>".Trim();

                                break;
                            case "07":
                                xml += "               <PISNT>".Trim();
                                xml += ("                  <CST>" + aliqpis + "</CST>").Trim();
                                xml += "               </PISNT>".Trim();
                                break;
                            case "08":
                                xml += "               <PISNT>".Trim();
                                xml += ("                  <CST>" + aliqpis + "</CST>").Trim();
                                xml += "               </PISNT>".Trim();
                                break;
                            case "09":
                                xml += "               <PISNT>".Trim();
                                xml += ("                  <CST>" + aliqpis + "</CST>").Trim();
                                xml += "               </PISNT>".Trim();
                                break;
                            // This code gets its own element shape, again with only the CST.
                            case "49":
                                xml += "               <PISSN>".Trim();
                                xml += ("                  <CST>" + aliqpis + "</CST>").Trim();
                                xml += "               </PISSN>".Trim();
                                break;
                            // Same base and rate computation as the rate cases, inside a different
                            // element.
                            case "99":
                                vBCPis = valorBcPis * (aliqpisbasS / 100);
                                xml += "               <PISOutr>".Trim();
                                xml += ("                  <CST>" + aliqpis + "</CST>").Trim();
                                xml += ("                  <vBC>" + vBCPis.ToString("f2").Replace(",", ".") + "</vBC>").Trim();
                                xml += ("                  <pPIS>" + (aliqpisR / 100).ToString("f4").Replace(",", ".") + "</pPIS>").Trim();
                                xml += "               </PISOutr>".Trim();
                                break;
                        }
                        xml += "            </PIS>".Trim();

                        // PISST is written only for a positive substitution rate. Its base uses
                        // the separate substitution base percentage on the same PIS base,
                        // including the ICMS deduction.
                        if (aliqpisS > 0)
                        {
                            vBCPisST = valorBcPis * (aliqpisbasN / 100);
                            xml += "            <PISST>".Trim();
                            xml += ("                  <vBC>" + vBCPisST.ToString("f2").Replace(",", ".") + "</vBC>").Trim();
                            xml += ("                  <pPIS>" + (aliqpisS / 100).ToString("f4").Replace(",", ".") + "</pPIS>").Trim();
                            xml += "            </PISST>".Trim();
                        }

                        xml += "            <COFINS>".Trim();

                        float valorBcCofins = 0;

                        // The COFINS base starts again from the item net value, not from the
                        // adjusted PIS base, so each base gets its own ICMS deduction.
                        valorBcCofins = vlUnitTotal;

                        // APLICA DESCONTO DO ICMS NA BASE DE COFINS
                        switch (codigoSEFAZ)
                        {
                            case "900":
                            case "00":
                            case "20":
                            case "90":
                                // The same deduction as for PIS under its own flag, so PIS and
                                // COFINS can differ in whether the ICMS amount is removed.
                                if ((desVlICMS_BCCOFINS) && (valorDifIcmsPis > 0) && (valorBcCofins > 0))
                                {
                                    valorBcCofins = vlUnitTotal - valorDifIcmsPis;
                                }
                                break;
                            default:
                                break;
                        }

                        // Same code-to-element mapping as PIS, with the COFINS rates; an unlisted
                        // code leaves COFINS empty.
                        switch (aliqcofins)
                        {
                            case "01":
                                vBCCofins = valorBcCofins * (aliqcofinsbasS / 100);
                                xml += "               <COFINSAliq>".Trim();
                                xml += ("                  <CST>" + aliqcofins + "</CST>").Trim();
                                xml += ("                  <vBC>" + vBCCofins.ToString("f2").Replace(",", ".") + "</vBC>").Trim();
                                // As for PIS, the percentage is divided by 100 and written with
                                // four decimals, so 7.6 becomes 0.0760.
                                xml += ("                  <pCOFINS>" + (aliqcofinsR / 100).ToString("f4").Replace(",", ".") + "</pCOFINS>").Trim();
                                xml += "               </COFINSAliq>".Trim();
                                break;
                            case "02":
                                vBCCofins = valorBcCofins * (aliqcofinsbasS / 100);
                                xml += "               <COFINSAliq>".Trim();
                                xml += ("                  <CST>" + aliqcofins + "</CST>").Trim();
                                xml += ("                  <vBC>" + vBCCofins.ToString("f2").Replace(",", ".") + "</vBC>").Trim();
                                xml += ("                  <pCOFINS>" + (aliqcofinsR / 100).ToString("f4").Replace(",", ".") + "</pCOFINS>").Trim();
                                xml += "               </COFINSAliq>".Trim();
                                break;
                            case "05":
                                vBCCofins = valorBcCofins * (aliqcofinsbasS / 100);
                                xml += "               <COFINSAliq>".Trim();
                                xml += ("                  <CST>" + aliqcofins + "</CST>").Trim();
                                xml += ("                  <vBC>" + vBCCofins.ToString("f2").Replace(",", ".") + "</vBC>").Trim();
                                xml += ("                  <pCOFINS>" + (aliqcofinsR / 100).ToString("f4").Replace(",", ".") + "</pCOFINS>").Trim();
                                xml += "               </COFINSAliq>".Trim();
                                break;
                            case "03":
                                xml += "               <COFINSQtde>".Trim();
                                xml += ("                  <CST>" + aliqcofins + "</CST>").Trim();
                                xml += "               </COFINSQtde>".Trim();
                                break;
                            case "04":
                                xml += "               <COFINSNT>".Trim();
                                xml += ("                  <CST>" + aliqcofins + "</CST>").Trim();
                                xml += "               </COFINSNT>".Trim();
                                break;
                            case "06":
                                xml += "               <COFINSNT>".Trim();
                                xml += ("                  <CST>" + aliqcofins + "</CST>").Trim();
                                xml += "               </COFINSNT>".Trim();

                                break;
                            case "07":
                                xml += "               <COFINSNT>".Trim();
                                xml += ("                  <CST>" + aliqcofins + "</CST>").Trim();
                                xml += "               </COFINSNT>".Trim();
                                break;
                            case "08":
                                xml += "               <COFINSNT>".Trim();
                                xml += ("                  <CST>" + aliqcofins + "</CST>").Trim();
                                xml += "               </COFINSNT>".Trim();
                                break;
                            case "09":
                                xml += "               <COFINSNT>".Trim();
                                xml += ("                  <CST>" + aliqcofins + "</CST>").Trim();
                                xml += "               </COFINSNT>".Trim();
                                break;
                            case "49":
                                xml += "               <COFINSSN>".Trim();
                                xml += ("                  <CST>" + aliqcofins + "</CST>").Trim();
                                xml += "               </COFINSSN>".Trim();
                                break;
                            case "99":
                                vBCCofins = valorBcCofins * (aliqcofinsbasS / 100);
                                xml += "               <COFINSOutr>".Trim();
                                xml += ("                  <CST>" + aliqcofins + "</CST>").Trim();
                                xml += ("                  <vBC>" + vBCCofins.ToString("f2").Replace(",", ".") + "</vBC>").Trim();
                                xml += ("                  <pCOFINS>" + (aliqcofinsR / 100).ToString("f4").Replace(",", ".") + "</pCOFINS>").Trim();
                                xml += "               </COFINSOutr>".Trim();
                                break;
                        }
                        xml += "            </COFINS>".Trim();

                        // COFINSST follows the same rule as PISST: only when the substitution rate
                        // is positive, on the COFINS base after any deduction.
                        if (aliqcofinsS > 0)
                        {
                            vBCCofinsST = valorBcCofins * (aliqcofinsbasN / 100);
                            xml += "            <COFINSST>".Trim();
                            xml += ("                  <vBC>" + vBCCofinsST.ToString("f2").Replace(",", ".") + "</vBC>").Trim();
                            xml += ("                  <pCOFINS>" + (aliqcofinsS / 100).ToString("f4").Replace(",", ".") + "</pCOFINS>").Trim();
                            xml += "            </COFINSST>".Trim();
                        }

                        // Closing imposto and det completes one item; the next row starts a new
                        // det with the next nItem.
                        xml += "         </imposto>".Trim();
                        xml += "      </det>".Trim();
                    }
                }
                else
                {
                    // The message uses the raw receipt number, and the total block below is still
                    // written with zero approximate taxes.
                    MessageBox.Show("Não foi localizado os itens do cupom " + Cupom);
                }

                xml += "      <total>".Trim();

                // Only the discount is reported at receipt level; the surcharge is carried item by
                // item through vOutro.
                if (vrDescTotalFechaSAT > 0)
                {
                    xml += "      <DescAcrEntr>".Trim();
                    // A discount above 0 but not above 0.001 yields an empty DescAcrEntr element
                    // with no vDescSubtot inside.
                    if (vrDescTotalFechaSAT > 0.001) xml += ("            <vDescSubtot>" + vrDescTotalFechaSAT.ToString("f2").Replace(",", ".") + "</vDescSubtot>").Trim();
                    xml += "      </DescAcrEntr>".Trim();
                }

                // Holds the sum of the vItem12741 values of every item emitted above, formatted
                // with two decimals.
                xml += ("            <vCFeLei12741>" + totAprroxImp.ToString("f2").Replace(",", ".") + "</vCFeLei12741>").Trim();
                xml += "      </total>".Trim();
                #endregion

                }
                catch (Exception ex)
                {
                    // Reached for any failure in the item and total part. Tags appended before the
                    // failure stay in xml, and payments are still appended after them.
                    MessageBox.Show("ERRO PRODUTO " + ex.Message);
                }

                #region "ADICIONA OS ITENS DE PAGAMENTO"
                try
                {
                    // pgto is always opened and closed, even when no payment rows are found.
                    xml += "      <pgto>".Trim();

                    DataTable dtb4 = new DataTable();
                    // Payment rows join on the payment description to find the code for cMP; a
                    // description with no match in FORMAPAGAMENTO drops out of the join, as do
                    // cancelled payments.
                    string strsql6 = "SELECT ECF_PAGAMENTO.FORMAPAGAMENTO, FORMAPAGAMENTO.codPagSAT, ECF_PAGAMENTO.VALORPAGO FROM ECF_PAGAMENTO INNER JOIN FORMAPAGAMENTO ON ECF_PAGAMENTO.FORMAPAGAMENTO = FORMAPAGAMENTO.DESCRICAO WHERE (((ECF_PAGAMENTO.SERIE)='CFe-SAT') AND ((ECF_PAGAMENTO.NUMEROCUPOM)='" + cupomSql + "') AND ((ECF_PAGAMENTO.CANCELADO)=False));";
                    if (nPDV == "1") dtb4 = dbPAF1.Get_DS(strsql6).Tables[0];
                    if (nPDV == "2") dtb4 = dbPAF2.Get_DS(strsql6).Tables[0];
                    if (nPDV == "3") dtb4 = dbPAF3.Get_DS(strsql6).Tables[0];
                    if (nPDV == "4") dtb4 = dbPAF4.Get_DS(strsql6).Tables[0];
                    if (nPDV == "5") dtb4 = dbPAF5.Get_DS(strsql6).Tables[0];
                    if (nPDV == "6") dtb4 = dbPAF6.Get_DS(strsql6).Tables[0];
                    if (nPDV == "7") dtb4 = dbPAF7.Get_DS(strsql6).Tables[0];
                    if (nPDV == "8") dtb4 = dbPAF8.Get_DS(strsql6).Tables[0];
                    if (nPDV == "9") dtb4 = dbPAF9.Get_DS(strsql6).Tables[0];
                    if (nPDV == "10") dtb4 = dbPAF10.Get_DS(strsql6).Tables[0];

                    // Each non-cancelled payment becomes one MP element in query order, so split
                    // payments appear as several MP entries.
                    if (dtb4.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dtb4.Rows)
                        {
                            float valor = 0;
                            float.TryParse(dr["VALORPAGO"].ToString(), out valor);
                            xml += "         <MP>".Trim();
                            // The code column is inserted as text exactly as stored, with no
                            // padding or check.
                            xml += ("            <cMP>" + dr["codPagSAT"].ToString() + "</cMP>").Trim();
                            if (TouA == 1)
                            {
                                xml += ("            <vMP>" + valor.ToString("f2").Replace(",", ".") + "</vMP>").Trim();
                            }
                            else
                            {
                                xml += ("            <vMP>" + valor.ToString("f2").Replace(",", ".") + "</vMP>").Trim();
                            }
                            xml += "         </MP>".Trim();
                        }
                    }
                    else
                    {
                        // Missing payments only raise a message; the empty pgto element is still
                        // written and the file is still saved.
                        MessageBox.Show("Pagamento do cupom " + Cupom + " não identificado!");
                    }

                    xml += "      </pgto>".Trim();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("ERRO PAGAMENTO " + ex.Message);
                }

                #endregion

                // FINALIZA XML
                xml += "   </infCFe>".Trim();
                // Closing tags are appended whatever happened in the sections above, so the saved
                // text always ends with </CFe>.
                xml += "</CFe>".Trim();

                // SALVAR O XML NA PASTA DO PDV
                string pathXml = Application.StartupPath + "\\CFE\\" + Cupom + "\\PDV" + nPDV + "SAT-" + Cupom + ".XML".Trim();

                // CRIAR PASTA
                try { Directory.CreateDirectory(Application.StartupPath + "\\CFE\\" + Cupom); } catch { }

                // APAGA O ARQUIVO XML CASO JÁ EXISTA
                if (File.Exists(pathXml))
                {
                    // The path was built as StartupPath\CFE\<Cupom>\PDV<nPDV>SAT-<Cupom>.XML, for
                    // example CFE\123\PDV2SAT-123.XML. A failed delete is ignored, and the
                    // existence check below then skips writing, so the old file stays in place.
                    try { File.Delete(pathXml); }
                    catch { }
                }

                // SALVA O ARQUIVO XML DO CF-E
                if (!File.Exists(pathXml))
                {
                    // File.WriteAllText with Encoding.UTF8 writes a byte-order mark before the
                    // text. A write error goes to the outer catch, which leaves the return value
                    // empty.
                    File.WriteAllText(pathXml, xml, System.Text.Encoding.UTF8);
                }

                // CONVERTE O ARQUIVO XML DO CF-E PARA BYTE
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(xml);

                // Encoding to UTF-8 bytes and decoding them back gives the same text as xml for
                // well-formed strings. retorno is set only here, after the file step.
                retorno = System.Text.Encoding.UTF8.GetString(bytes);
            }
            catch (Exception ex)
            {
                // Text is appended without a line break, so repeated failures run together in the
                // box, and the method returns an empty string.
                textBox2.AppendText("Erro ao criar XML: " + ex.Message);
            }

            // RETORNA O XML DO CF-E CONVERTIDO PARA STRING
            return retorno;
        }
        #endregion
    }
}
