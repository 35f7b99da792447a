/*
 * Polls up to ten checkout databases on each timer tick and sends their pending CFe-SAT sales and
 * cancellations through the XML-building and sending methods, logging each step in textBox2.
 * Checkout 1 runs on every pass. Checkout n, from 2 to 10, runs only when qtSat is at least n, and
 * the checkouts are handled in order from 1 upward, each doing its sales before its cancellations.
 * The coupon number from column 0 and the checkout number as a string are what every build, send
 * and tax-read call receives. The timer is stopped for the whole pass and restarted at the end,
 * and each block catches its own errors.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace sat_ecf
{
    public partial class Gerenciador : Form
    {
        /// <summary>
        /// Signature of a Windows Forms timer Tick handler, so it runs on the form's thread. Every
        /// query, XML build and send below is synchronous, so the form stays busy until the whole
        /// pass finishes.
        /// </summary>
        private void Tempo_Tick(object sender, EventArgs e)
        {
            // Stopping the timer first means no further Tick is raised while this pass runs, even
            // while the error MessageBox is pumping messages. The matching re-enable is the last
            // statement, so the next pass begins a full interval after this one ends, not after it
            // started.
            Tempo.Enabled = false;
            // These two are shared by checkout 1's sale and cancellation loops and by checkout 2's
            // loops. Checkouts 3 to 10 declare block-local strings instead. Each holds the XML
            // text that CriarXML or CriarXMLCanc returned for the coupon being processed.
            string pdv1 = "";
            string pdv2 = "";

            // Only this first block tells the user about a failure. Every later block has an empty
            // catch, so errors there leave no trace except missing log lines.
            try
            {
                // Assigned by one of the two attempts below. If both attempts throw, it is never
                // read because control goes to the outer catch.
                DataTable dtPdv;

                try
                {
                    // Waits 500 ms before the first read. If that read throws, the catch waits
                    // another 1000 ms and tries once more, so a bad pass spends 1.5 s in sleeps
                    // before giving up on checkout 1's sales.
                    System.Threading.Thread.Sleep(500);
                    // Selects at most five coupon numbers of series CFe-SAT whose SAT and
                    // BLOCK_ENVIO flags are both No, highest number first. For example, with
                    // pending coupons 101 to 108, this pass tries 108, 107, 106, 105 and 104.
                    // Coupons 101 to 103 are considered on a later tick only once some of those
                    // five stop matching the filter.
                    dtPdv = dbPAF1.Get_DS("SELECT TOP 5 ECF_FECHACUPOM.NUMEROCUPOM FROM ECF_FECHACUPOM WHERE (((ECF_FECHACUPOM.SERIE)='CFe-SAT') AND ((ECF_FECHACUPOM.SAT)=No) AND ((ECF_FECHACUPOM.BLOCK_ENVIO)=No)) ORDER BY ECF_FECHACUPOM.NUMEROCUPOM DESC;").Tables[0];
                }
                catch (Exception)
                {
                    // Catches any exception type and repeats the identical query after a longer
                    // pause. There is no further retry beyond this one.
                    System.Threading.Thread.Sleep(1000);
                    // If this second attempt also throws, the exception reaches the outer catch
                    // and the sales loop for checkout 1 is skipped. The cancellation block for
                    // checkout 1 and all later checkouts still run in this pass.
                    dtPdv = dbPAF1.Get_DS("SELECT TOP 5 ECF_FECHACUPOM.NUMEROCUPOM FROM ECF_FECHACUPOM WHERE (((ECF_FECHACUPOM.SERIE)='CFe-SAT') AND ((ECF_FECHACUPOM.SAT)=No) AND ((ECF_FECHACUPOM.BLOCK_ENVIO)=No)) ORDER BY ECF_FECHACUPOM.NUMEROCUPOM DESC;").Tables[0];
                }

                // With no pending rows, the call to limpaVariavelProduto and the refresh are
                // skipped along with the loop.
                if (dtPdv.Rows.Count > 0)
                {
                    // Called once per pass, before the first coupon, and only in checkout 1's
                    // sales branch. No other branch makes this call.
                    limpaVariavelProduto();

                    // Refresh repaints the form synchronously, so the screen is current before the
                    // loop starts its long-running calls.
                    this.Refresh();

                    // Each row carries a single column, NUMEROCUPOM, read below as rPdv[0] and
                    // passed on as text.
                    foreach (DataRow rPdv in dtPdv.Rows)
                    {
                        // The build and the send share one try with an empty catch. A throw at any
                        // point abandons the rest of that step for this coupon without any log
                        // line saying so.
                        try
                        {
                            // Alignment, font and colour apply to the whole text box, not to the
                            // appended line. They are set again before every coupon, with a new
                            // Font object each time, so the log keeps this format whatever was set
                            // on the box since the last append.
                            textBox2.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
                            textBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8, System.Drawing.FontStyle.Regular);
                            textBox2.ForeColor = System.Drawing.Color.Black;
                            // The log line is written before the build, so a coupon whose XML
                            // build fails still shows "Criar XML" with no following "Enviando"
                            // line.
                            textBox2.AppendText("PDV 1: Criar XML da venda " + rPdv[0].ToString() + System.Environment.NewLine);
                            // The second argument is the checkout number as text, matching the
                            // database dbPAF1 that the row came from. The returned XML is kept in
                            // pdv1 for the send.
                            pdv1 = CriarXML(rPdv[0].ToString(), "1");

                            textBox2.AppendText("PDV 1: Enviando venda " + rPdv[0].ToString() + System.Environment.NewLine);
                            // Reached only if CriarXML returned without throwing. It receives the
                            // XML, the coupon number and checkout "1".
                            string valor_XML_Envia_PDV1 = EnviaVenda(pdv1, rPdv[0].ToString(), "1");

                        }
                        catch
                        {

                        }

                        try
                        {
                            // Kept in its own try so the tax read is attempted for every coupon,
                            // even when the build or send failed, and a throw here affects only
                            // this coupon. EnderecoXML and NPDV are fields passed unchanged for
                            // every checkout; only the coupon number varies.
                            LerImpostoSatXML(EnderecoXML, NPDV, rPdv[0].ToString());
                        }
                        catch
                        {

                        }
                    }
                }
            }
            catch (Exception erro2)
            {
                // Modal dialog: the pass stops here until the user closes it. Because the timer is
                // off, no new tick starts in the meantime.
                MessageBox.Show("ERRO ENVIAR VENDA " + erro2.Message);
            }

            //CANCELAMENTO PDV 1
            try
            {
                // Joins the cancellation table to the sale table on coupon number. A cancellation
                // is returned only while its cancellation SAT flag is No and its sale's
                // BLOCK_ENVIO is False, and a cancellation with no matching sale row is not
                // returned. There is no TOP or ORDER BY, so every match comes back, in whatever
                // order the database gives.
                DataTable dtPdvCancela = dbPAF1.Get_DS("SELECT ECF_CANCELACUPOM.NUMEROCUPOM FROM ECF_CANCELACUPOM INNER JOIN ECF_FECHACUPOM ON ECF_CANCELACUPOM.NUMEROCUPOM = ECF_FECHACUPOM.NUMEROCUPOM WHERE(((ECF_CANCELACUPOM.SERIE) = 'CFe-SAT') AND((ECF_CANCELACUPOM.SAT) = No) AND((ECF_FECHACUPOM.BLOCK_ENVIO) = False));").Tables[0];

                // This branch has no limpaVariavelProduto call, unlike checkout 1's sales branch.
                if (dtPdvCancela.Rows.Count > 0)
                {
                    this.Refresh();

                    // An exception from the query itself, or from btnLocalizar_Click inside this
                    // loop, lands in the empty outer catch and ends checkout 1's cancellations for
                    // this pass.
                    foreach (DataRow rPdvCanc in dtPdvCancela.Rows)
                    {
                        try
                        {
                            textBox2.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
                            textBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8, System.Drawing.FontStyle.Regular);
                            textBox2.ForeColor = System.Drawing.Color.Black;
                            textBox2.AppendText("PDV 1: Criar XML de cancelamento " + rPdvCanc[0].ToString() + System.Environment.NewLine);
                            // Overwrites the sale XML held in pdv1 with the cancellation XML. pdv1
                            // is not read again after the send below.
                            pdv1 = CriarXMLCanc(rPdvCanc[0].ToString(), "1");
                            textBox2.AppendText("PDV 1: Enviando cancelamento " + rPdvCanc[0].ToString() + System.Environment.NewLine);
                            // Skipped if CriarXMLCanc throws. In that case only the "Criar XML de
                            // cancelamento" line appears in the log for this coupon.
                            string valor_XML_Envia_PDVCanc1 = EnviaVendaCanc(pdv1, rPdvCanc[0].ToString(), "1");

                        }
                        catch
                        {

                        }

                        // This runs after every cancellation attempt, successful or not. It
                        // receives this handler's sender and e.
                        btnLocalizar_Click(sender, e);

                    }
                }
            }
            catch
            {

            }

            // qtSat decides how many checkouts are polled. With qtSat 3, this pass covers
            // checkouts 1, 2 and 3 and skips the blocks for 4 to 10. A value of 1 or less leaves
            // only checkout 1, and values above 10 behave like 10.
            if (qtSat >= 2)
            {
                //########################  PDV 2  ##############################/
                try
                {
                    // Same filter as checkout 1 but without TOP 5, ORDER BY, the pause or the
                    // retry. Every pending sale in this database is read at once, and a failed
                    // read is dropped silently.
                    DataTable dt_2 = dbPAF2.Get_DS("SELECT ECF_FECHACUPOM.NUMEROCUPOM FROM ECF_FECHACUPOM WHERE (((ECF_FECHACUPOM.SERIE)='CFe-SAT') AND ((ECF_FECHACUPOM.SAT)=No) AND ((ECF_FECHACUPOM.BLOCK_ENVIO)=No));").Tables[0];

                    if (dt_2.Rows.Count > 0)
                    {
                        this.Refresh();

                        // From this checkout onward, the sales loop also calls btnLocalizar_Click,
                        // and it reads taxes outside the inner try.
                        foreach (DataRow r_2 in dt_2.Rows)
                        {

                            try
                            {
                                textBox2.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
                                textBox2.Font = new System.Drawing.Font("Microsoft Sans Serif",
                                8, System.Drawing.FontStyle.Regular);
                                textBox2.ForeColor = System.Drawing.Color.Black;
                                textBox2.AppendText("PDV 2: Criar XML da venda " + r_2[0].ToString() + System.Environment.NewLine);
                                // Stores the checkout 2 sale XML in the method-level pdv2, which
                                // the cancellation loop below reuses.
                                pdv2 = CriarXML(r_2[0].ToString(), "2");

                                textBox2.AppendText("PDV 2: Enviando venda " + r_2[0].ToString() + System.Environment.NewLine);
                                string valor_XML_Envia_PDV2 = EnviaVenda(pdv2, r_2[0].ToString(), "2");
                            }
                            catch
                            {

                            }

                            // Runs after each sale attempt, whether or not the attempt succeeded,
                            // with this handler's sender and e. Checkout 1's sales loop has no
                            // such call.
                            btnLocalizar_Click(sender, e);
                            // Not wrapped in its own try. If it throws, control leaves the foreach
                            // for the block's empty catch, the remaining sales of checkout 2 wait
                            // for a later tick, and the cancellation block below still runs.
                            LerImpostoSatXML(EnderecoXML, NPDV, r_2[0].ToString());

                        }
                    }
                }
                catch
                {

                }

                //CANCELAMENTO PDV 2
                try
                {

                    // Sales run before cancellations for each checkout. Because this sales query
                    // has no limit, a sale and its cancellation that are both pending go out in
                    // that order within one tick. For PDV 1 that holds only when the sale is among
                    // its five rows.
                    DataTable dtPdvCancela = dbPAF2.Get_DS("SELECT ECF_CANCELACUPOM.NUMEROCUPOM FROM ECF_CANCELACUPOM INNER JOIN ECF_FECHACUPOM ON ECF_CANCELACUPOM.NUMEROCUPOM = ECF_FECHACUPOM.NUMEROCUPOM WHERE(((ECF_CANCELACUPOM.SERIE) = 'CFe-SAT') AND((ECF_CANCELACUPOM.SAT) = No) AND((ECF_FECHACUPOM.BLOCK_ENVIO) = False));").Tables[0];

                    // Zero rows skips both the refresh and the loop.
                    if (dtPdvCancela.Rows.Count > 0)
                    {
                        this.Refresh();

                        foreach (DataRow rPdv2Cancela in dtPdvCancela.Rows)
                        {
                            try
                            {
                                textBox2.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
                                textBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8, System.Drawing.FontStyle.Regular);
                                textBox2.ForeColor = System.Drawing.Color.Black;
                                textBox2.AppendText("PDV 2: Criar XML de cancelamento " + rPdv2Cancela[0].ToString() + System.Environment.NewLine);
                                // pdv2 is reused for the cancellation XML, in the same way
                                // checkout 1 reuses pdv1.
                                pdv2 = CriarXMLCanc(rPdv2Cancela[0].ToString(), "2");

                                textBox2.AppendText("PDV 2: Enviando cancelamento " + rPdv2Cancela[0].ToString() + System.Environment.NewLine);

                                // Receives the checkout number "2" so the send matches dbPAF2, the
                                // database the coupon was read from.
                                string valor_XML_Envia_PDVCanc2 = EnviaVendaCanc(pdv2, rPdv2Cancela[0].ToString(), "2");
                            }
                            catch
                            {

                            }

                            // Sits outside the inner try. If it throws, this checkout's remaining
                            // cancellations are left for a later tick.
                            btnLocalizar_Click(sender, e);
                        }
                    }
                }
                catch
                {

                }

            }
            // Checkout 3, entered when qtSat is 3 or more. It follows the same pattern as checkout
            // 2, using dbPAF3 and the checkout number "3".
            if (qtSat >= 3)
            {
                //########################  PDV 3  ##############################/
                try
                {
                    // Returns every pending CFe-SAT sale of this database, with no row limit.
                    DataTable dt_3 = dbPAF3.Get_DS("SELECT ECF_FECHACUPOM.NUMEROCUPOM FROM ECF_FECHACUPOM WHERE (((ECF_FECHACUPOM.SERIE)='CFe-SAT') AND ((ECF_FECHACUPOM.SAT)=No) AND ((ECF_FECHACUPOM.BLOCK_ENVIO)=No));").Tables[0];

                    if (dt_3.Rows.Count > 0)
                    {
                        this.Refresh();

                        // Sales are processed in the order the database returns them, because the
                        // query has no ORDER BY.
                        foreach (DataRow r_3 in dt_3.Rows)
                        {
                            try
                            {
                                textBox2.TextAlign = HorizontalAlignment.Left;
                                textBox2.Font = new Font("Microsoft Sans Serif", 8, FontStyle.Regular);
                                textBox2.ForeColor = Color.Black;
                                textBox2.AppendText("PDV 3: Criar XML da venda " + r_3[0].ToString() + Environment.NewLine);
                                // pdv3 is declared inside the try, so it lives only for this
                                // coupon. The cancellation block declares a separate pdv3 of its
                                // own.
                                string pdv3 = CriarXML(r_3[0].ToString(), "3");

                                textBox2.AppendText("PDV 3: Enviando venda " + r_3[0].ToString() + Environment.NewLine);
                                // Not called if CriarXML throws for this coupon.
                                string valor_XML_Envia_PDV3 = EnviaVenda(pdv3, r_3[0].ToString(), "3");
                            }
                            catch
                            {
                            }

                            // Runs after each sale attempt, whether it succeeded or not.
                            btnLocalizar_Click(sender, e);
                            // A throw here ends checkout 3's sales for this pass, but its
                            // cancellation block still runs.
                            LerImpostoSatXML(EnderecoXML, NPDV, r_3[0].ToString());
                        }
                    }
                }
                catch
                {

                }

                //CANCELAMENTO PDV 3
                try
                {

                    // An inner join yields one row per matching pair. If the sale table holds
                    // several rows with the same coupon number, that cancellation is returned, and
                    // sent, once per row.
                    DataTable dtPdvCancela = dbPAF3.Get_DS("SELECT ECF_CANCELACUPOM.NUMEROCUPOM FROM ECF_CANCELACUPOM INNER JOIN ECF_FECHACUPOM ON ECF_CANCELACUPOM.NUMEROCUPOM = ECF_FECHACUPOM.NUMEROCUPOM WHERE(((ECF_CANCELACUPOM.SERIE) = 'CFe-SAT') AND((ECF_CANCELACUPOM.SAT) = No) AND((ECF_FECHACUPOM.BLOCK_ENVIO) = False));").Tables[0];

                    if (dtPdvCancela.Rows.Count > 0)
                    {
                        this.Refresh();

                        // Each row holds only the coupon number of the cancellation.
                        foreach (DataRow rPdv3Cancela in dtPdvCancela.Rows)
                        {
                            try
                            {
                                textBox2.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
                                textBox2.Font = new System.Drawing.Font("Microsoft Sans Serif",
                                8, System.Drawing.FontStyle.Regular);
                                textBox2.ForeColor = System.Drawing.Color.Black;
                                textBox2.AppendText("PDV 3: Criar XML de cancelamento " + rPdv3Cancela[0].ToString() + System.Environment.NewLine);
                                // Builds the cancellation XML for checkout "3" into a block-local
                                // string.
                                string pdv3 = CriarXMLCanc(rPdv3Cancela[0].ToString(), "3");

                                textBox2.AppendText("PDV 3: Enviando cancelamento " + rPdv3Cancela[0].ToString() + System.Environment.NewLine);

                                // Skipped when the build throws, and the empty catch hides the
                                // reason.
                                string valor_XML_Envia_PDVCanc3 = EnviaVendaCanc(pdv3, rPdv3Cancela[0].ToString(), "3");
                            }
                            catch
                            {

                            }

                            // Runs once per cancellation row, after the attempt, whether or not it
                            // failed.
                            btnLocalizar_Click(sender, e);

                        }
                    }
                }
                catch
                {

                }

            }

            // Checkout 4, entered only when qtSat is 4 or more, using dbPAF4 and the checkout
            // number "4".
            if (qtSat >= 4)
            {
                //########################  PDV 4  ##############################/
                try
                {
                    // No retry here. If the read throws, checkout 4's sales are skipped for this
                    // pass and its cancellation query still runs.
                    DataTable dt_4 = dbPAF4.Get_DS("SELECT ECF_FECHACUPOM.NUMEROCUPOM FROM ECF_FECHACUPOM WHERE (((ECF_FECHACUPOM.SERIE)='CFe-SAT') AND ((ECF_FECHACUPOM.SAT)=No) AND ((ECF_FECHACUPOM.BLOCK_ENVIO)=No));").Tables[0];

                    if (dt_4.Rows.Count > 0)
                    {
                        // The form is repainted only when there is at least one pending sale.
                        this.Refresh();

                        foreach (DataRow r_4 in dt_4.Rows)
                        {
                            try
                            {
                                textBox2.TextAlign = HorizontalAlignment.Left;
                                textBox2.Font = new Font("Microsoft Sans Serif", 8, FontStyle.Regular);
                                textBox2.ForeColor = Color.Black;
                                textBox2.AppendText("PDV 4: Criar XML da venda " + r_4[0].ToString() + Environment.NewLine);
                                // CriarXML receives the coupon number and "4"; its result goes
                                // straight into the send below.
                                string pdv4 = CriarXML(r_4[0].ToString(), "4");
                                textBox2.AppendText("PDV 4: Enviando venda " + r_4[0].ToString() + Environment.NewLine);

                                // A throw in either the build or the send is swallowed, and the
                                // loop still continues with btnLocalizar_Click and the tax read
                                // for the same coupon.
                                string valor_XML_Envia_PDV4 = EnviaVenda(pdv4, r_4[0].ToString(), "4");
                            }
                            catch
                            {

                            }

                            // Called once per sale row, after the attempt.
                            btnLocalizar_Click(sender, e);
                            // A throw here ends checkout 4's sales loop for this pass, and the
                            // remaining rows are left for a later tick.
                            LerImpostoSatXML(EnderecoXML, NPDV, r_4[0].ToString());

                        }
                    }
                }
                catch
                {

                }

                //CANCELAMENTO PDV 4
                try
                {

                    // Same cancellation filter as the other checkouts, read from dbPAF4.
                    DataTable dtPdvCancela = dbPAF4.Get_DS("SELECT ECF_CANCELACUPOM.NUMEROCUPOM FROM ECF_CANCELACUPOM INNER JOIN ECF_FECHACUPOM ON ECF_CANCELACUPOM.NUMEROCUPOM = ECF_FECHACUPOM.NUMEROCUPOM WHERE(((ECF_CANCELACUPOM.SERIE) = 'CFe-SAT') AND((ECF_CANCELACUPOM.SAT) = No) AND((ECF_FECHACUPOM.BLOCK_ENVIO) = False));").Tables[0];

                    if (dtPdvCancela.Rows.Count > 0)
                    {
                        this.Refresh();

                        foreach (DataRow rPdv4Cancela in dtPdvCancela.Rows)
                        {
                            try
                            {
                                textBox2.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
                                textBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8, System.Drawing.FontStyle.Regular);
                                textBox2.ForeColor = System.Drawing.Color.Black;
                                textBox2.AppendText("PDV 4: Criar XML de cancelamento " + rPdv4Cancela[0].ToString() + System.Environment.NewLine);
                                // Block-local pdv4, separate from the one used in the sales loop
                                // above.
                                string pdv4 = CriarXMLCanc(rPdv4Cancela[0].ToString(), "4");

                                textBox2.AppendText("PDV 4: Enviando cancelamento " + rPdv4Cancela[0].ToString() + System.Environment.NewLine);

                                // Sends the cancellation for checkout "4".
                                string valor_XML_Envia_PDVCanc4 = EnviaVendaCanc(pdv4, rPdv4Cancela[0].ToString(), "4");
                            }
                            catch
                            {

                            }

                            // Its throw, if any, ends this checkout's cancellations for this pass.
                            btnLocalizar_Click(sender, e);
                        }
                    }
                }
                catch
                {

                }

            }

            // Checkout 5, entered when qtSat is at least 5. Every checkout below it has already
            // been handled in this pass.
            if (qtSat >= 5)
            {
                //########################  PDV 5  ##############################/
                try
                {
                    // All pending sales of dbPAF5, unlimited and unordered.
                    DataTable dt_5 = dbPAF5.Get_DS("SELECT ECF_FECHACUPOM.NUMEROCUPOM FROM ECF_FECHACUPOM WHERE (((ECF_FECHACUPOM.SERIE)='CFe-SAT') AND ((ECF_FECHACUPOM.SAT)=No) AND ((ECF_FECHACUPOM.BLOCK_ENVIO)=No));").Tables[0];

                    if (dt_5.Rows.Count > 0)
                    {
                        this.Refresh();

                        foreach (DataRow r_5 in dt_5.Rows)
                        {
                            try
                            {
                                textBox2.TextAlign = HorizontalAlignment.Left;
                                textBox2.Font = new Font("Microsoft Sans Serif", 8, FontStyle.Regular);
                                textBox2.ForeColor = Color.Black;
                                textBox2.AppendText("PDV 5: Criar XML da venda " + r_5[0].ToString() + Environment.NewLine);
                                // The build uses checkout "5", keeping it in step with dbPAF5.
                                string pdv5 = CriarXML(r_5[0].ToString(), "5");
                                textBox2.AppendText("PDV 5: Enviando venda " + r_5[0].ToString() + Environment.NewLine);

                                // Skipped when the build throws.
                                string valor_XML_Envia_PDV5 = EnviaVenda(pdv5, r_5[0].ToString(), "5");
                            }
                            catch
                            {

                            }

                            // Runs after each sale attempt, whether it succeeded or not.
                            btnLocalizar_Click(sender, e);
                            // The tax read is given the same fields as for every other checkout,
                            // and a throw here ends this sales loop for this pass.
                            LerImpostoSatXML(EnderecoXML, NPDV, r_5[0].ToString());
                        }
                    }
                }
                catch
                {

                }

                //CANCELAMENTO PDV 5
                try
                {

                    // Only cancellations whose sale has BLOCK_ENVIO False are returned.
                    DataTable dtPdvCancela = dbPAF5.Get_DS("SELECT ECF_CANCELACUPOM.NUMEROCUPOM FROM ECF_CANCELACUPOM INNER JOIN ECF_FECHACUPOM ON ECF_CANCELACUPOM.NUMEROCUPOM = ECF_FECHACUPOM.NUMEROCUPOM WHERE(((ECF_CANCELACUPOM.SERIE) = 'CFe-SAT') AND((ECF_CANCELACUPOM.SAT) = No) AND((ECF_FECHACUPOM.BLOCK_ENVIO) = False));").Tables[0];

                    if (dtPdvCancela.Rows.Count > 0)
                    {
                        this.Refresh();

                        foreach (DataRow rPdv5Cancela in dtPdvCancela.Rows)
                        {
                            try
                            {
                                textBox2.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
                                textBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8, System.Drawing.FontStyle.Regular);
                                textBox2.ForeColor = System.Drawing.Color.Black;
                                textBox2.AppendText("PDV 5: Criar XML de cancelamento " + rPdv5Cancela[0].ToString() + System.Environment.NewLine);
                                // Builds the cancellation XML for checkout "5".
                                string pdv5 = CriarXMLCanc(rPdv5Cancela[0].ToString(), "5");

                                textBox2.AppendText("PDV 5: Enviando cancelamento " + rPdv5Cancela[0].ToString() + System.Environment.NewLine);

                                // Not reached if the build threw.
                                string valor_XML_Envia_PDVCanc5 = EnviaVendaCanc(pdv5, rPdv5Cancela[0].ToString(), "5");
                            }
                            catch
                            {

                            }

                            // Outside the inner try, so it is called even after a failed
                            // cancellation.
                            btnLocalizar_Click(sender, e);
                        }
                    }
                }
                catch
                {

                }

            }

            // Checkout 6, entered when qtSat is 6 or more.
            if (qtSat >= 6)
            {
                //########################  PDV 6  ##############################/
                try
                {
                    // A failed read here is swallowed, and processing moves on to checkout 6's
                    // cancellations.
                    DataTable dt_6 = dbPAF6.Get_DS("SELECT ECF_FECHACUPOM.NUMEROCUPOM FROM ECF_FECHACUPOM WHERE (((ECF_FECHACUPOM.SERIE)='CFe-SAT') AND ((ECF_FECHACUPOM.SAT)=No) AND ((ECF_FECHACUPOM.BLOCK_ENVIO)=No));").Tables[0];

                    if (dt_6.Rows.Count > 0)
                    {
                        this.Refresh();

                        foreach (DataRow r_6 in dt_6.Rows)
                        {
                            try
                            {
                                textBox2.TextAlign = HorizontalAlignment.Left;
                                textBox2.Font = new Font("Microsoft Sans Serif", 8, FontStyle.Regular);
                                textBox2.ForeColor = Color.Black;
                                textBox2.AppendText("PDV 6: Criar XML da venda " + r_6[0].ToString() + Environment.NewLine);
                                // The block-local pdv6 exists only for this coupon's attempt.
                                string pdv6 = CriarXML(r_6[0].ToString(), "6");
                                textBox2.AppendText("PDV 6: Enviando venda " + r_6[0].ToString() + Environment.NewLine);

                                // Receives the checkout number "6".
                                string valor_XML_Envia_PDV6 = EnviaVenda(pdv6, r_6[0].ToString(), "6");
                            }
                            catch
                            {

                            }

                            // Runs after each sale attempt, whether it succeeded or not.
                            btnLocalizar_Click(sender, e);
                            // A throw here stops the remaining checkout 6 sales for this pass.
                            LerImpostoSatXML(EnderecoXML, NPDV, r_6[0].ToString());
                        }
                    }
                }
                catch
                {

                }

                //CANCELAMENTO PDV 6
                try
                {

                    // Cancellation query against dbPAF6, with no row limit.
                    DataTable dtPdvCancela = dbPAF6.Get_DS("SELECT ECF_CANCELACUPOM.NUMEROCUPOM FROM ECF_CANCELACUPOM INNER JOIN ECF_FECHACUPOM ON ECF_CANCELACUPOM.NUMEROCUPOM = ECF_FECHACUPOM.NUMEROCUPOM WHERE(((ECF_CANCELACUPOM.SERIE) = 'CFe-SAT') AND((ECF_CANCELACUPOM.SAT) = No) AND((ECF_FECHACUPOM.BLOCK_ENVIO) = False));").Tables[0];

                    if (dtPdvCancela.Rows.Count > 0)
                    {
                        this.Refresh();

                        foreach (DataRow rPdv6Cancela in dtPdvCancela.Rows)
                        {
                            try
                            {
                                textBox2.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
                                textBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8, System.Drawing.FontStyle.Regular);
                                textBox2.ForeColor = System.Drawing.Color.Black;
                                textBox2.AppendText("PDV 6: Criar XML de cancelamento " + rPdv6Cancela[0].ToString() + System.Environment.NewLine);
                                // Builds the cancellation XML for checkout "6".
                                string pdv6 = CriarXMLCanc(rPdv6Cancela[0].ToString(), "6");

                                textBox2.AppendText("PDV 6: Enviando cancelamento " + rPdv6Cancela[0].ToString() + System.Environment.NewLine);

                                // Skipped if the cancellation build throws.
                                string valor_XML_Envia_PDVCanc6 = EnviaVendaCanc(pdv6, rPdv6Cancela[0].ToString(), "6");
                            }
                            catch
                            {

                            }

                            // Runs for every returned cancellation row.
                            btnLocalizar_Click(sender, e);
                        }
                    }
                }
                catch
                {

                }

            }

            // Checkout 7, entered when qtSat is 7 or more.
            if (qtSat >= 7)
            {
                //########################  PDV 7  ##############################/
                try
                {
                    // All pending CFe-SAT sales of dbPAF7.
                    DataTable dt_7 = dbPAF7.Get_DS("SELECT ECF_FECHACUPOM.NUMEROCUPOM FROM ECF_FECHACUPOM WHERE (((ECF_FECHACUPOM.SERIE)='CFe-SAT') AND ((ECF_FECHACUPOM.SAT)=No) AND ((ECF_FECHACUPOM.BLOCK_ENVIO)=No));").Tables[0];

                    if (dt_7.Rows.Count > 0)
                    {
                        this.Refresh();

                        foreach (DataRow r_7 in dt_7.Rows)
                        {
                            try
                            {
                                textBox2.TextAlign = HorizontalAlignment.Left;
                                textBox2.Font = new Font("Microsoft Sans Serif", 8, FontStyle.Regular);
                                textBox2.ForeColor = Color.Black;
                                textBox2.AppendText("PDV 7: Criar XML da venda " + r_7[0].ToString() + Environment.NewLine);
                                // The build uses checkout "7".
                                string pdv7 = CriarXML(r_7[0].ToString(), "7");
                                textBox2.AppendText("PDV 7: Enviando venda " + r_7[0].ToString() + Environment.NewLine);

                                // Reached only if the build succeeded.
                                string valor_XML_Envia_PDV7 = EnviaVenda(pdv7, r_7[0].ToString(), "7");
                            }
                            catch
                            {

                            }

                            // Called after each sale attempt.
                            btnLocalizar_Click(sender, e);
                            // Not isolated, so its throw ends checkout 7's sales loop for this
                            // pass.
                            LerImpostoSatXML(EnderecoXML, NPDV, r_7[0].ToString());
                        }
                    }
                }
                catch
                {

                }

                //CANCELAMENTO PDV 7
                try
                {

                    // Pending cancellations of dbPAF7 whose sale is not blocked.
                    DataTable dtPdvCancela = dbPAF7.Get_DS("SELECT ECF_CANCELACUPOM.NUMEROCUPOM FROM ECF_CANCELACUPOM INNER JOIN ECF_FECHACUPOM ON ECF_CANCELACUPOM.NUMEROCUPOM = ECF_FECHACUPOM.NUMEROCUPOM WHERE(((ECF_CANCELACUPOM.SERIE) = 'CFe-SAT') AND((ECF_CANCELACUPOM.SAT) = No) AND((ECF_FECHACUPOM.BLOCK_ENVIO) = False));").Tables[0];

                    if (dtPdvCancela.Rows.Count > 0)
                    {
                        this.Refresh();

                        foreach (DataRow rPdv7Cancela in dtPdvCancela.Rows)
                        {
                            try
                            {
                                textBox2.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
                                textBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8, System.Drawing.FontStyle.Regular);
                                textBox2.ForeColor = System.Drawing.Color.Black;
                                textBox2.AppendText("PDV 7: Criar XML de cancelamento " + rPdv7Cancela[0].ToString() + System.Environment.NewLine);
                                // Block-local pdv7 for the cancellation XML.
                                string pdv7 = CriarXMLCanc(rPdv7Cancela[0].ToString(), "7");

                                textBox2.AppendText("PDV 7: Enviando cancelamento " + rPdv7Cancela[0].ToString() + System.Environment.NewLine);

                                // Sends the cancellation for checkout "7".
                                string valor_XML_Envia_PDVCanc7 = EnviaVendaCanc(pdv7, rPdv7Cancela[0].ToString(), "7");
                            }
                            catch
                            {

                            }

                            // Runs after each attempt; a throw here ends this loop.
                            btnLocalizar_Click(sender, e);
                        }
                    }
                }
                catch
                {

                }
            }

            // Checkout 8, entered when qtSat is 8 or more.
            if (qtSat >= 8)
            {
                //########################  PDV 8  ##############################/
                try
                {
                    // All pending sales of dbPAF8.
                    DataTable dt_8 = dbPAF8.Get_DS("SELECT ECF_FECHACUPOM.NUMEROCUPOM FROM ECF_FECHACUPOM WHERE (((ECF_FECHACUPOM.SERIE)='CFe-SAT') AND ((ECF_FECHACUPOM.SAT)=No) AND ((ECF_FECHACUPOM.BLOCK_ENVIO)=No));").Tables[0];

                    if (dt_8.Rows.Count > 0)
                    {
                        this.Refresh();

                        foreach (DataRow r_8 in dt_8.Rows)
                        {
                            try
                            {
                                textBox2.TextAlign = HorizontalAlignment.Left;
                                textBox2.Font = new Font("Microsoft Sans Serif", 8, FontStyle.Regular);
                                textBox2.ForeColor = Color.Black;
                                textBox2.AppendText("PDV 8: Criar XML da venda " + r_8[0].ToString() + Environment.NewLine);
                                // The build uses checkout "8".
                                string pdv8 = CriarXML(r_8[0].ToString(), "8");
                                textBox2.AppendText("PDV 8: Enviando venda " + r_8[0].ToString() + Environment.NewLine);

                                // Skipped if the build threw.
                                string valor_XML_Envia_PDV8 = EnviaVenda(pdv8, r_8[0].ToString(), "8");
                            }
                            catch
                            {

                            }

                            // Called after each sale attempt, whether or not it succeeded.
                            btnLocalizar_Click(sender, e);
                            // A throw here leaves the remaining checkout 8 sales for a later tick.
                            LerImpostoSatXML(EnderecoXML, NPDV, r_8[0].ToString());
                        }
                    }
                }
                catch
                {

                }

                //CANCELAMENTO PDV 8
                try
                {

                    // Cancellation read from dbPAF8.
                    DataTable dtPdvCancela = dbPAF8.Get_DS("SELECT ECF_CANCELACUPOM.NUMEROCUPOM FROM ECF_CANCELACUPOM INNER JOIN ECF_FECHACUPOM ON ECF_CANCELACUPOM.NUMEROCUPOM = ECF_FECHACUPOM.NUMEROCUPOM WHERE(((ECF_CANCELACUPOM.SERIE) = 'CFe-SAT') AND((ECF_CANCELACUPOM.SAT) = No) AND((ECF_FECHACUPOM.BLOCK_ENVIO) = False));").Tables[0];

                    if (dtPdvCancela.Rows.Count > 0)
                    {
                        this.Refresh();
                        foreach (DataRow rPdv8Cancela in dtPdvCancela.Rows)
                        {
                            try
                            {
                                textBox2.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
                                textBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8, System.Drawing.FontStyle.Regular);
                                textBox2.ForeColor = System.Drawing.Color.Black;
                                textBox2.AppendText("PDV 8: Criar XML de cancelamento " + rPdv8Cancela[0].ToString() + System.Environment.NewLine);
                                // Builds the cancellation XML for checkout "8".
                                string pdv8 = CriarXMLCanc(rPdv8Cancela[0].ToString(), "8");

                                textBox2.AppendText("PDV 8: Enviando cancelamento " + rPdv8Cancela[0].ToString() + System.Environment.NewLine);

                                // Sends it only if the build succeeded.
                                string valor_XML_Envia_PDVCanc8 = EnviaVendaCanc(pdv8, rPdv8Cancela[0].ToString(), "8");
                            }
                            catch
                            {

                            }

                            // Called once per cancellation row.
                            btnLocalizar_Click(sender, e);

                        }
                    }
                }
                catch
                {

                }
            }

            // Checkout 9, entered when qtSat is 9 or more.
            if (qtSat >= 9)
            {
                //########################  PDV 9  ##############################/
                try
                {
                    // All pending sales of dbPAF9.
                    DataTable dt_9 = dbPAF9.Get_DS("SELECT ECF_FECHACUPOM.NUMEROCUPOM FROM ECF_FECHACUPOM WHERE (((ECF_FECHACUPOM.SERIE)='CFe-SAT') AND ((ECF_FECHACUPOM.SAT)=No) AND ((ECF_FECHACUPOM.BLOCK_ENVIO)=No));").Tables[0];

                    if (dt_9.Rows.Count > 0)
                    {
                        this.Refresh();

                        foreach (DataRow r_9 in dt_9.Rows)
                        {
                            try
                            {
                                textBox2.TextAlign = HorizontalAlignment.Left;
                                textBox2.Font = new Font("Microsoft Sans Serif", 8, FontStyle.Regular);
                                textBox2.ForeColor = Color.Black;
                                textBox2.AppendText("PDV 9: Criar XML da venda " + r_9[0].ToString() + Environment.NewLine);
                                // The build uses checkout "9".
                                string pdv9 = CriarXML(r_9[0].ToString(), "9");
                                textBox2.AppendText("PDV 9: Enviando venda " + r_9[0].ToString() + Environment.NewLine);

                                // Skipped when the build throws.
                                string valor_XML_Envia_PDV9 = EnviaVenda(pdv9, r_9[0].ToString(), "9");
                            }
                            catch
                            {

                            }

                            // Called after each sale attempt.
                            btnLocalizar_Click(sender, e);
                            // A throw here ends this checkout's sales loop for this pass.
                            LerImpostoSatXML(EnderecoXML, NPDV, r_9[0].ToString());
                        }
                    }
                }
                catch
                {

                }

                //CANCELAMENTO PDV 9
                try
                {

                    // Cancellation read from dbPAF9.
                    DataTable dtPdvCancela = dbPAF9.Get_DS("SELECT ECF_CANCELACUPOM.NUMEROCUPOM FROM ECF_CANCELACUPOM INNER JOIN ECF_FECHACUPOM ON ECF_CANCELACUPOM.NUMEROCUPOM = ECF_FECHACUPOM.NUMEROCUPOM WHERE(((ECF_CANCELACUPOM.SERIE) = 'CFe-SAT') AND((ECF_CANCELACUPOM.SAT) = No) AND((ECF_FECHACUPOM.BLOCK_ENVIO) = False));").Tables[0];

                    if (dtPdvCancela.Rows.Count > 0)
                    {
                        this.Refresh();

                        foreach (DataRow rPdv9Cancela in dtPdvCancela.Rows)
                        {
                            try
                            {
                                textBox2.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
                                textBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8, System.Drawing.FontStyle.Regular);
                                textBox2.ForeColor = System.Drawing.Color.Black;
                                textBox2.AppendText("PDV 9: Criar XML de cancelamento " + rPdv9Cancela[0].ToString() + System.Environment.NewLine);
                                // Builds the cancellation XML for checkout "9".
                                string pdv9 = CriarXMLCanc(rPdv9Cancela[0].ToString(), "9");

                                textBox2.AppendText("PDV 9: Enviando cancelamento " + rPdv9Cancela[0].ToString() + System.Environment.NewLine);

                                // Reached only after a successful build.
                                string valor_XML_Envia_PDVCanc9 = EnviaVendaCanc(pdv9, rPdv9Cancela[0].ToString(), "9");
                            }
                            catch
                            {

                            }

                            // Called after each cancellation attempt.
                            btnLocalizar_Click(sender, e);
                        }
                    }
                }
                catch
                {

                }

            }
            // Checkout 10, the last one. Any qtSat of 10 or more reaches it, and no value goes
            // beyond it.
            if (qtSat >= 10)
            {
                //########################  PDV 10  ##############################/
                try
                {
                    // All pending sales of dbPAF10.
                    DataTable dt_10 = dbPAF10.Get_DS("SELECT ECF_FECHACUPOM.NUMEROCUPOM FROM ECF_FECHACUPOM WHERE (((ECF_FECHACUPOM.SERIE)='CFe-SAT') AND ((ECF_FECHACUPOM.SAT)=No) AND ((ECF_FECHACUPOM.BLOCK_ENVIO)=No));").Tables[0];

                    if (dt_10.Rows.Count > 0)
                    {
                        this.Refresh();

                        foreach (DataRow r_10 in dt_10.Rows)
                        {
                            try
                            {
                                textBox2.TextAlign = HorizontalAlignment.Left;
                                textBox2.Font = new Font("Microsoft Sans Serif", 8, FontStyle.Regular);
                                textBox2.ForeColor = Color.Black;
                                textBox2.AppendText("PDV 10: Criar XML da venda " + r_10[0].ToString() + Environment.NewLine);
                                // The checkout number here has two characters, "10", and is passed
                                // as text like the others.
                                string pdv10 = CriarXML(r_10[0].ToString(), "10");
                                textBox2.AppendText("PDV 10: Enviando venda " + r_10[0].ToString() + Environment.NewLine);

                                // Sends the sale for checkout "10" only if the build succeeded.
                                string valor_XML_Envia_PDV10 = EnviaVenda(pdv10, r_10[0].ToString(), "10");
                            }
                            catch
                            {
                            }

                            // Called after each sale attempt.
                            btnLocalizar_Click(sender, e);
                            // A throw here ends checkout 10's sales for this pass, and its
                            // cancellations still follow.
                            LerImpostoSatXML(EnderecoXML, NPDV, r_10[0].ToString());

                        }
                    }
                }
                catch
                {

                }

                //CANCELAMENTO PDV 10
                try
                {

                    // Cancellation read from dbPAF10, the final query of the pass.
                    DataTable dtPdvCancela = dbPAF10.Get_DS("SELECT ECF_CANCELACUPOM.NUMEROCUPOM FROM ECF_CANCELACUPOM INNER JOIN ECF_FECHACUPOM ON ECF_CANCELACUPOM.NUMEROCUPOM = ECF_FECHACUPOM.NUMEROCUPOM WHERE(((ECF_CANCELACUPOM.SERIE) = 'CFe-SAT') AND((ECF_CANCELACUPOM.SAT) = No) AND((ECF_FECHACUPOM.BLOCK_ENVIO) = False));").Tables[0];

                    if (dtPdvCancela.Rows.Count > 0)
                    {
                        this.Refresh();

                        foreach (DataRow rPdv10Cancela in dtPdvCancela.Rows)
                        {
                            try
                            {
                                textBox2.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
                                textBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8, System.Drawing.FontStyle.Regular);
                                textBox2.ForeColor = System.Drawing.Color.Black;
                                textBox2.AppendText("PDV 10: Criar XML de cancelamento " + rPdv10Cancela[0].ToString() + System.Environment.NewLine);
                                // Builds the cancellation XML for checkout "10".
                                string pdv10 = CriarXMLCanc(rPdv10Cancela[0].ToString(), "10");

                                textBox2.AppendText("PDV 10: Enviando cancelamento " + rPdv10Cancela[0].ToString() + System.Environment.NewLine);

                                // Skipped if the build threw.
                                string valor_XML_Envia_PDVCanc10 = EnviaVendaCanc(pdv10, rPdv10Cancela[0].ToString(), "10");
                            }
                            catch
                            {

                            }

                            // Called after each cancellation attempt.
                            btnLocalizar_Click(sender, e);
                        }
                    }
                }
                catch
                {

                }
            }

            // Restarts the timer. Each block above catches its own exceptions, so the pass
            // normally ends here, and the next tick comes one full interval later.
            Tempo.Enabled = true;
        }

    }
}
