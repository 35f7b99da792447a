/*
 * Copies one sale item and its receipt header, both already held in fields of the Gerenciador
 * form, into two databases: the terminal connection chosen by the PDV string and the shared dbSIEM
 * connection. InserirDadosSatXML first replaces empty tax and discount fields with "0" on the
 * form's own fields, then cuts a six-character piece out of CHAVE to use as the CFeSAT value in
 * both tables. It then runs four INSERT statements built by string concatenation, each value
 * passed through EscaparSql, with a half-second pause before each statement after the first. The
 * item and header fields must be filled before the call, because the method reads them directly
 * and takes no other input than the terminal number.
 */
using System;
using System.Windows.Forms;
using System.Timers;
using AcessoDados;
using Newtonsoft.Json;

namespace sat_ecf
{
    public partial class Gerenciador : Form
    {
        #region Função para Atualização do Banco de Dados
        #region InserirDadosSatXML
        /// <summary>
        /// PDV must be a numeric string for int.Parse and must equal one of "1" through "10"
        /// exactly for anything to be written. A value that parses but matches no branch, such as
        /// "11" or "01", falls through every test, and the method returns without writing a row or
        /// showing a message. Each matching call writes exactly one SAT_VENDEITEM row and one
        /// SAT_PRINCIPAL row to each of the two databases, so a header row is inserted again on
        /// every call.
        /// </summary>
        private void InserirDadosSatXML(String PDV)
        {
            // i and yy receive the strings returned by Exec_SQL. chave holds the six-character
            // slice of CHAVE that both tables store in their CFeSAT column.
            string i = "", yy = "", chave  = "";
            // PDVV is the numeric form of PDV and is concatenated into the item insert without
            // quotes, so the PDV column receives an integer literal. int.Parse runs before the try
            // block: a non-numeric PDV throws FormatException and a null one throws
            // ArgumentNullException, and both reach the caller instead of the message box.
            // int.Parse accepts surrounding spaces, so " 1" parses to 1 here yet still fails the
            // string comparison with "1" below.
            int PDVV = int.Parse(PDV);

            // The defaults below only test for the empty string. A field that is null stays null,
            // and EscaparSql later turns it into an empty literal '' in the SQL, not '0'. Because
            // these are fields of the form rather than locals, the "0" values written here remain
            // on the form after the method returns.
            if (VLDESCONTOItem == "")
            {
                VLDESCONTOItem = "0";
            }
            if (CPF == "")
            {
                CPF = "";
            }

            // An empty ICMS rate zeroes both the rate and the ICMS base, replacing whatever base
            // was there. Example: AliqICMSItem "" with VlBCICMSItem "12.50" gives "0" and "0".
            // AliqICMSItem "18" leaves the base as it was, and if that base is empty it is written
            // as ''.
            if (AliqICMSItem == "")
            {
                AliqICMSItem = "0";
                VlBCICMSItem = "0";
            }
            // The ICMS, PIS, COFINS and the two ST values each default to "0" independently.
            // AliqPISItem, AliqCOFINSItem, VLBCPISItem, VLBCCOFINSItem and NCMItem get no default
            // and are written as they stand.
            if (VlICMSItem == "")
            {
                VlICMSItem = "0";
            }
            if (VlPISItem == "")
            {
                VlPISItem = "0";
            }
            if (VlCOFINSItem == "")
            {
                VlCOFINSItem = "0";
            }
            if (VLPISSTItem == "")
            {
                VLPISSTItem = "0";
            }
            if (VLCOFINSSTItem == "")
            {
                VLCOFINSSTItem = "0";
            }
            // Replace removes every occurrence of "CFe", not only a leading one. Substring(31, 6)
            // then takes the characters at indexes 31 through 36, so the stripped key must be at
            // least 37 characters long, or ArgumentOutOfRangeException is thrown. A short key,
            // like a null CHAVE, fails before the try block, so it reaches the caller with nothing
            // written. Example: for a 44-character stripped key, chave is its 32nd through 37th
            // characters.
            chave = CHAVE.Replace("CFe", "").Substring(31, 6);

            // Any exception from an insert is caught and shown in a message box, with no
            // rollback. If a step fails partway through a branch, the rows already written stay in
            // one database while the later ones are never written to the other. The return values
            // kept in i and yy are never examined, so a failure signalled only through a return
            // value also goes unnoticed.
            try
            {
                // Every branch follows the same order: item row to the terminal database, item row
                // to dbSIEM, header row to dbSIEM, header row to the terminal database. Example:
                // if the third insert throws in this branch, dbPAF1 and dbSIEM each hold the item
                // row, and neither holds the header. The test is an exact string match on PDV.
                // PDVV is used only as a value in the SQL.
                if (PDV == "1")
                {
                    #region PDV1
                    //SAT_VENDEITEM
                    i = dbPAF1.Exec_SQL("INSERT into SAT_VENDEITEM (nCFe, cProd, xProd, CFOP, qCom, vItem, CSTICMS, " +
                        "CSTPIS, CSTCOFINS, vlICMS, vlPIS, vlCOFINS, vlPISST, vlCOFINSST, PDV, Data, VL_BC_ICMS, ALIQ_ICMS, CFeSAT, vlDesconto, ALIQ_PIS, ALIQ_COFINS, NCM, VL_BC_PIS, VL_BC_COFINS) " +
                        "VALUES ('" + EscaparSql(NumeroCFe) + "','" + EscaparSql(CodItem) + "','" + EscaparSql(DescricaoItem) + "','" + EscaparSql(CFOPItem) + "','" + EscaparSql(QntItem) + "','" + EscaparSql(TItem) + "','" + EscaparSql(CSTICMSItem) + "'," +
                        "'" + EscaparSql(CSTPISItem) + "','" + EscaparSql(CSTCOFINSItem) + "','" + EscaparSql(VlICMSItem) + "','" + EscaparSql(VlPISItem) + "','" + EscaparSql(VlCOFINSItem) + "','" + EscaparSql(VLPISSTItem) + "','" + EscaparSql(VLCOFINSSTItem) + "'," + PDVV + ",'" + EscaparSql(DataMontada) + "','" +
                        EscaparSql(VlBCICMSItem) + "','" + EscaparSql(AliqICMSItem) + "','" + EscaparSql(chave) + "','" + EscaparSql(VLDESCONTOItem) + "','" + EscaparSql(AliqPISItem) + "','" + EscaparSql(AliqCOFINSItem) + "','" + EscaparSql(NCMItem) + "','" + EscaparSql(VLBCPISItem) + "','" + EscaparSql(VLBCCOFINSItem) + "')");

                    // Thread.Sleep blocks the calling thread for 500 ms. With three pauses per
                    // branch, a call that reaches its last insert takes at least one and a half
                    // seconds on top of the inserts themselves.
                    System.Threading.Thread.Sleep(500);
                    
                    // The column list and values are the same as in the dbPAF1 insert, so the item
                    // row is identical in both databases. Its PDV column carries 1 as an unquoted
                    // number, and dbSIEM receives this same statement from every branch.
                    i = dbSIEM.Exec_SQL("INSERT into SAT_VENDEITEM (nCFe, cProd, xProd, CFOP, qCom, vItem, CSTICMS, " +
                        "CSTPIS, CSTCOFINS, vlICMS, vlPIS, vlCOFINS, vlPISST, vlCOFINSST, PDV, Data, VL_BC_ICMS, ALIQ_ICMS, CFeSAT, vlDesconto, ALIQ_PIS, ALIQ_COFINS, NCM, VL_BC_PIS, VL_BC_COFINS) " +
                        "VALUES ('" + EscaparSql(NumeroCFe) + "','" + EscaparSql(CodItem) + "','" + EscaparSql(DescricaoItem) + "','" + EscaparSql(CFOPItem) + "','" + EscaparSql(QntItem) + "','" + EscaparSql(TItem) + "','" + EscaparSql(CSTICMSItem) + "'," +
                        "'" + EscaparSql(CSTPISItem) + "','" + EscaparSql(CSTCOFINSItem) + "','" + EscaparSql(VlICMSItem) + "','" + EscaparSql(VlPISItem) + "','" + EscaparSql(VlCOFINSItem) + "','" + EscaparSql(VLPISSTItem) + "','" + EscaparSql(VLCOFINSSTItem) + "'," + PDVV + ",'" + EscaparSql(DataMontada) + "','" +
                        EscaparSql(VlBCICMSItem) + "','" + EscaparSql(AliqICMSItem) + "','" + EscaparSql(chave) + "','" + EscaparSql(VLDESCONTOItem) + "','" + EscaparSql(AliqPISItem) + "','" + EscaparSql(AliqCOFINSItem) + "','" + EscaparSql(NCMItem) + "','" + EscaparSql(VLBCPISItem) + "','" + EscaparSql(VLBCCOFINSItem) + "')");
                    yy = "";
                    i = "";
                    //SAT_PRINCIPAL
                    System.Threading.Thread.Sleep(500);
                    // The header stores NumeroCFe as Cupom, the stripped but uncut key as Chave,
                    // and the six-character slice as CFeSAT. The item rows carry the same
                    // NumeroCFe in nCFe and the same slice in CFeSAT, so the two tables share
                    // those values.
                    yy = dbSIEM.Exec_SQL("INSERT into SAT_PRINCIPAL (Cupom, Data, CPF, SAT, Chave, CFeSAT) " +
                        "VALUES ('" + EscaparSql(NumeroCFe) + "','" + EscaparSql(DataMontada) + "','" + EscaparSql(CPF) + "','" + EscaparSql(EquipamentoSAT) + "','" + EscaparSql(CHAVE.Replace("CFe", "")) + "','" + EscaparSql(chave) + "')");
                    
                    // This pause comes after the dbSIEM header and before the terminal header. It
                    // only delays the next statement and does not wait on or check the previous
                    // one.
                    System.Threading.Thread.Sleep(500);
                    // This is the last of the four writes for terminal 1. Only once it returns
                    // without throwing are all four rows in place.
                    i = dbPAF1.Exec_SQL("INSERT into SAT_PRINCIPAL (Cupom, Data, CPF, SAT, Chave, CFeSAT) " +
                        "VALUES ('" + EscaparSql(NumeroCFe) + "','" + EscaparSql(DataMontada) + "','" + EscaparSql(CPF) + "','" + EscaparSql(EquipamentoSAT) + "','" + EscaparSql(CHAVE.Replace("CFe", "")) + "','" + EscaparSql(chave) + "')");
                    #endregion
                }
                else if (PDV == "2")
                {
                    #region PDV2
                    //SAT_VENDEITEM
                    i = dbPAF2.Exec_SQL("INSERT into SAT_VENDEITEM (nCFe, cProd, xProd, CFOP, qCom, vItem, CSTICMS, " +
                        "CSTPIS, CSTCOFINS, vlICMS, vlPIS, vlCOFINS, vlPISST, vlCOFINSST, PDV, Data, VL_BC_ICMS, ALIQ_ICMS, CFeSAT, vlDesconto, ALIQ_PIS, ALIQ_COFINS, NCM, VL_BC_PIS, VL_BC_COFINS) " +
                        "VALUES ('" + EscaparSql(NumeroCFe) + "','" + EscaparSql(CodItem) + "','" + EscaparSql(DescricaoItem) + "','" + EscaparSql(CFOPItem) + "','" + EscaparSql(QntItem) + "','" + EscaparSql(TItem) + "','" + EscaparSql(CSTICMSItem) + "'," +
                        "'" + EscaparSql(CSTPISItem) + "','" + EscaparSql(CSTCOFINSItem) + "','" + EscaparSql(VlICMSItem) + "','" + EscaparSql(VlPISItem) + "','" + EscaparSql(VlCOFINSItem) + "','" + EscaparSql(VLPISSTItem) + "','" + EscaparSql(VLCOFINSSTItem) + "'," + PDVV + ",'" + EscaparSql(DataMontada) + "','" +
                        EscaparSql(VlBCICMSItem) + "','" + EscaparSql(AliqICMSItem) + "','" + EscaparSql(chave) + "','" + EscaparSql(VLDESCONTOItem) + "','" + EscaparSql(AliqPISItem) + "','" + EscaparSql(AliqCOFINSItem) + "','" + EscaparSql(NCMItem) + "','" + EscaparSql(VLBCPISItem) + "','" + EscaparSql(VLBCCOFINSItem) + "')");

                    // For terminal 2, the item row has just gone to dbPAF2. This pause comes
                    // before the copy to dbSIEM, in the same four-step order as terminal 1.
                    System.Threading.Thread.Sleep(500);
                    // This is the same item statement sent to dbSIEM, with PDVV equal to 2. In
                    // dbSIEM, this row differs from a terminal 1 row for the same sale data only
                    // in its PDV column.
                    i = dbSIEM.Exec_SQL("INSERT into SAT_VENDEITEM (nCFe, cProd, xProd, CFOP, qCom, vItem, CSTICMS, " +
                        "CSTPIS, CSTCOFINS, vlICMS, vlPIS, vlCOFINS, vlPISST, vlCOFINSST, PDV, Data, VL_BC_ICMS, ALIQ_ICMS, CFeSAT, vlDesconto, ALIQ_PIS, ALIQ_COFINS, NCM, VL_BC_PIS, VL_BC_COFINS) " +
                        "VALUES ('" + EscaparSql(NumeroCFe) + "','" + EscaparSql(CodItem) + "','" + EscaparSql(DescricaoItem) + "','" + EscaparSql(CFOPItem) + "','" + EscaparSql(QntItem) + "','" + EscaparSql(TItem) + "','" + EscaparSql(CSTICMSItem) + "'," +
                        "'" + EscaparSql(CSTPISItem) + "','" + EscaparSql(CSTCOFINSItem) + "','" + EscaparSql(VlICMSItem) + "','" + EscaparSql(VlPISItem) + "','" + EscaparSql(VlCOFINSItem) + "','" + EscaparSql(VLPISSTItem) + "','" + EscaparSql(VLCOFINSSTItem) + "'," + PDVV + ",'" + EscaparSql(DataMontada) + "','" +
                        EscaparSql(VlBCICMSItem) + "','" + EscaparSql(AliqICMSItem) + "','" + EscaparSql(chave) + "','" + EscaparSql(VLDESCONTOItem) + "','" + EscaparSql(AliqPISItem) + "','" + EscaparSql(AliqCOFINSItem) + "','" + EscaparSql(NCMItem) + "','" + EscaparSql(VLBCPISItem) + "','" + EscaparSql(VLBCCOFINSItem) + "')");
                    //SAT_PRINCIPAL
                    yy = "";
                    i = "";
                    System.Threading.Thread.Sleep(500);
                    // The header goes to dbSIEM before dbPAF2, mirroring terminal 1. CHAVE.Replace
                    // is evaluated again in each header statement and gives the same text as long
                    // as CHAVE is unchanged.
                    yy = dbSIEM.Exec_SQL("INSERT into SAT_PRINCIPAL (Cupom, Data, CPF, SAT, Chave, CFeSAT) " +
                        "VALUES ('" + EscaparSql(NumeroCFe) + "','" + EscaparSql(DataMontada) + "','" + EscaparSql(CPF) + "','" + EscaparSql(EquipamentoSAT) + "','" + EscaparSql(CHAVE.Replace("CFe", "")) + "','" + EscaparSql(chave) + "')");
                    System.Threading.Thread.Sleep(500);
                    // The terminal 2 header is written last. If it throws, dbSIEM already has both
                    // rows for this call, but dbPAF2 has only the item row.
                    i = dbPAF2.Exec_SQL("INSERT into SAT_PRINCIPAL (Cupom, Data, CPF, SAT, Chave, CFeSAT) " +
                        "VALUES ('" + EscaparSql(NumeroCFe) + "','" + EscaparSql(DataMontada) + "','" + EscaparSql(CPF) + "','" + EscaparSql(EquipamentoSAT) + "','" + EscaparSql(CHAVE.Replace("CFe", "")) + "','" + EscaparSql(chave) + "')");
                    #endregion
                }
                else if (PDV == "3")
                {
                    #region PDV3
                    //SAT_VENDEITEM
                    i = dbPAF3.Exec_SQL("INSERT into SAT_VENDEITEM (nCFe, cProd, xProd, CFOP, qCom, vItem, CSTICMS, " +
                        "CSTPIS, CSTCOFINS, vlICMS, vlPIS, vlCOFINS, vlPISST, vlCOFINSST, PDV, Data, VL_BC_ICMS, ALIQ_ICMS, CFeSAT, vlDesconto, ALIQ_PIS, ALIQ_COFINS, NCM, VL_BC_PIS, VL_BC_COFINS) " +
                        "VALUES ('" + EscaparSql(NumeroCFe) + "','" + EscaparSql(CodItem) + "','" + EscaparSql(DescricaoItem) + "','" + EscaparSql(CFOPItem) + "','" + EscaparSql(QntItem) + "','" + EscaparSql(TItem) + "','" + EscaparSql(CSTICMSItem) + "'," +
                        "'" + EscaparSql(CSTPISItem) + "','" + EscaparSql(CSTCOFINSItem) + "','" + EscaparSql(VlICMSItem) + "','" + EscaparSql(VlPISItem) + "','" + EscaparSql(VlCOFINSItem) + "','" + EscaparSql(VLPISSTItem) + "','" + EscaparSql(VLCOFINSSTItem) + "'," + PDVV + ",'" + EscaparSql(DataMontada) + "','" +
                        EscaparSql(VlBCICMSItem) + "','" + EscaparSql(AliqICMSItem) + "','" + EscaparSql(chave) + "','" + EscaparSql(VLDESCONTOItem) + "','" + EscaparSql(AliqPISItem) + "','" + EscaparSql(AliqCOFINSItem) + "','" + EscaparSql(NCMItem) + "','" + EscaparSql(VLBCPISItem) + "','" + EscaparSql(VLBCCOFINSItem) + "')");
                    // The pause sits between the dbPAF3 item insert and its dbSIEM copy. It
                    // neither waits for nor checks the result of the first insert.
                    System.Threading.Thread.Sleep(500);
                    // Only the connection differs between the two item inserts. Every value,
                    // including the CFeSAT slice computed once before the branches, is the same
                    // text in both.
                    i = dbSIEM.Exec_SQL("INSERT into SAT_VENDEITEM (nCFe, cProd, xProd, CFOP, qCom, vItem, CSTICMS, " +
                        "CSTPIS, CSTCOFINS, vlICMS, vlPIS, vlCOFINS, vlPISST, vlCOFINSST, PDV, Data, VL_BC_ICMS, ALIQ_ICMS, CFeSAT, vlDesconto, ALIQ_PIS, ALIQ_COFINS, NCM, VL_BC_PIS, VL_BC_COFINS) " +
                        "VALUES ('" + EscaparSql(NumeroCFe) + "','" + EscaparSql(CodItem) + "','" + EscaparSql(DescricaoItem) + "','" + EscaparSql(CFOPItem) + "','" + EscaparSql(QntItem) + "','" + EscaparSql(TItem) + "','" + EscaparSql(CSTICMSItem) + "'," +
                        "'" + EscaparSql(CSTPISItem) + "','" + EscaparSql(CSTCOFINSItem) + "','" + EscaparSql(VlICMSItem) + "','" + EscaparSql(VlPISItem) + "','" + EscaparSql(VlCOFINSItem) + "','" + EscaparSql(VLPISSTItem) + "','" + EscaparSql(VLCOFINSSTItem) + "'," + PDVV + ",'" + EscaparSql(DataMontada) + "','" +
                        EscaparSql(VlBCICMSItem) + "','" + EscaparSql(AliqICMSItem) + "','" + EscaparSql(chave) + "','" + EscaparSql(VLDESCONTOItem) + "','" + EscaparSql(AliqPISItem) + "','" + EscaparSql(AliqCOFINSItem) + "','" + EscaparSql(NCMItem) + "','" + EscaparSql(VLBCPISItem) + "','" + EscaparSql(VLBCCOFINSItem) + "')");

                    yy = "";
                    i = "";
                    //SAT_PRINCIPAL
                    System.Threading.Thread.Sleep(500);
                    // CPF is written exactly as it stands. An empty CPF and a null CPF both become
                    // the empty literal '' through EscaparSql.
                    yy = dbSIEM.Exec_SQL("INSERT into SAT_PRINCIPAL (Cupom, Data, CPF, SAT, Chave, CFeSAT) " +
                        "VALUES ('" + EscaparSql(NumeroCFe) + "','" + EscaparSql(DataMontada) + "','" + EscaparSql(CPF) + "','" + EscaparSql(EquipamentoSAT) + "','" + EscaparSql(CHAVE.Replace("CFe", "")) + "','" + EscaparSql(chave) + "')");
                    System.Threading.Thread.Sleep(500);
                    // The terminal 3 header follows its dbSIEM copy. The SAT column in both gets
                    // EquipamentoSAT, passed through EscaparSql like every other text value.
                    i = dbPAF3.Exec_SQL("INSERT into SAT_PRINCIPAL (Cupom, Data, CPF, SAT, Chave, CFeSAT) " +
                        "VALUES ('" + EscaparSql(NumeroCFe) + "','" + EscaparSql(DataMontada) + "','" + EscaparSql(CPF) + "','" + EscaparSql(EquipamentoSAT) + "','" + EscaparSql(CHAVE.Replace("CFe", "")) + "','" + EscaparSql(chave) + "')");
                    #endregion
                }
                else if (PDV == "4")
                {
                    #region PDV4
                    //SAT_VENDEITEM
                    i = dbPAF4.Exec_SQL("INSERT into SAT_VENDEITEM (nCFe, cProd, xProd, CFOP, qCom, vItem, CSTICMS, " +
                        "CSTPIS, CSTCOFINS, vlICMS, vlPIS, vlCOFINS, vlPISST, vlCOFINSST, PDV, Data, VL_BC_ICMS, ALIQ_ICMS, CFeSAT, vlDesconto, ALIQ_PIS, ALIQ_COFINS, NCM, VL_BC_PIS, VL_BC_COFINS) " +
                        "VALUES ('" + EscaparSql(NumeroCFe) + "','" + EscaparSql(CodItem) + "','" + EscaparSql(DescricaoItem) + "','" + EscaparSql(CFOPItem) + "','" + EscaparSql(QntItem) + "','" + EscaparSql(TItem) + "','" + EscaparSql(CSTICMSItem) + "'," +
                        "'" + EscaparSql(CSTPISItem) + "','" + EscaparSql(CSTCOFINSItem) + "','" + EscaparSql(VlICMSItem) + "','" + EscaparSql(VlPISItem) + "','" + EscaparSql(VlCOFINSItem) + "','" + EscaparSql(VLPISSTItem) + "','" + EscaparSql(VLCOFINSSTItem) + "'," + PDVV + ",'" + EscaparSql(DataMontada) + "','" +
                        EscaparSql(VlBCICMSItem) + "','" + EscaparSql(AliqICMSItem) + "','" + EscaparSql(chave) + "','" + EscaparSql(VLDESCONTOItem) + "','" + EscaparSql(AliqPISItem) + "','" + EscaparSql(AliqCOFINSItem) + "','" + EscaparSql(NCMItem) + "','" + EscaparSql(VLBCPISItem) + "','" + EscaparSql(VLBCCOFINSItem) + "')");

                    // For terminal 4, the item row has just been written to dbPAF4, and this pause
                    // comes before the dbSIEM copy.
                    System.Threading.Thread.Sleep(500);
                    // Quantity, item value and the tax values are sent as quoted text. Any
                    // conversion to numbers is left to the database and depends on the format
                    // those fields already hold, including the "0" defaults set above.
                    i = dbSIEM.Exec_SQL("INSERT into SAT_VENDEITEM (nCFe, cProd, xProd, CFOP, qCom, vItem, CSTICMS, " +
                        "CSTPIS, CSTCOFINS, vlICMS, vlPIS, vlCOFINS, vlPISST, vlCOFINSST, PDV, Data, VL_BC_ICMS, ALIQ_ICMS, CFeSAT, vlDesconto, ALIQ_PIS, ALIQ_COFINS, NCM, VL_BC_PIS, VL_BC_COFINS) " +
                        "VALUES ('" + EscaparSql(NumeroCFe) + "','" + EscaparSql(CodItem) + "','" + EscaparSql(DescricaoItem) + "','" + EscaparSql(CFOPItem) + "','" + EscaparSql(QntItem) + "','" + EscaparSql(TItem) + "','" + EscaparSql(CSTICMSItem) + "'," +
                        "'" + EscaparSql(CSTPISItem) + "','" + EscaparSql(CSTCOFINSItem) + "','" + EscaparSql(VlICMSItem) + "','" + EscaparSql(VlPISItem) + "','" + EscaparSql(VlCOFINSItem) + "','" + EscaparSql(VLPISSTItem) + "','" + EscaparSql(VLCOFINSSTItem) + "'," + PDVV + ",'" + EscaparSql(DataMontada) + "','" +
                        EscaparSql(VlBCICMSItem) + "','" + EscaparSql(AliqICMSItem) + "','" + EscaparSql(chave) + "','" + EscaparSql(VLDESCONTOItem) + "','" + EscaparSql(AliqPISItem) + "','" + EscaparSql(AliqCOFINSItem) + "','" + EscaparSql(NCMItem) + "','" + EscaparSql(VLBCPISItem) + "','" + EscaparSql(VLBCCOFINSItem) + "')");
                    yy = "";
                    i = "";
                    //SAT_PRINCIPAL
                    System.Threading.Thread.Sleep(500);
                    // The dbSIEM header for terminal 4 has no PDV column, so in dbSIEM it differs
                    // from another terminal's header only in its Cupom, Data, CPF, SAT and key
                    // values.
                    yy = dbSIEM.Exec_SQL("INSERT into SAT_PRINCIPAL (Cupom, Data, CPF, SAT, Chave, CFeSAT) " +
                        "VALUES ('" + EscaparSql(NumeroCFe) + "','" + EscaparSql(DataMontada) + "','" + EscaparSql(CPF) + "','" + EscaparSql(EquipamentoSAT) + "','" + EscaparSql(CHAVE.Replace("CFe", "")) + "','" + EscaparSql(chave) + "')");
                    System.Threading.Thread.Sleep(500);
                    // The dbPAF4 header ends the branch. Control then skips the remaining else-if
                    // tests and leaves the try block.
                    i = dbPAF4.Exec_SQL("INSERT into SAT_PRINCIPAL (Cupom, Data, CPF, SAT, Chave, CFeSAT) " +
                        "VALUES ('" + EscaparSql(NumeroCFe) + "','" + EscaparSql(DataMontada) + "','" + EscaparSql(CPF) + "','" + EscaparSql(EquipamentoSAT) + "','" + EscaparSql(CHAVE.Replace("CFe", "")) + "','" + EscaparSql(chave) + "')");
                    #endregion
                }
                else if (PDV == "5")
                {
                    #region PDV5
                    //SAT_VENDEITEM
                    i = dbPAF5.Exec_SQL("INSERT into SAT_VENDEITEM (nCFe, cProd, xProd, CFOP, qCom, vItem, CSTICMS, " +
                        "CSTPIS, CSTCOFINS, vlICMS, vlPIS, vlCOFINS, vlPISST, vlCOFINSST, PDV, Data, VL_BC_ICMS, ALIQ_ICMS, CFeSAT, vlDesconto, ALIQ_PIS, ALIQ_COFINS, NCM, VL_BC_PIS, VL_BC_COFINS) " +
                        "VALUES ('" + EscaparSql(NumeroCFe) + "','" + EscaparSql(CodItem) + "','" + EscaparSql(DescricaoItem) + "','" + EscaparSql(CFOPItem) + "','" + EscaparSql(QntItem) + "','" + EscaparSql(TItem) + "','" + EscaparSql(CSTICMSItem) + "'," +
                        "'" + EscaparSql(CSTPISItem) + "','" + EscaparSql(CSTCOFINSItem) + "','" + EscaparSql(VlICMSItem) + "','" + EscaparSql(VlPISItem) + "','" + EscaparSql(VlCOFINSItem) + "','" + EscaparSql(VLPISSTItem) + "','" + EscaparSql(VLCOFINSSTItem) + "'," + PDVV + ",'" + EscaparSql(DataMontada) + "','" +
                        EscaparSql(VlBCICMSItem) + "','" + EscaparSql(AliqICMSItem) + "','" + EscaparSql(chave) + "','" + EscaparSql(VLDESCONTOItem) + "','" + EscaparSql(AliqPISItem) + "','" + EscaparSql(AliqCOFINSItem) + "','" + EscaparSql(NCMItem) + "','" + EscaparSql(VLBCPISItem) + "','" + EscaparSql(VLBCCOFINSItem) + "')");

                    // For terminal 5, this pause separates the dbPAF5 item insert from the dbSIEM
                    // one. The order matches the other branches.
                    System.Threading.Thread.Sleep(500);
                    // PDVV is 5 here, placed between quoted values with no quotes of its own.
                    // EscaparSql is not applied to it, because it is already an int.
                    i = dbSIEM.Exec_SQL("INSERT into SAT_VENDEITEM (nCFe, cProd, xProd, CFOP, qCom, vItem, CSTICMS, " +
                        "CSTPIS, CSTCOFINS, vlICMS, vlPIS, vlCOFINS, vlPISST, vlCOFINSST, PDV, Data, VL_BC_ICMS, ALIQ_ICMS, CFeSAT, vlDesconto, ALIQ_PIS, ALIQ_COFINS, NCM, VL_BC_PIS, VL_BC_COFINS) " +
                        "VALUES ('" + EscaparSql(NumeroCFe) + "','" + EscaparSql(CodItem) + "','" + EscaparSql(DescricaoItem) + "','" + EscaparSql(CFOPItem) + "','" + EscaparSql(QntItem) + "','" + EscaparSql(TItem) + "','" + EscaparSql(CSTICMSItem) + "'," +
                        "'" + EscaparSql(CSTPISItem) + "','" + EscaparSql(CSTCOFINSItem) + "','" + EscaparSql(VlICMSItem) + "','" + EscaparSql(VlPISItem) + "','" + EscaparSql(VlCOFINSItem) + "','" + EscaparSql(VLPISSTItem) + "','" + EscaparSql(VLCOFINSSTItem) + "'," + PDVV + ",'" + EscaparSql(DataMontada) + "','" +
                        EscaparSql(VlBCICMSItem) + "','" + EscaparSql(AliqICMSItem) + "','" + EscaparSql(chave) + "','" + EscaparSql(VLDESCONTOItem) + "','" + EscaparSql(AliqPISItem) + "','" + EscaparSql(AliqCOFINSItem) + "','" + EscaparSql(NCMItem) + "','" + EscaparSql(VLBCPISItem) + "','" + EscaparSql(VLBCCOFINSItem) + "')");
                    //SAT_PRINCIPAL
                    yy = "";
                    i = "";
                    System.Threading.Thread.Sleep(500);
                    // The header values are rebuilt from the fields at this point. Any change
                    // another piece of code made to the form's fields during the pauses would show
                    // up here and not in the item rows. This is a consequence of reading fields
                    // rather than locals.
                    yy = dbSIEM.Exec_SQL("INSERT into SAT_PRINCIPAL (Cupom, Data, CPF, SAT, Chave, CFeSAT) " +
                        "VALUES ('" + EscaparSql(NumeroCFe) + "','" + EscaparSql(DataMontada) + "','" + EscaparSql(CPF) + "','" + EscaparSql(EquipamentoSAT) + "','" + EscaparSql(CHAVE.Replace("CFe", "")) + "','" + EscaparSql(chave) + "')");
                    System.Threading.Thread.Sleep(500);
                    // The dbPAF5 header is the fourth and final write for terminal 5.
                    i = dbPAF5.Exec_SQL("INSERT into SAT_PRINCIPAL (Cupom, Data, CPF, SAT, Chave, CFeSAT) " +
                        "VALUES ('" + EscaparSql(NumeroCFe) + "','" + EscaparSql(DataMontada) + "','" + EscaparSql(CPF) + "','" + EscaparSql(EquipamentoSAT) + "','" + EscaparSql(CHAVE.Replace("CFe", "")) + "','" + EscaparSql(chave) + "')");
                    #endregion
                }
                else if (PDV == "6")
                {
                    #region PDV6
                    //SAT_VENDEITEM
                    i = dbPAF6.Exec_SQL("INSERT into SAT_VENDEITEM (nCFe, cProd, xProd, CFOP, qCom, vItem, CSTICMS, " +
                        "CSTPIS, CSTCOFINS, vlICMS, vlPIS, vlCOFINS, vlPISST, vlCOFINSST, PDV, Data, VL_BC_ICMS, ALIQ_ICMS, CFeSAT, vlDesconto, ALIQ_PIS, ALIQ_COFINS, NCM, VL_BC_PIS, VL_BC_COFINS) " +
                        "VALUES ('" + EscaparSql(NumeroCFe) + "','" + EscaparSql(CodItem) + "','" + EscaparSql(DescricaoItem) + "','" + EscaparSql(CFOPItem) + "','" + EscaparSql(QntItem) + "','" + EscaparSql(TItem) + "','" + EscaparSql(CSTICMSItem) + "'," +
                        "'" + EscaparSql(CSTPISItem) + "','" + EscaparSql(CSTCOFINSItem) + "','" + EscaparSql(VlICMSItem) + "','" + EscaparSql(VlPISItem) + "','" + EscaparSql(VlCOFINSItem) + "','" + EscaparSql(VLPISSTItem) + "','" + EscaparSql(VLCOFINSSTItem) + "'," + PDVV + ",'" + EscaparSql(DataMontada) + "','" +
                        EscaparSql(VlBCICMSItem) + "','" + EscaparSql(AliqICMSItem) + "','" + EscaparSql(chave) + "','" + EscaparSql(VLDESCONTOItem) + "','" + EscaparSql(AliqPISItem) + "','" + EscaparSql(AliqCOFINSItem) + "','" + EscaparSql(NCMItem) + "','" + EscaparSql(VLBCPISItem) + "','" + EscaparSql(VLBCCOFINSItem) + "')");

                    // Terminal 6 follows the same sequence. The item row is now in dbPAF6, and
                    // this pause comes before the dbSIEM copy.
                    System.Threading.Thread.Sleep(500);
                    // DataMontada fills the Data column as quoted text, in the item rows and again
                    // in the headers. Both tables therefore receive the same date string for one
                    // call.
                    i = dbSIEM.Exec_SQL("INSERT into SAT_VENDEITEM (nCFe, cProd, xProd, CFOP, qCom, vItem, CSTICMS, " +
                        "CSTPIS, CSTCOFINS, vlICMS, vlPIS, vlCOFINS, vlPISST, vlCOFINSST, PDV, Data, VL_BC_ICMS, ALIQ_ICMS, CFeSAT, vlDesconto, ALIQ_PIS, ALIQ_COFINS, NCM, VL_BC_PIS, VL_BC_COFINS) " +
                        "VALUES ('" + EscaparSql(NumeroCFe) + "','" + EscaparSql(CodItem) + "','" + EscaparSql(DescricaoItem) + "','" + EscaparSql(CFOPItem) + "','" + EscaparSql(QntItem) + "','" + EscaparSql(TItem) + "','" + EscaparSql(CSTICMSItem) + "'," +
                        "'" + EscaparSql(CSTPISItem) + "','" + EscaparSql(CSTCOFINSItem) + "','" + EscaparSql(VlICMSItem) + "','" + EscaparSql(VlPISItem) + "','" + EscaparSql(VlCOFINSItem) + "','" + EscaparSql(VLPISSTItem) + "','" + EscaparSql(VLCOFINSSTItem) + "'," + PDVV + ",'" + EscaparSql(DataMontada) + "','" +
                        EscaparSql(VlBCICMSItem) + "','" + EscaparSql(AliqICMSItem) + "','" + EscaparSql(chave) + "','" + EscaparSql(VLDESCONTOItem) + "','" + EscaparSql(AliqPISItem) + "','" + EscaparSql(AliqCOFINSItem) + "','" + EscaparSql(NCMItem) + "','" + EscaparSql(VLBCPISItem) + "','" + EscaparSql(VLBCCOFINSItem) + "')");
                    yy = "";
                    i = "";
                    //SAT_PRINCIPAL
                    System.Threading.Thread.Sleep(500);
                    // The dbSIEM header for terminal 6 is written before dbPAF6 gets its own
                    // header, as in every branch.
                    yy = dbSIEM.Exec_SQL("INSERT into SAT_PRINCIPAL (Cupom, Data, CPF, SAT, Chave, CFeSAT) " +
                        "VALUES ('" + EscaparSql(NumeroCFe) + "','" + EscaparSql(DataMontada) + "','" + EscaparSql(CPF) + "','" + EscaparSql(EquipamentoSAT) + "','" + EscaparSql(CHAVE.Replace("CFe", "")) + "','" + EscaparSql(chave) + "')");
                    System.Threading.Thread.Sleep(500);
                    // This is the last insert for terminal 6. An exception here leaves dbPAF6 with
                    // the item row and no header.
                    i = dbPAF6.Exec_SQL("INSERT into SAT_PRINCIPAL (Cupom, Data, CPF, SAT, Chave, CFeSAT) " +
                        "VALUES ('" + EscaparSql(NumeroCFe) + "','" + EscaparSql(DataMontada) + "','" + EscaparSql(CPF) + "','" + EscaparSql(EquipamentoSAT) + "','" + EscaparSql(CHAVE.Replace("CFe", "")) + "','" + EscaparSql(chave) + "')");
                    #endregion
                }
                else if (PDV == "7")
                {
                    #region PDV7
                    //SAT_VENDEITEM
                    i = dbPAF7.Exec_SQL("INSERT into SAT_VENDEITEM (nCFe, cProd, xProd, CFOP, qCom, vItem, CSTICMS, " +
                        "CSTPIS, CSTCOFINS, vlICMS, vlPIS, vlCOFINS, vlPISST, vlCOFINSST, PDV, Data, VL_BC_ICMS, ALIQ_ICMS, CFeSAT, vlDesconto, ALIQ_PIS, ALIQ_COFINS, NCM, VL_BC_PIS, VL_BC_COFINS) " +
                        "VALUES ('" + EscaparSql(NumeroCFe) + "','" + EscaparSql(CodItem) + "','" + EscaparSql(DescricaoItem) + "','" + EscaparSql(CFOPItem) + "','" + EscaparSql(QntItem) + "','" + EscaparSql(TItem) + "','" + EscaparSql(CSTICMSItem) + "'," +
                        "'" + EscaparSql(CSTPISItem) + "','" + EscaparSql(CSTCOFINSItem) + "','" + EscaparSql(VlICMSItem) + "','" + EscaparSql(VlPISItem) + "','" + EscaparSql(VlCOFINSItem) + "','" + EscaparSql(VLPISSTItem) + "','" + EscaparSql(VLCOFINSSTItem) + "'," + PDVV + ",'" + EscaparSql(DataMontada) + "','" +
                        EscaparSql(VlBCICMSItem) + "','" + EscaparSql(AliqICMSItem) + "','" + EscaparSql(chave) + "','" + EscaparSql(VLDESCONTOItem) + "','" + EscaparSql(AliqPISItem) + "','" + EscaparSql(AliqCOFINSItem) + "','" + EscaparSql(NCMItem) + "','" + EscaparSql(VLBCPISItem) + "','" + EscaparSql(VLBCCOFINSItem) + "')");

                    // For terminal 7, this pause comes after the dbPAF7 item insert. If that first
                    // insert throws, control jumps to the catch before this line, and neither
                    // database receives anything from this call.
                    System.Threading.Thread.Sleep(500);
                    // The dbSIEM item copy for terminal 7 has PDVV equal to 7.
                    i = dbSIEM.Exec_SQL("INSERT into SAT_VENDEITEM (nCFe, cProd, xProd, CFOP, qCom, vItem, CSTICMS, " +
                        "CSTPIS, CSTCOFINS, vlICMS, vlPIS, vlCOFINS, vlPISST, vlCOFINSST, PDV, Data, VL_BC_ICMS, ALIQ_ICMS, CFeSAT, vlDesconto, ALIQ_PIS, ALIQ_COFINS, NCM, VL_BC_PIS, VL_BC_COFINS) " +
                        "VALUES ('" + EscaparSql(NumeroCFe) + "','" + EscaparSql(CodItem) + "','" + EscaparSql(DescricaoItem) + "','" + EscaparSql(CFOPItem) + "','" + EscaparSql(QntItem) + "','" + EscaparSql(TItem) + "','" + EscaparSql(CSTICMSItem) + "'," +
                        "'" + EscaparSql(CSTPISItem) + "','" + EscaparSql(CSTCOFINSItem) + "','" + EscaparSql(VlICMSItem) + "','" + EscaparSql(VlPISItem) + "','" + EscaparSql(VlCOFINSItem) + "','" + EscaparSql(VLPISSTItem) + "','" + EscaparSql(VLCOFINSSTItem) + "'," + PDVV + ",'" + EscaparSql(DataMontada) + "','" +
                        EscaparSql(VlBCICMSItem) + "','" + EscaparSql(AliqICMSItem) + "','" + EscaparSql(chave) + "','" + EscaparSql(VLDESCONTOItem) + "','" + EscaparSql(AliqPISItem) + "','" + EscaparSql(AliqCOFINSItem) + "','" + EscaparSql(NCMItem) + "','" + EscaparSql(VLBCPISItem) + "','" + EscaparSql(VLBCCOFINSItem) + "')");
                    yy = "";
                    i = "";
                    //SAT_PRINCIPAL
                    System.Threading.Thread.Sleep(500);
                    // The header goes to dbSIEM before dbPAF7. Chave stores the full stripped key,
                    // and CFeSAT stores only its six-character slice.
                    yy = dbSIEM.Exec_SQL("INSERT into SAT_PRINCIPAL (Cupom, Data, CPF, SAT, Chave, CFeSAT) " +
                        "VALUES ('" + EscaparSql(NumeroCFe) + "','" + EscaparSql(DataMontada) + "','" + EscaparSql(CPF) + "','" + EscaparSql(EquipamentoSAT) + "','" + EscaparSql(CHAVE.Replace("CFe", "")) + "','" + EscaparSql(chave) + "')");
                    System.Threading.Thread.Sleep(500);
                    // The dbPAF7 header completes the four writes for terminal 7.
                    i = dbPAF7.Exec_SQL("INSERT into SAT_PRINCIPAL (Cupom, Data, CPF, SAT, Chave, CFeSAT) " +
                        "VALUES ('" + EscaparSql(NumeroCFe) + "','" + EscaparSql(DataMontada) + "','" + EscaparSql(CPF) + "','" + EscaparSql(EquipamentoSAT) + "','" + EscaparSql(CHAVE.Replace("CFe", "")) + "','" + EscaparSql(chave) + "')");
                    #endregion
                }
                else if (PDV == "8")
                {
                    #region PDV8
                    //SAT_VENDEITEM
                    i = dbPAF8.Exec_SQL("INSERT into SAT_VENDEITEM (nCFe, cProd, xProd, CFOP, qCom, vItem, CSTICMS, " +
                        "CSTPIS, CSTCOFINS, vlICMS, vlPIS, vlCOFINS, vlPISST, vlCOFINSST, PDV, Data, VL_BC_ICMS, ALIQ_ICMS, CFeSAT, vlDesconto, ALIQ_PIS, ALIQ_COFINS, NCM, VL_BC_PIS, VL_BC_COFINS) " +
                        "VALUES ('" + EscaparSql(NumeroCFe) + "','" + EscaparSql(CodItem) + "','" + EscaparSql(DescricaoItem) + "','" + EscaparSql(CFOPItem) + "','" + EscaparSql(QntItem) + "','" + EscaparSql(TItem) + "','" + EscaparSql(CSTICMSItem) + "'," +
                        "'" + EscaparSql(CSTPISItem) + "','" + EscaparSql(CSTCOFINSItem) + "','" + EscaparSql(VlICMSItem) + "','" + EscaparSql(VlPISItem) + "','" + EscaparSql(VlCOFINSItem) + "','" + EscaparSql(VLPISSTItem) + "','" + EscaparSql(VLCOFINSSTItem) + "'," + PDVV + ",'" + EscaparSql(DataMontada) + "','" +
                        EscaparSql(VlBCICMSItem) + "','" + EscaparSql(AliqICMSItem) + "','" + EscaparSql(chave) + "','" + EscaparSql(VLDESCONTOItem) + "','" + EscaparSql(AliqPISItem) + "','" + EscaparSql(AliqCOFINSItem) + "','" + EscaparSql(NCMItem) + "','" + EscaparSql(VLBCPISItem) + "','" + EscaparSql(VLBCCOFINSItem) + "')");

                    // For terminal 8, the item row is in dbPAF8. If the dbSIEM insert that follows
                    // this pause throws, only dbPAF8 ends up with a row from this call.
                    System.Threading.Thread.Sleep(500);
                    // This is the same item statement for dbSIEM, with PDVV equal to 8.
                    i = dbSIEM.Exec_SQL("INSERT into SAT_VENDEITEM (nCFe, cProd, xProd, CFOP, qCom, vItem, CSTICMS, " +
                        "CSTPIS, CSTCOFINS, vlICMS, vlPIS, vlCOFINS, vlPISST, vlCOFINSST, PDV, Data, VL_BC_ICMS, ALIQ_ICMS, CFeSAT, vlDesconto, ALIQ_PIS, ALIQ_COFINS, NCM, VL_BC_PIS, VL_BC_COFINS) " +
                        "VALUES ('" + EscaparSql(NumeroCFe) + "','" + EscaparSql(CodItem) + "','" + EscaparSql(DescricaoItem) + "','" + EscaparSql(CFOPItem) + "','" + EscaparSql(QntItem) + "','" + EscaparSql(TItem) + "','" + EscaparSql(CSTICMSItem) + "'," +
                        "'" + EscaparSql(CSTPISItem) + "','" + EscaparSql(CSTCOFINSItem) + "','" + EscaparSql(VlICMSItem) + "','" + EscaparSql(VlPISItem) + "','" + EscaparSql(VlCOFINSItem) + "','" + EscaparSql(VLPISSTItem) + "','" + EscaparSql(VLCOFINSSTItem) + "'," + PDVV + ",'" + EscaparSql(DataMontada) + "','" +
                        EscaparSql(VlBCICMSItem) + "','" + EscaparSql(AliqICMSItem) + "','" + EscaparSql(chave) + "','" + EscaparSql(VLDESCONTOItem) + "','" + EscaparSql(AliqPISItem) + "','" + EscaparSql(AliqCOFINSItem) + "','" + EscaparSql(NCMItem) + "','" + EscaparSql(VLBCPISItem) + "','" + EscaparSql(VLBCCOFINSItem) + "')");
                    yy = "";
                    i = "";
                    //SAT_PRINCIPAL
                    System.Threading.Thread.Sleep(500);
                    // The dbSIEM header for terminal 8 uses the same Cupom, CFeSAT and key values
                    // as the item rows written just before.
                    yy = dbSIEM.Exec_SQL("INSERT into SAT_PRINCIPAL (Cupom, Data, CPF, SAT, Chave, CFeSAT) " +
                        "VALUES ('" + EscaparSql(NumeroCFe) + "','" + EscaparSql(DataMontada) + "','" + EscaparSql(CPF) + "','" + EscaparSql(EquipamentoSAT) + "','" + EscaparSql(CHAVE.Replace("CFe", "")) + "','" + EscaparSql(chave) + "')");
                    System.Threading.Thread.Sleep(500);
                    // The terminal 8 header is written to dbPAF8 last.
                    i = dbPAF8.Exec_SQL("INSERT into SAT_PRINCIPAL (Cupom, Data, CPF, SAT, Chave, CFeSAT) " +
                        "VALUES ('" + EscaparSql(NumeroCFe) + "','" + EscaparSql(DataMontada) + "','" + EscaparSql(CPF) + "','" + EscaparSql(EquipamentoSAT) + "','" + EscaparSql(CHAVE.Replace("CFe", "")) + "','" + EscaparSql(chave) + "')");
                    #endregion
                }
                else if (PDV == "9")
                {
                    #region PDV9
                    //SAT_VENDEITEM
                    i = dbPAF9.Exec_SQL("INSERT into SAT_VENDEITEM (nCFe, cProd, xProd, CFOP, qCom, vItem, CSTICMS, " +
                        "CSTPIS, CSTCOFINS, vlICMS, vlPIS, vlCOFINS, vlPISST, vlCOFINSST, PDV, Data, VL_BC_ICMS, ALIQ_ICMS, CFeSAT, vlDesconto, ALIQ_PIS, ALIQ_COFINS, NCM, VL_BC_PIS, VL_BC_COFINS) " +
                        "VALUES ('" + EscaparSql(NumeroCFe) + "','" + EscaparSql(CodItem) + "','" + EscaparSql(DescricaoItem) + "','" + EscaparSql(CFOPItem) + "','" + EscaparSql(QntItem) + "','" + EscaparSql(TItem) + "','" + EscaparSql(CSTICMSItem) + "'," +
                        "'" + EscaparSql(CSTPISItem) + "','" + EscaparSql(CSTCOFINSItem) + "','" + EscaparSql(VlICMSItem) + "','" + EscaparSql(VlPISItem) + "','" + EscaparSql(VlCOFINSItem) + "','" + EscaparSql(VLPISSTItem) + "','" + EscaparSql(VLCOFINSSTItem) + "'," + PDVV + ",'" + EscaparSql(DataMontada) + "','" +
                        EscaparSql(VlBCICMSItem) + "','" + EscaparSql(AliqICMSItem) + "','" + EscaparSql(chave) + "','" + EscaparSql(VLDESCONTOItem) + "','" + EscaparSql(AliqPISItem) + "','" + EscaparSql(AliqCOFINSItem) + "','" + EscaparSql(NCMItem) + "','" + EscaparSql(VLBCPISItem) + "','" + EscaparSql(VLBCCOFINSItem) + "')");

                    // For terminal 9, this pause follows the dbPAF9 item insert and precedes the
                    // dbSIEM copy.
                    System.Threading.Thread.Sleep(500);
                    // PDVV is 9 in this dbSIEM item row. All other values match the dbPAF9 row
                    // exactly.
                    i = dbSIEM.Exec_SQL("INSERT into SAT_VENDEITEM (nCFe, cProd, xProd, CFOP, qCom, vItem, CSTICMS, " +
                        "CSTPIS, CSTCOFINS, vlICMS, vlPIS, vlCOFINS, vlPISST, vlCOFINSST, PDV, Data, VL_BC_ICMS, ALIQ_ICMS, CFeSAT, vlDesconto, ALIQ_PIS, ALIQ_COFINS, NCM, VL_BC_PIS, VL_BC_COFINS) " +
                        "VALUES ('" + EscaparSql(NumeroCFe) + "','" + EscaparSql(CodItem) + "','" + EscaparSql(DescricaoItem) + "','" + EscaparSql(CFOPItem) + "','" + EscaparSql(QntItem) + "','" + EscaparSql(TItem) + "','" + EscaparSql(CSTICMSItem) + "'," +
                        "'" + EscaparSql(CSTPISItem) + "','" + EscaparSql(CSTCOFINSItem) + "','" + EscaparSql(VlICMSItem) + "','" + EscaparSql(VlPISItem) + "','" + EscaparSql(VlCOFINSItem) + "','" + EscaparSql(VLPISSTItem) + "','" + EscaparSql(VLCOFINSSTItem) + "'," + PDVV + ",'" + EscaparSql(DataMontada) + "','" +
                        EscaparSql(VlBCICMSItem) + "','" + EscaparSql(AliqICMSItem) + "','" + EscaparSql(chave) + "','" + EscaparSql(VLDESCONTOItem) + "','" + EscaparSql(AliqPISItem) + "','" + EscaparSql(AliqCOFINSItem) + "','" + EscaparSql(NCMItem) + "','" + EscaparSql(VLBCPISItem) + "','" + EscaparSql(VLBCCOFINSItem) + "')");
                    yy = "";
                    i = "";
                    //SAT_PRINCIPAL
                    System.Threading.Thread.Sleep(500);
                    // The header goes to dbSIEM first. After this line succeeds, dbSIEM holds both
                    // rows for the call, and dbPAF9 still lacks its header.
                    yy = dbSIEM.Exec_SQL("INSERT into SAT_PRINCIPAL (Cupom, Data, CPF, SAT, Chave, CFeSAT) " +
                        "VALUES ('" + EscaparSql(NumeroCFe) + "','" + EscaparSql(DataMontada) + "','" + EscaparSql(CPF) + "','" + EscaparSql(EquipamentoSAT) + "','" + EscaparSql(CHAVE.Replace("CFe", "")) + "','" + EscaparSql(chave) + "')");
                    System.Threading.Thread.Sleep(500);
                    // The last write for terminal 9. If it throws, the state is exactly as
                    // described above: dbSIEM is complete and dbPAF9 has only the item row.
                    i = dbPAF9.Exec_SQL("INSERT into SAT_PRINCIPAL (Cupom, Data, CPF, SAT, Chave, CFeSAT) " +
                        "VALUES ('" + EscaparSql(NumeroCFe) + "','" + EscaparSql(DataMontada) + "','" + EscaparSql(CPF) + "','" + EscaparSql(EquipamentoSAT) + "','" + EscaparSql(CHAVE.Replace("CFe", "")) + "','" + EscaparSql(chave) + "')");
                    #endregion
                }
                else if (PDV == "10")
                {
                    #region PDV10
                    //SAT_VENDEITEM
                    i = dbPAF10.Exec_SQL("INSERT into SAT_VENDEITEM (nCFe, cProd, xProd, CFOP, qCom, vItem, CSTICMS, " +
                        "CSTPIS, CSTCOFINS, vlICMS, vlPIS, vlCOFINS, vlPISST, vlCOFINSST, PDV, Data, VL_BC_ICMS, ALIQ_ICMS, CFeSAT, vlDesconto, ALIQ_PIS, ALIQ_COFINS, NCM, VL_BC_PIS, VL_BC_COFINS) " +
                        "VALUES ('" + EscaparSql(NumeroCFe) + "','" + EscaparSql(CodItem) + "','" + EscaparSql(DescricaoItem) + "','" + EscaparSql(CFOPItem) + "','" + EscaparSql(QntItem) + "','" + EscaparSql(TItem) + "','" + EscaparSql(CSTICMSItem) + "'," +
                        "'" + EscaparSql(CSTPISItem) + "','" + EscaparSql(CSTCOFINSItem) + "','" + EscaparSql(VlICMSItem) + "','" + EscaparSql(VlPISItem) + "','" + EscaparSql(VlCOFINSItem) + "','" + EscaparSql(VLPISSTItem) + "','" + EscaparSql(VLCOFINSSTItem) + "'," + PDVV + ",'" + EscaparSql(DataMontada) + "','" +
                        EscaparSql(VlBCICMSItem) + "','" + EscaparSql(AliqICMSItem) + "','" + EscaparSql(chave) + "','" + EscaparSql(VLDESCONTOItem) + "','" + EscaparSql(AliqPISItem) + "','" + EscaparSql(AliqCOFINSItem) + "','" + EscaparSql(NCMItem) + "','" + EscaparSql(VLBCPISItem) + "','" + EscaparSql(VLBCCOFINSItem) + "')");

                    // Terminal 10 is the highest number with a branch. For it, this pause follows
                    // the dbPAF10 item insert.
                    System.Threading.Thread.Sleep(500);
                    // PDVV is 10 here, the two-digit case. It is still written unquoted, so the
                    // integer literal is 10.
                    i = dbSIEM.Exec_SQL("INSERT into SAT_VENDEITEM (nCFe, cProd, xProd, CFOP, qCom, vItem, CSTICMS, " +
                        "CSTPIS, CSTCOFINS, vlICMS, vlPIS, vlCOFINS, vlPISST, vlCOFINSST, PDV, Data, VL_BC_ICMS, ALIQ_ICMS, CFeSAT, vlDesconto, ALIQ_PIS, ALIQ_COFINS, NCM, VL_BC_PIS, VL_BC_COFINS) " +
                        "VALUES ('" + EscaparSql(NumeroCFe) + "','" + EscaparSql(CodItem) + "','" + EscaparSql(DescricaoItem) + "','" + EscaparSql(CFOPItem) + "','" + EscaparSql(QntItem) + "','" + EscaparSql(TItem) + "','" + EscaparSql(CSTICMSItem) + "'," +
                        "'" + EscaparSql(CSTPISItem) + "','" + EscaparSql(CSTCOFINSItem) + "','" + EscaparSql(VlICMSItem) + "','" + EscaparSql(VlPISItem) + "','" + EscaparSql(VlCOFINSItem) + "','" + EscaparSql(VLPISSTItem) + "','" + EscaparSql(VLCOFINSSTItem) + "'," + PDVV + ",'" + EscaparSql(DataMontada) + "','" +
                        EscaparSql(VlBCICMSItem) + "','" + EscaparSql(AliqICMSItem) + "','" + EscaparSql(chave) + "','" + EscaparSql(VLDESCONTOItem) + "','" + EscaparSql(AliqPISItem) + "','" + EscaparSql(AliqCOFINSItem) + "','" + EscaparSql(NCMItem) + "','" + EscaparSql(VLBCPISItem) + "','" + EscaparSql(VLBCCOFINSItem) + "')");
                    yy = "";
                    i = "";
                    //SAT_PRINCIPAL
                    System.Threading.Thread.Sleep(500);
                    // The dbSIEM header for terminal 10 is written with the same values and order
                    // as in the other branches.
                    yy = dbSIEM.Exec_SQL("INSERT into SAT_PRINCIPAL (Cupom, Data, CPF, SAT, Chave, CFeSAT) " +
                        "VALUES ('" + EscaparSql(NumeroCFe) + "','" + EscaparSql(DataMontada) + "','" + EscaparSql(CPF) + "','" + EscaparSql(EquipamentoSAT) + "','" + EscaparSql(CHAVE.Replace("CFe", "")) + "','" + EscaparSql(chave) + "')");
                    System.Threading.Thread.Sleep(500);
                    // The final dbPAF10 header write. Any PDV past "10" never reaches a branch and
                    // writes nothing.
                    i = dbPAF10.Exec_SQL("INSERT into SAT_PRINCIPAL (Cupom, Data, CPF, SAT, Chave, CFeSAT) " +
                        "VALUES ('" + EscaparSql(NumeroCFe) + "','" + EscaparSql(DataMontada) + "','" + EscaparSql(CPF) + "','" + EscaparSql(EquipamentoSAT) + "','" + EscaparSql(CHAVE.Replace("CFe", "")) + "','" + EscaparSql(chave) + "')");
                    #endregion
                }
            }
            catch (Exception e)
            {
                // The message shows the PDV string as received and the exception's Message text.
                // The exception is not rethrown, so once the box is closed the method returns
                // normally to its caller.
                MessageBox.Show("Erro ao gravar dados do SAT no PDV " + PDV + ": " + e.Message);
            }
        }

        /// <summary>
        /// Prepares any value for use inside a single-quoted SQL literal. Null becomes an empty
        /// string, and anything else is converted with ToString, with each single quote doubled.
        /// Example: "PÃO D'ÁGUA" becomes "PÃO D''ÁGUA", which the database reads back between the
        /// surrounding quotes as the original text. No character other than the single quote is
        /// changed.
        /// </summary>
        private static string EscaparSql(object valor)
        {
            // The null check comes first because calling ToString on null would throw. With it, a
            // null field is written as the empty literal '' in the INSERT.
            return valor == null ? "" : valor.ToString().Replace("'", "''");
        }
        #endregion
        #endregion




    }
}
