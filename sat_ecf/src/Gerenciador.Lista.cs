/*
 * Lists the ECF_ABRECUPOM records of one PDV for the selected date period in the dgVendas grid,
 * and colours each row by its SAT status. Lista first reads the selected dates through
 * RecuperaDataSelecionada and rejects a reversed period. It then turns the shared vlClick field
 * into an optional status filter, picks one of ten database objects (dbPAF1 to dbPAF10) by the PDV
 * number, and picks one of three query shapes from checkBox1 and AutoTCP. Next it binds the first
 * result table to the grid and asks VerificaTipo for each row's status, which sets the row colour
 * and the authorized and cancelled counts. Finally it resets vlClick to 0, so a status filter
 * applies to one listing only.
 */
using System;
using System.Windows.Forms;
using System.Data;
using AcessoDados;
using Newtonsoft.Json;
using System.Data.Odbc;
using System.Net.Sockets;
using System.Drawing;

namespace sat_ecf
{
    public partial class Gerenciador : Form
    {
        /// <summary>
        /// Fills dgVendas, lblAutorizadas and lblCanceladas for the PDV given, and clears vlClick.
        /// It returns nothing and reports a reversed period only through a message box. Only PDV
        /// values 1 through 10 have a branch. Any other value skips every query and goes straight
        /// to binding ds.Tables[0].
        /// </summary>
        private void Lista(long PDV)
        {
            // Runs before the range check and the queries, which read the two dates and the day,
            // month and year fields used in the SQL.
            RecuperaDataSelecionada();

            // This empty DataSet is replaced by the result of Get_DS in every PDV branch. It
            // survives unchanged only when PDV matches none of the ten branches.
            DataSet ds = new DataSet();

            // These count the rows VerificaTipo reports as Autorizado and as Cancelado. They are
            // set to 0 just before the colouring loop and are shown in the two labels at the end.
            int AutSAT, CanSAT;

            // The test is strict, so equal start and end dates pass and list a single day. The two
            // dates come from RecuperaDataSelecionada, called just above, so reordering these
            // steps would compare values left over from the previous call.
            if (datainicialMontada > datafinalMontada)
            {
                // Shows the error and stops before any query. The grid and labels keep the
                // previous listing, and vlClick keeps its value, because the reset at the end is
                // never reached.
                MessageBox.Show("Periodo incorreto", "ERRO", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The fragment is appended inside the outer parentheses of each WHERE clause, just
            // before the closing ")". Any new fragment must therefore start with " AND" and keep
            // its own parentheses balanced, or every query breaks. An empty fragment leaves the
            // WHERE clause exactly as written in the query text.
            string FILTROESTADO = "";

            if (vlClick == 1)
            {
                // With vlClick 1, a row is kept only when the authorized ERRO text contains
                // "Emitido com sucesso" anywhere, because % sits on both sides. The cancelled ERRO
                // must also be null or empty. Both are accepted because the LEFT JOIN gives null
                // when no SAT_CUPOMCANCELADO row exists, while a stored empty string is a
                // different value.
                FILTROESTADO = " AND (((SAT_CUPOMAUTORIZADO.ERRO) Like '%Emitido com sucesso%') AND (((SAT_CUPOMCANCELADO.ERRO) Is Null) OR ((SAT_CUPOMCANCELADO.ERRO)='')))";
            }
            else if (vlClick == 2)
            {
                // With vlClick 2, only rows whose cancelled ERRO contains the phrase are kept. The
                // pattern has a space before "cancelado", so some character must precede the word.
                // A text that begins directly with "cancelado com sucesso" does not match.
                FILTROESTADO = " AND ((SAT_CUPOMCANCELADO.ERRO) Like '% cancelado com sucesso%')";
            }
            else
            {
                // Any other vlClick value, including the 0 set at the end of each listing, adds no
                // condition, so rows of every status are listed.
                FILTROESTADO = "";
            }


            // Each PDV number uses its own database object, dbPAF1 to dbPAF10. Apart from that
            // object, the ten branches send the same three query texts, so a change to a query
            // must be repeated in all ten branches to keep the PDVs consistent.
            if (PDV == 1)
            {
                // When checkBox1 is checked, the listing is narrowed to records that have no
                // authorized CHAVE, and AutoTCP then decides how ECF_FECHACUPOM is used. When it
                // is unchecked, records with a positive authorized total are listed instead.
                if (checkBox1.Checked)
                {
                    // With AutoTCP 0, ECF_FECHACUPOM stays a LEFT JOIN and BLOCK_ENVIO must be
                    // True. Any other AutoTCP value uses the INNER JOIN query below, which does
                    // not test BLOCK_ENVIO.
                    if (AutoTCP == 0)
                    {
                        // All three queries join ECF_ABRECUPOM to the authorized, closing and
                        // cancelled tables on NUMEROCUPOM and return the same eleven columns in
                        // the same order, which the colouring loop and the hidden column rely on.
                        // Here a row needs a null authorized CHAVE, which also covers records with
                        // no authorized row at all, and BLOCK_ENVIO True. A record with no
                        // ECF_FECHACUPOM row gets a null BLOCK_ENVIO, which fails the test, so it
                        // drops out despite the LEFT JOIN.
                        ds = dbPAF1.Get_DS(@"SELECT ECF_ABRECUPOM.NUMEROCUPOM, ECF_ABRECUPOM.DataCupom, SAT_CUPOMAUTORIZADO.VLTOTAL, SAT_CUPOMAUTORIZADO.CHAVE, SAT_CUPOMAUTORIZADO.ERRO, SAT_CUPOMCANCELADO.ERRO, SAT_CUPOMAUTORIZADO.ARQ_ASSINADO, SAT_CUPOMCANCELADO.ARQ_ASSINADO, ECF_FECHACUPOM.BLOCK_ENVIO, SAT_CUPOMAUTORIZADO.CAMINHO, SAT_CUPOMCANCELADO.CHAVE FROM ((ECF_ABRECUPOM LEFT JOIN SAT_CUPOMAUTORIZADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMAUTORIZADO.NUMEROCUPOM) LEFT JOIN ECF_FECHACUPOM ON ECF_ABRECUPOM.NUMEROCUPOM = ECF_FECHACUPOM.NUMEROCUPOM) LEFT JOIN SAT_CUPOMCANCELADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMCANCELADO.NUMEROCUPOM WHERE (((ECF_ABRECUPOM.DataCupom)>=#" + mesInicial + "/" + diaInicial + "/" + anoInicial + "# And (ECF_ABRECUPOM.DataCupom)<=#" + mesFinal + "/" + diaFinal + "/" + anoFinal + "#) AND ((SAT_CUPOMAUTORIZADO.CHAVE) Is Null) AND ((ECF_FECHACUPOM.BLOCK_ENVIO)=True) " + FILTROESTADO + ") ORDER BY ECF_ABRECUPOM.NUMEROCUPOM DESC;");
                    }
                    else
                    {
                        // The INNER JOIN keeps only records that have an ECF_FECHACUPOM row, and
                        // BLOCK_ENVIO is not tested, so closed records with any BLOCK_ENVIO value
                        // and no authorized CHAVE are listed. This text also has no space after
                        // FROM and WHERE, while the AutoTCP 0 text has one.
                        ds = dbPAF1.Get_DS(@"SELECT ECF_ABRECUPOM.NUMEROCUPOM, ECF_ABRECUPOM.DataCupom, SAT_CUPOMAUTORIZADO.VLTOTAL, SAT_CUPOMAUTORIZADO.CHAVE, SAT_CUPOMAUTORIZADO.ERRO, SAT_CUPOMCANCELADO.ERRO, SAT_CUPOMAUTORIZADO.ARQ_ASSINADO, SAT_CUPOMCANCELADO.ARQ_ASSINADO, ECF_FECHACUPOM.BLOCK_ENVIO, SAT_CUPOMAUTORIZADO.CAMINHO, SAT_CUPOMCANCELADO.CHAVE FROM((ECF_ABRECUPOM LEFT JOIN SAT_CUPOMAUTORIZADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMAUTORIZADO.NUMEROCUPOM) INNER JOIN ECF_FECHACUPOM ON ECF_ABRECUPOM.NUMEROCUPOM = ECF_FECHACUPOM.NUMEROCUPOM) LEFT JOIN SAT_CUPOMCANCELADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMCANCELADO.NUMEROCUPOM WHERE(((ECF_ABRECUPOM.DataCupom) >=#" + mesInicial + "/" + diaInicial + "/" + anoInicial + "# And (ECF_ABRECUPOM.DataCupom)<=#" + mesFinal + "/" + diaFinal + "/" + anoFinal + "#) AND ((SAT_CUPOMAUTORIZADO.CHAVE) Is Null) " + FILTROESTADO + ") ORDER BY ECF_ABRECUPOM.NUMEROCUPOM DESC;");

                    }


                }
                else
                {
                    // SAT_CUPOMAUTORIZADO is LEFT JOINed, so a record without an authorized row
                    // has a null VLTOTAL. A null never passes >0, so this listing only shows
                    // records with an authorized row whose total is above zero. Records with a
                    // zero total are left out too.
                    ds = dbPAF1.Get_DS(@"SELECT ECF_ABRECUPOM.NUMEROCUPOM, ECF_ABRECUPOM.DataCupom, SAT_CUPOMAUTORIZADO.VLTOTAL, SAT_CUPOMAUTORIZADO.CHAVE, SAT_CUPOMAUTORIZADO.ERRO, SAT_CUPOMCANCELADO.ERRO, SAT_CUPOMAUTORIZADO.ARQ_ASSINADO, SAT_CUPOMCANCELADO.ARQ_ASSINADO, ECF_FECHACUPOM.BLOCK_ENVIO, SAT_CUPOMAUTORIZADO.CAMINHO, SAT_CUPOMCANCELADO.CHAVE FROM ((ECF_ABRECUPOM LEFT JOIN SAT_CUPOMAUTORIZADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMAUTORIZADO.NUMEROCUPOM) LEFT JOIN ECF_FECHACUPOM ON ECF_ABRECUPOM.NUMEROCUPOM = ECF_FECHACUPOM.NUMEROCUPOM) LEFT JOIN SAT_CUPOMCANCELADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMCANCELADO.NUMEROCUPOM WHERE (((ECF_ABRECUPOM.DataCupom)>=#" + mesInicial + "/" + diaInicial + "/" + anoInicial + "# And (ECF_ABRECUPOM.DataCupom)<=#" + mesFinal + "/" + diaFinal + "/" + anoFinal + "#) AND ((SAT_CUPOMAUTORIZADO.VLTOTAL)>0) " + FILTROESTADO + ") ORDER BY ECF_ABRECUPOM.NUMEROCUPOM DESC;");
                }
            }
            else if (PDV == 2)
            {
                // PDV 2 uses the same three query shapes against dbPAF2, chosen by the same
                // checkBox1 test.
                if (checkBox1.Checked)
                {

                    // Same AutoTCP choice as in PDV 1: 0 keeps the LEFT JOIN with the BLOCK_ENVIO
                    // test, and any other value switches to the INNER JOIN.
                    if (AutoTCP == 0)
                    {
                        // The date parts go between # signs as month, day and year, in that order.
                        // For example, day 4 of month 11 becomes "#11/4/" followed by the year.
                        // Swapping mesInicial and diaInicial would be read as month 4, day 11, so
                        // the order of concatenation matters.
                        ds = dbPAF2.Get_DS(@"SELECT ECF_ABRECUPOM.NUMEROCUPOM, ECF_ABRECUPOM.DataCupom, SAT_CUPOMAUTORIZADO.VLTOTAL, SAT_CUPOMAUTORIZADO.CHAVE, SAT_CUPOMAUTORIZADO.ERRO, SAT_CUPOMCANCELADO.ERRO, SAT_CUPOMAUTORIZADO.ARQ_ASSINADO, SAT_CUPOMCANCELADO.ARQ_ASSINADO, ECF_FECHACUPOM.BLOCK_ENVIO, SAT_CUPOMAUTORIZADO.CAMINHO, SAT_CUPOMCANCELADO.CHAVE FROM ((ECF_ABRECUPOM LEFT JOIN SAT_CUPOMAUTORIZADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMAUTORIZADO.NUMEROCUPOM) LEFT JOIN ECF_FECHACUPOM ON ECF_ABRECUPOM.NUMEROCUPOM = ECF_FECHACUPOM.NUMEROCUPOM) LEFT JOIN SAT_CUPOMCANCELADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMCANCELADO.NUMEROCUPOM WHERE (((ECF_ABRECUPOM.DataCupom)>=#" + mesInicial + "/" + diaInicial + "/" + anoInicial + "# And (ECF_ABRECUPOM.DataCupom)<=#" + mesFinal + "/" + diaFinal + "/" + anoFinal + "#) AND ((SAT_CUPOMAUTORIZADO.CHAVE) Is Null) AND ((ECF_FECHACUPOM.BLOCK_ENVIO)=True) " + FILTROESTADO + ") ORDER BY ECF_ABRECUPOM.NUMEROCUPOM DESC;");
                    }
                    else
                    {
                        // The start and end dates are both inclusive (>= and <=). If DataCupom
                        // holds a time of day, a value later than midnight on the end date
                        // compares greater than the end literal and is excluded.
                        ds = dbPAF2.Get_DS(@"SELECT ECF_ABRECUPOM.NUMEROCUPOM, ECF_ABRECUPOM.DataCupom, SAT_CUPOMAUTORIZADO.VLTOTAL, SAT_CUPOMAUTORIZADO.CHAVE, SAT_CUPOMAUTORIZADO.ERRO, SAT_CUPOMCANCELADO.ERRO, SAT_CUPOMAUTORIZADO.ARQ_ASSINADO, SAT_CUPOMCANCELADO.ARQ_ASSINADO, ECF_FECHACUPOM.BLOCK_ENVIO, SAT_CUPOMAUTORIZADO.CAMINHO, SAT_CUPOMCANCELADO.CHAVE FROM((ECF_ABRECUPOM LEFT JOIN SAT_CUPOMAUTORIZADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMAUTORIZADO.NUMEROCUPOM) INNER JOIN ECF_FECHACUPOM ON ECF_ABRECUPOM.NUMEROCUPOM = ECF_FECHACUPOM.NUMEROCUPOM) LEFT JOIN SAT_CUPOMCANCELADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMCANCELADO.NUMEROCUPOM WHERE(((ECF_ABRECUPOM.DataCupom) >=#" + mesInicial + "/" + diaInicial + "/" + anoInicial + "# And (ECF_ABRECUPOM.DataCupom)<=#" + mesFinal + "/" + diaFinal + "/" + anoFinal + "#) AND ((SAT_CUPOMAUTORIZADO.CHAVE) Is Null) " + FILTROESTADO + ") ORDER BY ECF_ABRECUPOM.NUMEROCUPOM DESC;");

                    }


                }
                else
                {
                    // ORDER BY NUMEROCUPOM DESC puts the highest number in the first grid row. The
                    // colouring loop then walks the rows in that same order.
                    ds = dbPAF2.Get_DS(@"SELECT ECF_ABRECUPOM.NUMEROCUPOM, ECF_ABRECUPOM.DataCupom, SAT_CUPOMAUTORIZADO.VLTOTAL, SAT_CUPOMAUTORIZADO.CHAVE, SAT_CUPOMAUTORIZADO.ERRO, SAT_CUPOMCANCELADO.ERRO, SAT_CUPOMAUTORIZADO.ARQ_ASSINADO, SAT_CUPOMCANCELADO.ARQ_ASSINADO, ECF_FECHACUPOM.BLOCK_ENVIO, SAT_CUPOMAUTORIZADO.CAMINHO, SAT_CUPOMCANCELADO.CHAVE FROM ((ECF_ABRECUPOM LEFT JOIN SAT_CUPOMAUTORIZADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMAUTORIZADO.NUMEROCUPOM) LEFT JOIN ECF_FECHACUPOM ON ECF_ABRECUPOM.NUMEROCUPOM = ECF_FECHACUPOM.NUMEROCUPOM) LEFT JOIN SAT_CUPOMCANCELADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMCANCELADO.NUMEROCUPOM WHERE (((ECF_ABRECUPOM.DataCupom)>=#" + mesInicial + "/" + diaInicial + "/" + anoInicial + "# And (ECF_ABRECUPOM.DataCupom)<=#" + mesFinal + "/" + diaFinal + "/" + anoFinal + "#) AND ((SAT_CUPOMAUTORIZADO.VLTOTAL)>0) " + FILTROESTADO + ") ORDER BY ECF_ABRECUPOM.NUMEROCUPOM DESC;");

                }
            }
            else if (PDV == 3)
            {
                // PDV 3 follows the same pattern with dbPAF3. Only the database object differs
                // from the other branches.
                if (checkBox1.Checked)
                {
                    if (AutoTCP == 0)
                    {
                        ds = dbPAF3.Get_DS(@"SELECT ECF_ABRECUPOM.NUMEROCUPOM, ECF_ABRECUPOM.DataCupom, SAT_CUPOMAUTORIZADO.VLTOTAL, SAT_CUPOMAUTORIZADO.CHAVE, SAT_CUPOMAUTORIZADO.ERRO, SAT_CUPOMCANCELADO.ERRO, SAT_CUPOMAUTORIZADO.ARQ_ASSINADO, SAT_CUPOMCANCELADO.ARQ_ASSINADO, ECF_FECHACUPOM.BLOCK_ENVIO, SAT_CUPOMAUTORIZADO.CAMINHO, SAT_CUPOMCANCELADO.CHAVE FROM ((ECF_ABRECUPOM LEFT JOIN SAT_CUPOMAUTORIZADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMAUTORIZADO.NUMEROCUPOM) LEFT JOIN ECF_FECHACUPOM ON ECF_ABRECUPOM.NUMEROCUPOM = ECF_FECHACUPOM.NUMEROCUPOM) LEFT JOIN SAT_CUPOMCANCELADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMCANCELADO.NUMEROCUPOM WHERE (((ECF_ABRECUPOM.DataCupom)>=#" + mesInicial + "/" + diaInicial + "/" + anoInicial + "# And (ECF_ABRECUPOM.DataCupom)<=#" + mesFinal + "/" + diaFinal + "/" + anoFinal + "#) AND ((SAT_CUPOMAUTORIZADO.CHAVE) Is Null) AND ((ECF_FECHACUPOM.BLOCK_ENVIO)=True) " + FILTROESTADO + ") ORDER BY ECF_ABRECUPOM.NUMEROCUPOM DESC;");
                    }
                    else
                    {
                        // FILTROESTADO is concatenated at the same place as in the other shapes.
                        // For example, with vlClick 2 the clause ends with "... Is Null)  AND
                        // ((SAT_CUPOMCANCELADO.ERRO) Like '% cancelado com sucesso%')) ORDER BY",
                        // so the final ")" still closes the outer group.
                        ds = dbPAF3.Get_DS(@"SELECT ECF_ABRECUPOM.NUMEROCUPOM, ECF_ABRECUPOM.DataCupom, SAT_CUPOMAUTORIZADO.VLTOTAL, SAT_CUPOMAUTORIZADO.CHAVE, SAT_CUPOMAUTORIZADO.ERRO, SAT_CUPOMCANCELADO.ERRO, SAT_CUPOMAUTORIZADO.ARQ_ASSINADO, SAT_CUPOMCANCELADO.ARQ_ASSINADO, ECF_FECHACUPOM.BLOCK_ENVIO, SAT_CUPOMAUTORIZADO.CAMINHO, SAT_CUPOMCANCELADO.CHAVE FROM((ECF_ABRECUPOM LEFT JOIN SAT_CUPOMAUTORIZADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMAUTORIZADO.NUMEROCUPOM) INNER JOIN ECF_FECHACUPOM ON ECF_ABRECUPOM.NUMEROCUPOM = ECF_FECHACUPOM.NUMEROCUPOM) LEFT JOIN SAT_CUPOMCANCELADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMCANCELADO.NUMEROCUPOM WHERE(((ECF_ABRECUPOM.DataCupom) >=#" + mesInicial + "/" + diaInicial + "/" + anoInicial + "# And (ECF_ABRECUPOM.DataCupom)<=#" + mesFinal + "/" + diaFinal + "/" + anoFinal + "#) AND ((SAT_CUPOMAUTORIZADO.CHAVE) Is Null) " + FILTROESTADO + ") ORDER BY ECF_ABRECUPOM.NUMEROCUPOM DESC;");

                    }


                }
                else
                {
                    ds = dbPAF3.Get_DS(@"SELECT ECF_ABRECUPOM.NUMEROCUPOM, ECF_ABRECUPOM.DataCupom, SAT_CUPOMAUTORIZADO.VLTOTAL, SAT_CUPOMAUTORIZADO.CHAVE, SAT_CUPOMAUTORIZADO.ERRO, SAT_CUPOMCANCELADO.ERRO, SAT_CUPOMAUTORIZADO.ARQ_ASSINADO, SAT_CUPOMCANCELADO.ARQ_ASSINADO, ECF_FECHACUPOM.BLOCK_ENVIO, SAT_CUPOMAUTORIZADO.CAMINHO, SAT_CUPOMCANCELADO.CHAVE FROM ((ECF_ABRECUPOM LEFT JOIN SAT_CUPOMAUTORIZADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMAUTORIZADO.NUMEROCUPOM) LEFT JOIN ECF_FECHACUPOM ON ECF_ABRECUPOM.NUMEROCUPOM = ECF_FECHACUPOM.NUMEROCUPOM) LEFT JOIN SAT_CUPOMCANCELADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMCANCELADO.NUMEROCUPOM WHERE (((ECF_ABRECUPOM.DataCupom)>=#" + mesInicial + "/" + diaInicial + "/" + anoInicial + "# And (ECF_ABRECUPOM.DataCupom)<=#" + mesFinal + "/" + diaFinal + "/" + anoFinal + "#) AND ((SAT_CUPOMAUTORIZADO.VLTOTAL)>0) " + FILTROESTADO + ") ORDER BY ECF_ABRECUPOM.NUMEROCUPOM DESC;");
                }
            }
            else if (PDV == 4)
            {
                // PDV 4 queries dbPAF4 with the same checkBox1 and AutoTCP choices.
                if (checkBox1.Checked)
                {
                    if (AutoTCP == 0)
                    {
                        ds = dbPAF4.Get_DS(@"SELECT ECF_ABRECUPOM.NUMEROCUPOM, ECF_ABRECUPOM.DataCupom, SAT_CUPOMAUTORIZADO.VLTOTAL, SAT_CUPOMAUTORIZADO.CHAVE, SAT_CUPOMAUTORIZADO.ERRO, SAT_CUPOMCANCELADO.ERRO, SAT_CUPOMAUTORIZADO.ARQ_ASSINADO, SAT_CUPOMCANCELADO.ARQ_ASSINADO, ECF_FECHACUPOM.BLOCK_ENVIO, SAT_CUPOMAUTORIZADO.CAMINHO, SAT_CUPOMCANCELADO.CHAVE FROM ((ECF_ABRECUPOM LEFT JOIN SAT_CUPOMAUTORIZADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMAUTORIZADO.NUMEROCUPOM) LEFT JOIN ECF_FECHACUPOM ON ECF_ABRECUPOM.NUMEROCUPOM = ECF_FECHACUPOM.NUMEROCUPOM) LEFT JOIN SAT_CUPOMCANCELADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMCANCELADO.NUMEROCUPOM WHERE (((ECF_ABRECUPOM.DataCupom)>=#" + mesInicial + "/" + diaInicial + "/" + anoInicial + "# And (ECF_ABRECUPOM.DataCupom)<=#" + mesFinal + "/" + diaFinal + "/" + anoFinal + "#) AND ((SAT_CUPOMAUTORIZADO.CHAVE) Is Null) AND ((ECF_FECHACUPOM.BLOCK_ENVIO)=True) " + FILTROESTADO + ") ORDER BY ECF_ABRECUPOM.NUMEROCUPOM DESC;");
                    }
                    else
                    {
                        ds = dbPAF4.Get_DS(@"SELECT ECF_ABRECUPOM.NUMEROCUPOM, ECF_ABRECUPOM.DataCupom, SAT_CUPOMAUTORIZADO.VLTOTAL, SAT_CUPOMAUTORIZADO.CHAVE, SAT_CUPOMAUTORIZADO.ERRO, SAT_CUPOMCANCELADO.ERRO, SAT_CUPOMAUTORIZADO.ARQ_ASSINADO, SAT_CUPOMCANCELADO.ARQ_ASSINADO, ECF_FECHACUPOM.BLOCK_ENVIO, SAT_CUPOMAUTORIZADO.CAMINHO, SAT_CUPOMCANCELADO.CHAVE FROM((ECF_ABRECUPOM LEFT JOIN SAT_CUPOMAUTORIZADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMAUTORIZADO.NUMEROCUPOM) INNER JOIN ECF_FECHACUPOM ON ECF_ABRECUPOM.NUMEROCUPOM = ECF_FECHACUPOM.NUMEROCUPOM) LEFT JOIN SAT_CUPOMCANCELADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMCANCELADO.NUMEROCUPOM WHERE(((ECF_ABRECUPOM.DataCupom) >=#" + mesInicial + "/" + diaInicial + "/" + anoInicial + "# And (ECF_ABRECUPOM.DataCupom)<=#" + mesFinal + "/" + diaFinal + "/" + anoFinal + "#) AND ((SAT_CUPOMAUTORIZADO.CHAVE) Is Null) " + FILTROESTADO + ") ORDER BY ECF_ABRECUPOM.NUMEROCUPOM DESC;");

                    }


                }
                else
                {
                    // The date values are concatenated straight into the SQL text, so their string
                    // form must be plain numbers for the literal to parse.
                    ds = dbPAF4.Get_DS(@"SELECT ECF_ABRECUPOM.NUMEROCUPOM, ECF_ABRECUPOM.DataCupom, SAT_CUPOMAUTORIZADO.VLTOTAL, SAT_CUPOMAUTORIZADO.CHAVE, SAT_CUPOMAUTORIZADO.ERRO, SAT_CUPOMCANCELADO.ERRO, SAT_CUPOMAUTORIZADO.ARQ_ASSINADO, SAT_CUPOMCANCELADO.ARQ_ASSINADO, ECF_FECHACUPOM.BLOCK_ENVIO, SAT_CUPOMAUTORIZADO.CAMINHO, SAT_CUPOMCANCELADO.CHAVE FROM ((ECF_ABRECUPOM LEFT JOIN SAT_CUPOMAUTORIZADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMAUTORIZADO.NUMEROCUPOM) LEFT JOIN ECF_FECHACUPOM ON ECF_ABRECUPOM.NUMEROCUPOM = ECF_FECHACUPOM.NUMEROCUPOM) LEFT JOIN SAT_CUPOMCANCELADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMCANCELADO.NUMEROCUPOM WHERE (((ECF_ABRECUPOM.DataCupom)>=#" + mesInicial + "/" + diaInicial + "/" + anoInicial + "# And (ECF_ABRECUPOM.DataCupom)<=#" + mesFinal + "/" + diaFinal + "/" + anoFinal + "#) AND ((SAT_CUPOMAUTORIZADO.VLTOTAL)>0) " + FILTROESTADO + ") ORDER BY ECF_ABRECUPOM.NUMEROCUPOM DESC;");

                }
            }
            else if (PDV == 5)
            {

                // PDV 5 repeats the same three shapes against dbPAF5.
                if (checkBox1.Checked)
                {
                    if (AutoTCP == 0)
                    {
                        ds = dbPAF5.Get_DS(@"SELECT ECF_ABRECUPOM.NUMEROCUPOM, ECF_ABRECUPOM.DataCupom, SAT_CUPOMAUTORIZADO.VLTOTAL, SAT_CUPOMAUTORIZADO.CHAVE, SAT_CUPOMAUTORIZADO.ERRO, SAT_CUPOMCANCELADO.ERRO, SAT_CUPOMAUTORIZADO.ARQ_ASSINADO, SAT_CUPOMCANCELADO.ARQ_ASSINADO, ECF_FECHACUPOM.BLOCK_ENVIO, SAT_CUPOMAUTORIZADO.CAMINHO, SAT_CUPOMCANCELADO.CHAVE FROM ((ECF_ABRECUPOM LEFT JOIN SAT_CUPOMAUTORIZADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMAUTORIZADO.NUMEROCUPOM) LEFT JOIN ECF_FECHACUPOM ON ECF_ABRECUPOM.NUMEROCUPOM = ECF_FECHACUPOM.NUMEROCUPOM) LEFT JOIN SAT_CUPOMCANCELADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMCANCELADO.NUMEROCUPOM WHERE (((ECF_ABRECUPOM.DataCupom)>=#" + mesInicial + "/" + diaInicial + "/" + anoInicial + "# And (ECF_ABRECUPOM.DataCupom)<=#" + mesFinal + "/" + diaFinal + "/" + anoFinal + "#) AND ((SAT_CUPOMAUTORIZADO.CHAVE) Is Null) AND ((ECF_FECHACUPOM.BLOCK_ENVIO)=True) " + FILTROESTADO + ") ORDER BY ECF_ABRECUPOM.NUMEROCUPOM DESC;");
                    }
                    else
                    {
                        ds = dbPAF5.Get_DS(@"SELECT ECF_ABRECUPOM.NUMEROCUPOM, ECF_ABRECUPOM.DataCupom, SAT_CUPOMAUTORIZADO.VLTOTAL, SAT_CUPOMAUTORIZADO.CHAVE, SAT_CUPOMAUTORIZADO.ERRO, SAT_CUPOMCANCELADO.ERRO, SAT_CUPOMAUTORIZADO.ARQ_ASSINADO, SAT_CUPOMCANCELADO.ARQ_ASSINADO, ECF_FECHACUPOM.BLOCK_ENVIO, SAT_CUPOMAUTORIZADO.CAMINHO, SAT_CUPOMCANCELADO.CHAVE FROM((ECF_ABRECUPOM LEFT JOIN SAT_CUPOMAUTORIZADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMAUTORIZADO.NUMEROCUPOM) INNER JOIN ECF_FECHACUPOM ON ECF_ABRECUPOM.NUMEROCUPOM = ECF_FECHACUPOM.NUMEROCUPOM) LEFT JOIN SAT_CUPOMCANCELADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMCANCELADO.NUMEROCUPOM WHERE(((ECF_ABRECUPOM.DataCupom) >=#" + mesInicial + "/" + diaInicial + "/" + anoInicial + "# And (ECF_ABRECUPOM.DataCupom)<=#" + mesFinal + "/" + diaFinal + "/" + anoFinal + "#) AND ((SAT_CUPOMAUTORIZADO.CHAVE) Is Null) " + FILTROESTADO + ") ORDER BY ECF_ABRECUPOM.NUMEROCUPOM DESC;");

                    }


                }
                else
                {
                    ds = dbPAF5.Get_DS(@"SELECT ECF_ABRECUPOM.NUMEROCUPOM, ECF_ABRECUPOM.DataCupom, SAT_CUPOMAUTORIZADO.VLTOTAL, SAT_CUPOMAUTORIZADO.CHAVE, SAT_CUPOMAUTORIZADO.ERRO, SAT_CUPOMCANCELADO.ERRO, SAT_CUPOMAUTORIZADO.ARQ_ASSINADO, SAT_CUPOMCANCELADO.ARQ_ASSINADO, ECF_FECHACUPOM.BLOCK_ENVIO, SAT_CUPOMAUTORIZADO.CAMINHO, SAT_CUPOMCANCELADO.CHAVE FROM ((ECF_ABRECUPOM LEFT JOIN SAT_CUPOMAUTORIZADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMAUTORIZADO.NUMEROCUPOM) LEFT JOIN ECF_FECHACUPOM ON ECF_ABRECUPOM.NUMEROCUPOM = ECF_FECHACUPOM.NUMEROCUPOM) LEFT JOIN SAT_CUPOMCANCELADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMCANCELADO.NUMEROCUPOM WHERE (((ECF_ABRECUPOM.DataCupom)>=#" + mesInicial + "/" + diaInicial + "/" + anoInicial + "# And (ECF_ABRECUPOM.DataCupom)<=#" + mesFinal + "/" + diaFinal + "/" + anoFinal + "#) AND ((SAT_CUPOMAUTORIZADO.VLTOTAL)>0) " + FILTROESTADO + ") ORDER BY ECF_ABRECUPOM.NUMEROCUPOM DESC;");
                }
            }
            else if (PDV == 6)
            {
                // PDV 6 uses dbPAF6, with the same three shapes.
                if (checkBox1.Checked)
                {
                    if (AutoTCP == 0)
                    {
                        ds = dbPAF6.Get_DS(@"SELECT ECF_ABRECUPOM.NUMEROCUPOM, ECF_ABRECUPOM.DataCupom, SAT_CUPOMAUTORIZADO.VLTOTAL, SAT_CUPOMAUTORIZADO.CHAVE, SAT_CUPOMAUTORIZADO.ERRO, SAT_CUPOMCANCELADO.ERRO, SAT_CUPOMAUTORIZADO.ARQ_ASSINADO, SAT_CUPOMCANCELADO.ARQ_ASSINADO, ECF_FECHACUPOM.BLOCK_ENVIO, SAT_CUPOMAUTORIZADO.CAMINHO, SAT_CUPOMCANCELADO.CHAVE FROM ((ECF_ABRECUPOM LEFT JOIN SAT_CUPOMAUTORIZADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMAUTORIZADO.NUMEROCUPOM) LEFT JOIN ECF_FECHACUPOM ON ECF_ABRECUPOM.NUMEROCUPOM = ECF_FECHACUPOM.NUMEROCUPOM) LEFT JOIN SAT_CUPOMCANCELADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMCANCELADO.NUMEROCUPOM WHERE (((ECF_ABRECUPOM.DataCupom)>=#" + mesInicial + "/" + diaInicial + "/" + anoInicial + "# And (ECF_ABRECUPOM.DataCupom)<=#" + mesFinal + "/" + diaFinal + "/" + anoFinal + "#) AND ((SAT_CUPOMAUTORIZADO.CHAVE) Is Null) AND ((ECF_FECHACUPOM.BLOCK_ENVIO)=True) " + FILTROESTADO + ") ORDER BY ECF_ABRECUPOM.NUMEROCUPOM DESC;");
                    }
                    else
                    {
                        ds = dbPAF6.Get_DS(@"SELECT ECF_ABRECUPOM.NUMEROCUPOM, ECF_ABRECUPOM.DataCupom, SAT_CUPOMAUTORIZADO.VLTOTAL, SAT_CUPOMAUTORIZADO.CHAVE, SAT_CUPOMAUTORIZADO.ERRO, SAT_CUPOMCANCELADO.ERRO, SAT_CUPOMAUTORIZADO.ARQ_ASSINADO, SAT_CUPOMCANCELADO.ARQ_ASSINADO, ECF_FECHACUPOM.BLOCK_ENVIO, SAT_CUPOMAUTORIZADO.CAMINHO, SAT_CUPOMCANCELADO.CHAVE FROM((ECF_ABRECUPOM LEFT JOIN SAT_CUPOMAUTORIZADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMAUTORIZADO.NUMEROCUPOM) INNER JOIN ECF_FECHACUPOM ON ECF_ABRECUPOM.NUMEROCUPOM = ECF_FECHACUPOM.NUMEROCUPOM) LEFT JOIN SAT_CUPOMCANCELADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMCANCELADO.NUMEROCUPOM WHERE(((ECF_ABRECUPOM.DataCupom) >=#" + mesInicial + "/" + diaInicial + "/" + anoInicial + "# And (ECF_ABRECUPOM.DataCupom)<=#" + mesFinal + "/" + diaFinal + "/" + anoFinal + "#) AND ((SAT_CUPOMAUTORIZADO.CHAVE) Is Null) " + FILTROESTADO + ") ORDER BY ECF_ABRECUPOM.NUMEROCUPOM DESC;");

                    }


                }
                else
                {
                    ds = dbPAF6.Get_DS(@"SELECT ECF_ABRECUPOM.NUMEROCUPOM, ECF_ABRECUPOM.DataCupom, SAT_CUPOMAUTORIZADO.VLTOTAL, SAT_CUPOMAUTORIZADO.CHAVE, SAT_CUPOMAUTORIZADO.ERRO, SAT_CUPOMCANCELADO.ERRO, SAT_CUPOMAUTORIZADO.ARQ_ASSINADO, SAT_CUPOMCANCELADO.ARQ_ASSINADO, ECF_FECHACUPOM.BLOCK_ENVIO, SAT_CUPOMAUTORIZADO.CAMINHO, SAT_CUPOMCANCELADO.CHAVE FROM ((ECF_ABRECUPOM LEFT JOIN SAT_CUPOMAUTORIZADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMAUTORIZADO.NUMEROCUPOM) LEFT JOIN ECF_FECHACUPOM ON ECF_ABRECUPOM.NUMEROCUPOM = ECF_FECHACUPOM.NUMEROCUPOM) LEFT JOIN SAT_CUPOMCANCELADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMCANCELADO.NUMEROCUPOM WHERE (((ECF_ABRECUPOM.DataCupom)>=#" + mesInicial + "/" + diaInicial + "/" + anoInicial + "# And (ECF_ABRECUPOM.DataCupom)<=#" + mesFinal + "/" + diaFinal + "/" + anoFinal + "#) AND ((SAT_CUPOMAUTORIZADO.VLTOTAL)>0) " + FILTROESTADO + ") ORDER BY ECF_ABRECUPOM.NUMEROCUPOM DESC;");

                }
            }
            else if (PDV == 7)
            {
                // PDV 7 uses dbPAF7, with the same three shapes.
                if (checkBox1.Checked)
                {

                    if (AutoTCP == 0)
                    {
                        ds = dbPAF7.Get_DS(@"SELECT ECF_ABRECUPOM.NUMEROCUPOM, ECF_ABRECUPOM.DataCupom, SAT_CUPOMAUTORIZADO.VLTOTAL, SAT_CUPOMAUTORIZADO.CHAVE, SAT_CUPOMAUTORIZADO.ERRO, SAT_CUPOMCANCELADO.ERRO, SAT_CUPOMAUTORIZADO.ARQ_ASSINADO, SAT_CUPOMCANCELADO.ARQ_ASSINADO, ECF_FECHACUPOM.BLOCK_ENVIO, SAT_CUPOMAUTORIZADO.CAMINHO, SAT_CUPOMCANCELADO.CHAVE FROM ((ECF_ABRECUPOM LEFT JOIN SAT_CUPOMAUTORIZADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMAUTORIZADO.NUMEROCUPOM) LEFT JOIN ECF_FECHACUPOM ON ECF_ABRECUPOM.NUMEROCUPOM = ECF_FECHACUPOM.NUMEROCUPOM) LEFT JOIN SAT_CUPOMCANCELADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMCANCELADO.NUMEROCUPOM WHERE (((ECF_ABRECUPOM.DataCupom)>=#" + mesInicial + "/" + diaInicial + "/" + anoInicial + "# And (ECF_ABRECUPOM.DataCupom)<=#" + mesFinal + "/" + diaFinal + "/" + anoFinal + "#) AND ((SAT_CUPOMAUTORIZADO.CHAVE) Is Null) AND ((ECF_FECHACUPOM.BLOCK_ENVIO)=True) " + FILTROESTADO + ") ORDER BY ECF_ABRECUPOM.NUMEROCUPOM DESC;");
                    }
                    else
                    {
                        ds = dbPAF7.Get_DS(@"SELECT ECF_ABRECUPOM.NUMEROCUPOM, ECF_ABRECUPOM.DataCupom, SAT_CUPOMAUTORIZADO.VLTOTAL, SAT_CUPOMAUTORIZADO.CHAVE, SAT_CUPOMAUTORIZADO.ERRO, SAT_CUPOMCANCELADO.ERRO, SAT_CUPOMAUTORIZADO.ARQ_ASSINADO, SAT_CUPOMCANCELADO.ARQ_ASSINADO, ECF_FECHACUPOM.BLOCK_ENVIO, SAT_CUPOMAUTORIZADO.CAMINHO, SAT_CUPOMCANCELADO.CHAVE FROM((ECF_ABRECUPOM LEFT JOIN SAT_CUPOMAUTORIZADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMAUTORIZADO.NUMEROCUPOM) INNER JOIN ECF_FECHACUPOM ON ECF_ABRECUPOM.NUMEROCUPOM = ECF_FECHACUPOM.NUMEROCUPOM) LEFT JOIN SAT_CUPOMCANCELADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMCANCELADO.NUMEROCUPOM WHERE(((ECF_ABRECUPOM.DataCupom) >=#" + mesInicial + "/" + diaInicial + "/" + anoInicial + "# And (ECF_ABRECUPOM.DataCupom)<=#" + mesFinal + "/" + diaFinal + "/" + anoFinal + "#) AND ((SAT_CUPOMAUTORIZADO.CHAVE) Is Null) " + FILTROESTADO + ") ORDER BY ECF_ABRECUPOM.NUMEROCUPOM DESC;");

                    }


                }
                else
                {
                    ds = dbPAF7.Get_DS(@"SELECT ECF_ABRECUPOM.NUMEROCUPOM, ECF_ABRECUPOM.DataCupom, SAT_CUPOMAUTORIZADO.VLTOTAL, SAT_CUPOMAUTORIZADO.CHAVE, SAT_CUPOMAUTORIZADO.ERRO, SAT_CUPOMCANCELADO.ERRO, SAT_CUPOMAUTORIZADO.ARQ_ASSINADO, SAT_CUPOMCANCELADO.ARQ_ASSINADO, ECF_FECHACUPOM.BLOCK_ENVIO, SAT_CUPOMAUTORIZADO.CAMINHO, SAT_CUPOMCANCELADO.CHAVE FROM ((ECF_ABRECUPOM LEFT JOIN SAT_CUPOMAUTORIZADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMAUTORIZADO.NUMEROCUPOM) LEFT JOIN ECF_FECHACUPOM ON ECF_ABRECUPOM.NUMEROCUPOM = ECF_FECHACUPOM.NUMEROCUPOM) LEFT JOIN SAT_CUPOMCANCELADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMCANCELADO.NUMEROCUPOM WHERE (((ECF_ABRECUPOM.DataCupom)>=#" + mesInicial + "/" + diaInicial + "/" + anoInicial + "# And (ECF_ABRECUPOM.DataCupom)<=#" + mesFinal + "/" + diaFinal + "/" + anoFinal + "#) AND ((SAT_CUPOMAUTORIZADO.VLTOTAL)>0) " + FILTROESTADO + ") ORDER BY ECF_ABRECUPOM.NUMEROCUPOM DESC;");

                }
            }
            else if (PDV == 8)
            {
                // PDV 8 uses dbPAF8, with the same three shapes.
                if (checkBox1.Checked)
                {
                    if (AutoTCP == 0)
                    {
                        ds = dbPAF8.Get_DS(@"SELECT ECF_ABRECUPOM.NUMEROCUPOM, ECF_ABRECUPOM.DataCupom, SAT_CUPOMAUTORIZADO.VLTOTAL, SAT_CUPOMAUTORIZADO.CHAVE, SAT_CUPOMAUTORIZADO.ERRO, SAT_CUPOMCANCELADO.ERRO, SAT_CUPOMAUTORIZADO.ARQ_ASSINADO, SAT_CUPOMCANCELADO.ARQ_ASSINADO, ECF_FECHACUPOM.BLOCK_ENVIO, SAT_CUPOMAUTORIZADO.CAMINHO, SAT_CUPOMCANCELADO.CHAVE FROM ((ECF_ABRECUPOM LEFT JOIN SAT_CUPOMAUTORIZADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMAUTORIZADO.NUMEROCUPOM) LEFT JOIN ECF_FECHACUPOM ON ECF_ABRECUPOM.NUMEROCUPOM = ECF_FECHACUPOM.NUMEROCUPOM) LEFT JOIN SAT_CUPOMCANCELADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMCANCELADO.NUMEROCUPOM WHERE (((ECF_ABRECUPOM.DataCupom)>=#" + mesInicial + "/" + diaInicial + "/" + anoInicial + "# And (ECF_ABRECUPOM.DataCupom)<=#" + mesFinal + "/" + diaFinal + "/" + anoFinal + "#) AND ((SAT_CUPOMAUTORIZADO.CHAVE) Is Null) AND ((ECF_FECHACUPOM.BLOCK_ENVIO)=True) " + FILTROESTADO + ") ORDER BY ECF_ABRECUPOM.NUMEROCUPOM DESC;");
                    }
                    else
                    {
                        ds = dbPAF8.Get_DS(@"SELECT ECF_ABRECUPOM.NUMEROCUPOM, ECF_ABRECUPOM.DataCupom, SAT_CUPOMAUTORIZADO.VLTOTAL, SAT_CUPOMAUTORIZADO.CHAVE, SAT_CUPOMAUTORIZADO.ERRO, SAT_CUPOMCANCELADO.ERRO, SAT_CUPOMAUTORIZADO.ARQ_ASSINADO, SAT_CUPOMCANCELADO.ARQ_ASSINADO, ECF_FECHACUPOM.BLOCK_ENVIO, SAT_CUPOMAUTORIZADO.CAMINHO, SAT_CUPOMCANCELADO.CHAVE FROM((ECF_ABRECUPOM LEFT JOIN SAT_CUPOMAUTORIZADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMAUTORIZADO.NUMEROCUPOM) INNER JOIN ECF_FECHACUPOM ON ECF_ABRECUPOM.NUMEROCUPOM = ECF_FECHACUPOM.NUMEROCUPOM) LEFT JOIN SAT_CUPOMCANCELADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMCANCELADO.NUMEROCUPOM WHERE(((ECF_ABRECUPOM.DataCupom) >=#" + mesInicial + "/" + diaInicial + "/" + anoInicial + "# And (ECF_ABRECUPOM.DataCupom)<=#" + mesFinal + "/" + diaFinal + "/" + anoFinal + "#) AND ((SAT_CUPOMAUTORIZADO.CHAVE) Is Null) " + FILTROESTADO + ") ORDER BY ECF_ABRECUPOM.NUMEROCUPOM DESC;");

                    }


                }
                else
                {
                    ds = dbPAF8.Get_DS(@"SELECT ECF_ABRECUPOM.NUMEROCUPOM, ECF_ABRECUPOM.DataCupom, SAT_CUPOMAUTORIZADO.VLTOTAL, SAT_CUPOMAUTORIZADO.CHAVE, SAT_CUPOMAUTORIZADO.ERRO, SAT_CUPOMCANCELADO.ERRO, SAT_CUPOMAUTORIZADO.ARQ_ASSINADO, SAT_CUPOMCANCELADO.ARQ_ASSINADO, ECF_FECHACUPOM.BLOCK_ENVIO, SAT_CUPOMAUTORIZADO.CAMINHO, SAT_CUPOMCANCELADO.CHAVE FROM ((ECF_ABRECUPOM LEFT JOIN SAT_CUPOMAUTORIZADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMAUTORIZADO.NUMEROCUPOM) LEFT JOIN ECF_FECHACUPOM ON ECF_ABRECUPOM.NUMEROCUPOM = ECF_FECHACUPOM.NUMEROCUPOM) LEFT JOIN SAT_CUPOMCANCELADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMCANCELADO.NUMEROCUPOM WHERE (((ECF_ABRECUPOM.DataCupom)>=#" + mesInicial + "/" + diaInicial + "/" + anoInicial + "# And (ECF_ABRECUPOM.DataCupom)<=#" + mesFinal + "/" + diaFinal + "/" + anoFinal + "#) AND ((SAT_CUPOMAUTORIZADO.VLTOTAL)>0) " + FILTROESTADO + ") ORDER BY ECF_ABRECUPOM.NUMEROCUPOM DESC;");

                }
            }
            else if (PDV == 9)
            {

                // PDV 9 uses dbPAF9, with the same three shapes.
                if (checkBox1.Checked)
                {
                    if (AutoTCP == 0)
                    {
                        ds = dbPAF9.Get_DS(@"SELECT ECF_ABRECUPOM.NUMEROCUPOM, ECF_ABRECUPOM.DataCupom, SAT_CUPOMAUTORIZADO.VLTOTAL, SAT_CUPOMAUTORIZADO.CHAVE, SAT_CUPOMAUTORIZADO.ERRO, SAT_CUPOMCANCELADO.ERRO, SAT_CUPOMAUTORIZADO.ARQ_ASSINADO, SAT_CUPOMCANCELADO.ARQ_ASSINADO, ECF_FECHACUPOM.BLOCK_ENVIO, SAT_CUPOMAUTORIZADO.CAMINHO, SAT_CUPOMCANCELADO.CHAVE FROM ((ECF_ABRECUPOM LEFT JOIN SAT_CUPOMAUTORIZADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMAUTORIZADO.NUMEROCUPOM) LEFT JOIN ECF_FECHACUPOM ON ECF_ABRECUPOM.NUMEROCUPOM = ECF_FECHACUPOM.NUMEROCUPOM) LEFT JOIN SAT_CUPOMCANCELADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMCANCELADO.NUMEROCUPOM WHERE (((ECF_ABRECUPOM.DataCupom)>=#" + mesInicial + "/" + diaInicial + "/" + anoInicial + "# And (ECF_ABRECUPOM.DataCupom)<=#" + mesFinal + "/" + diaFinal + "/" + anoFinal + "#) AND ((SAT_CUPOMAUTORIZADO.CHAVE) Is Null) AND ((ECF_FECHACUPOM.BLOCK_ENVIO)=True) " + FILTROESTADO + ") ORDER BY ECF_ABRECUPOM.NUMEROCUPOM DESC;");
                    }
                    else
                    {
                        ds = dbPAF9.Get_DS(@"SELECT ECF_ABRECUPOM.NUMEROCUPOM, ECF_ABRECUPOM.DataCupom, SAT_CUPOMAUTORIZADO.VLTOTAL, SAT_CUPOMAUTORIZADO.CHAVE, SAT_CUPOMAUTORIZADO.ERRO, SAT_CUPOMCANCELADO.ERRO, SAT_CUPOMAUTORIZADO.ARQ_ASSINADO, SAT_CUPOMCANCELADO.ARQ_ASSINADO, ECF_FECHACUPOM.BLOCK_ENVIO, SAT_CUPOMAUTORIZADO.CAMINHO, SAT_CUPOMCANCELADO.CHAVE FROM((ECF_ABRECUPOM LEFT JOIN SAT_CUPOMAUTORIZADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMAUTORIZADO.NUMEROCUPOM) INNER JOIN ECF_FECHACUPOM ON ECF_ABRECUPOM.NUMEROCUPOM = ECF_FECHACUPOM.NUMEROCUPOM) LEFT JOIN SAT_CUPOMCANCELADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMCANCELADO.NUMEROCUPOM WHERE(((ECF_ABRECUPOM.DataCupom) >=#" + mesInicial + "/" + diaInicial + "/" + anoInicial + "# And (ECF_ABRECUPOM.DataCupom)<=#" + mesFinal + "/" + diaFinal + "/" + anoFinal + "#) AND ((SAT_CUPOMAUTORIZADO.CHAVE) Is Null) " + FILTROESTADO + ") ORDER BY ECF_ABRECUPOM.NUMEROCUPOM DESC;");

                    }


                }
                else
                {
                    ds = dbPAF9.Get_DS(@"SELECT ECF_ABRECUPOM.NUMEROCUPOM, ECF_ABRECUPOM.DataCupom, SAT_CUPOMAUTORIZADO.VLTOTAL, SAT_CUPOMAUTORIZADO.CHAVE, SAT_CUPOMAUTORIZADO.ERRO, SAT_CUPOMCANCELADO.ERRO, SAT_CUPOMAUTORIZADO.ARQ_ASSINADO, SAT_CUPOMCANCELADO.ARQ_ASSINADO, ECF_FECHACUPOM.BLOCK_ENVIO, SAT_CUPOMAUTORIZADO.CAMINHO, SAT_CUPOMCANCELADO.CHAVE FROM ((ECF_ABRECUPOM LEFT JOIN SAT_CUPOMAUTORIZADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMAUTORIZADO.NUMEROCUPOM) LEFT JOIN ECF_FECHACUPOM ON ECF_ABRECUPOM.NUMEROCUPOM = ECF_FECHACUPOM.NUMEROCUPOM) LEFT JOIN SAT_CUPOMCANCELADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMCANCELADO.NUMEROCUPOM WHERE (((ECF_ABRECUPOM.DataCupom)>=#" + mesInicial + "/" + diaInicial + "/" + anoInicial + "# And (ECF_ABRECUPOM.DataCupom)<=#" + mesFinal + "/" + diaFinal + "/" + anoFinal + "#) AND ((SAT_CUPOMAUTORIZADO.VLTOTAL)>0) " + FILTROESTADO + ") ORDER BY ECF_ABRECUPOM.NUMEROCUPOM DESC;");

                }
            }
            else if (PDV == 10)
            {
                // PDV 10 is the last branch and uses dbPAF10. A PDV value above 10 or below 1
                // matches no branch and leaves ds as the empty DataSet created at the top.
                if (checkBox1.Checked)
                {
                    if (AutoTCP == 0)
                    {
                        ds = dbPAF10.Get_DS(@"SELECT ECF_ABRECUPOM.NUMEROCUPOM, ECF_ABRECUPOM.DataCupom, SAT_CUPOMAUTORIZADO.VLTOTAL, SAT_CUPOMAUTORIZADO.CHAVE, SAT_CUPOMAUTORIZADO.ERRO, SAT_CUPOMCANCELADO.ERRO, SAT_CUPOMAUTORIZADO.ARQ_ASSINADO, SAT_CUPOMCANCELADO.ARQ_ASSINADO, ECF_FECHACUPOM.BLOCK_ENVIO, SAT_CUPOMAUTORIZADO.CAMINHO, SAT_CUPOMCANCELADO.CHAVE FROM ((ECF_ABRECUPOM LEFT JOIN SAT_CUPOMAUTORIZADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMAUTORIZADO.NUMEROCUPOM) LEFT JOIN ECF_FECHACUPOM ON ECF_ABRECUPOM.NUMEROCUPOM = ECF_FECHACUPOM.NUMEROCUPOM) LEFT JOIN SAT_CUPOMCANCELADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMCANCELADO.NUMEROCUPOM WHERE (((ECF_ABRECUPOM.DataCupom)>=#" + mesInicial + "/" + diaInicial + "/" + anoInicial + "# And (ECF_ABRECUPOM.DataCupom)<=#" + mesFinal + "/" + diaFinal + "/" + anoFinal + "#) AND ((SAT_CUPOMAUTORIZADO.CHAVE) Is Null) AND ((ECF_FECHACUPOM.BLOCK_ENVIO)=True) " + FILTROESTADO + ") ORDER BY ECF_ABRECUPOM.NUMEROCUPOM DESC;");
                    }
                    else
                    {
                        ds = dbPAF10.Get_DS(@"SELECT ECF_ABRECUPOM.NUMEROCUPOM, ECF_ABRECUPOM.DataCupom, SAT_CUPOMAUTORIZADO.VLTOTAL, SAT_CUPOMAUTORIZADO.CHAVE, SAT_CUPOMAUTORIZADO.ERRO, SAT_CUPOMCANCELADO.ERRO, SAT_CUPOMAUTORIZADO.ARQ_ASSINADO, SAT_CUPOMCANCELADO.ARQ_ASSINADO, ECF_FECHACUPOM.BLOCK_ENVIO, SAT_CUPOMAUTORIZADO.CAMINHO, SAT_CUPOMCANCELADO.CHAVE FROM((ECF_ABRECUPOM LEFT JOIN SAT_CUPOMAUTORIZADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMAUTORIZADO.NUMEROCUPOM) INNER JOIN ECF_FECHACUPOM ON ECF_ABRECUPOM.NUMEROCUPOM = ECF_FECHACUPOM.NUMEROCUPOM) LEFT JOIN SAT_CUPOMCANCELADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMCANCELADO.NUMEROCUPOM WHERE(((ECF_ABRECUPOM.DataCupom) >=#" + mesInicial + "/" + diaInicial + "/" + anoInicial + "# And (ECF_ABRECUPOM.DataCupom)<=#" + mesFinal + "/" + diaFinal + "/" + anoFinal + "#) AND ((SAT_CUPOMAUTORIZADO.CHAVE) Is Null) " + FILTROESTADO + ") ORDER BY ECF_ABRECUPOM.NUMEROCUPOM DESC;");

                    }


                }
                else
                {
                    ds = dbPAF10.Get_DS(@"SELECT ECF_ABRECUPOM.NUMEROCUPOM, ECF_ABRECUPOM.DataCupom, SAT_CUPOMAUTORIZADO.VLTOTAL, SAT_CUPOMAUTORIZADO.CHAVE, SAT_CUPOMAUTORIZADO.ERRO, SAT_CUPOMCANCELADO.ERRO, SAT_CUPOMAUTORIZADO.ARQ_ASSINADO, SAT_CUPOMCANCELADO.ARQ_ASSINADO, ECF_FECHACUPOM.BLOCK_ENVIO, SAT_CUPOMAUTORIZADO.CAMINHO, SAT_CUPOMCANCELADO.CHAVE FROM ((ECF_ABRECUPOM LEFT JOIN SAT_CUPOMAUTORIZADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMAUTORIZADO.NUMEROCUPOM) LEFT JOIN ECF_FECHACUPOM ON ECF_ABRECUPOM.NUMEROCUPOM = ECF_FECHACUPOM.NUMEROCUPOM) LEFT JOIN SAT_CUPOMCANCELADO ON ECF_ABRECUPOM.NUMEROCUPOM = SAT_CUPOMCANCELADO.NUMEROCUPOM WHERE (((ECF_ABRECUPOM.DataCupom)>=#" + mesInicial + "/" + diaInicial + "/" + anoInicial + "# And (ECF_ABRECUPOM.DataCupom)<=#" + mesFinal + "/" + diaFinal + "/" + anoFinal + "#) AND ((SAT_CUPOMAUTORIZADO.VLTOTAL)>0) " + FILTROESTADO + ") ORDER BY ECF_ABRECUPOM.NUMEROCUPOM DESC;");

                }

            }


            // Coloca informações consultadas no grid.
            dgVendas.DataSource = ds.Tables[0];


            // Recolori as linhas deixando em vermelho as vendas desautorizadas e verde as autorizadas
            AutSAT = 0;
            // Both counters start from 0 on every call, so the labels show only the rows of this
            // listing, not a running total across calls.
            CanSAT = 0;
            // Walks the grid rows after binding, so row.Index is the grid position. That position
            // is what VerificaTipo receives and what the cell indexer below uses.
            foreach (DataGridViewRow row in dgVendas.Rows)
            {

                // Aberto is only a starting value, because VerificaTipo overwrites it on the next
                // line.
                Gerenciador.SatatusSAT tipo = SatatusSAT.Aberto;

                // VerificaTipo decides the status from the grid row at this index. The colour and
                // counters below depend only on its result.
                tipo = VerificaTipo(row.Index);

                // White is kept for any status without a case below, such as Aberto, and those
                // rows are not counted.
                Color cor = Color.White;

                switch (tipo)
                {
                    // Autorizado rows get a light green background and add 1 to AutSAT.
                    case SatatusSAT.Autorizado:
                        cor = Color.FromArgb(128, 255, 128);
                        AutSAT++;
                        break;
                    // Cancelado rows get a light yellow background and add 1 to CanSAT. Each row
                    // gets one status, so a cancelled record is counted here and never also among
                    // the authorized.
                    case SatatusSAT.Cancelado:
                        cor = Color.FromArgb(255, 255, 128);
                        CanSAT++;
                        break;
                    // Erro rows get the (255, 69, 0) background and are counted in neither label.
                    case SatatusSAT.Erro:
                        cor = Color.FromArgb(255, 69, 0);
                        break;
                }

                // Colours cells 0 through 8, which in the select list are NUMEROCUPOM through
                // BLOCK_ENVIO, provided the grid columns follow the query order. Columns 9 and 10
                // keep their default background.
                for (int i = 0; i < 9; i++)
                {
                    // The colour is set per cell through Style.BackColor, so each cell of the row
                    // is updated one by one inside this loop.
                    dgVendas[i, row.Index].Style.BackColor = cor;
                }

                // Clears the selection on each row, so the selection highlight does not hide the
                // status colour.
                dgVendas.Rows[row.Index].Selected = false;
            }

            // Hides the eleventh column, SAT_CUPOMCANCELADO.CHAVE in the select list. It stays in
            // the bound table for code that reads it. All three queries return eleven columns, so
            // index 10 exists; a query with fewer columns would make this line throw.
            dgVendas.Columns[10].Visible = false;
            // Shows the number of rows VerificaTipo marked Autorizado in this listing.
            lblAutorizadas.Text = "Autorizadas: " + AutSAT.ToString();
            // Shows the number of rows marked Cancelado. Rows with other statuses appear in
            // neither label.
            lblCanceladas.Text = "Canceladas: " + CanSAT.ToString();
            // Clears the status filter after a completed listing, so the next call lists every
            // status unless vlClick is set again. A call that returned early at the period check
            // never reaches this line.
            vlClick = 0;
        }
    }
}
