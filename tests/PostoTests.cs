/*
 * Tests the Companytec pump class against a Concentrador.exe process that shares the COM7
 * pseudo-terminal. The tests check the rows written to POSTO_COMPANYTEC and POSTO_TOTAIS and the
 * commands the process logs. The constructor resets the tables, exports PAF_COM7, starts the
 * process with two nozzle prices and waits for its "pronto" line; every output line goes into a
 * locked list that Log copies. Each scenario calls Inicia to write config 33 and start Fluxo on a
 * background thread, feeds fuelings with Abastece and polls with Espera. It calls Para before
 * reading results or starting Fluxo again. Dispose stops any running loop and then asks the
 * process to quit.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ECF_Padrao;
using PAF_Posto;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Companytec against the concentrator stand-in (bin/Concentrador.exe) on a pseudo-terminal:
    /// COM7 is PAF_COM7 = bin/COM7, linked to it. Fluxo runs in the background as PAF_ECF runs it.
    /// </summary>
    public class PostoTests : IDisposable
    {
        /// <summary>
        /// The same path reaches both ends: the concentrator gets it as an argument and the code
        /// under test gets it through PAF_COM7, so both open one pseudo-terminal.
        /// </summary>
        readonly string Caminho = System.IO.Path.Combine(Banco.Pasta, "COM7");
        readonly Process concentrador;
        readonly List<string> log = new List<string>();
        Companytec posto;
        Thread fluxo;

        public PostoTests()
        {
            // CODIGO_CBC 01 and 02 match the nozzle numbers the concentrator reports, and BICO is
            // later expected to hold the goods code (1001 for nozzle 01). HEXA_RFID equals the tag
            // sent in the tagged fueling, which makes VENDEDORid 7 and VENDEDORNome JOAO.
            Banco.Sql("DELETE FROM CONFIG_DADOS;\nDELETE FROM MERCADORIA;\nDELETE FROM VENDEDOR;\n" +
                "INSERT INTO MERCADORIA (CODIGO, CODIGO_CBC, ESPECIAL, VALORUNITARIO) VALUES (1001, '01', 'P', 5.899), (1002, '02', 'POSTO', 4.599);\n" +
                "INSERT INTO VENDEDOR (CODIGO, HEXA_RFID, NOME) VALUES (7, 'ABCDEF0123456789', 'JOAO')");
            // The second argument picks another connection file: fuelings and totals live in the
            // DBRede.ini database, not the PDV one.
            Banco.Sql("DELETE FROM POSTO_COMPANYTEC;\nDELETE FROM POSTO_TOTAIS", "DBRede.ini");
            Environment.SetEnvironmentVariable("PAF_COM7", Caminho);
            // Nozzle 01 is priced 5.000 and nozzle 02 4.000 with ":B"; the first test expects
            // 5.000, not MERCADORIA's 5.899, so the saved price is the concentrator's. Fueling
            // nozzle 02 is refused as "modo B" until Modo runs.
            concentrador = Process.Start(new ProcessStartInfo("mono", "Concentrador.exe " + Caminho + " 01=5.000 02=4.000:B")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = Banco.Pasta
            });
            // Output arrives on another thread, hence the lock; a null Data marks end of stream
            // and is dropped.
            concentrador.OutputDataReceived += (s, e) => { if (e.Data != null) lock (log) log.Add(e.Data); };
            concentrador.BeginOutputReadLine();
            // Nothing is sent before the process reports "pronto"; Espera fails construction after
            // 10 s.
            Espera(() => Log().Any(l => l.StartsWith("pronto")));
        }

        public void Dispose()
        {
            // The Fluxo loop is stopped before the process exits so it is not left polling a
            // closed port.
            Para();
            concentrador.StandardInput.WriteLine("sair");
            // "sair" is the polite exit; after 5 s the process is killed so no concentrator
            // outlives the test.
            if (!concentrador.WaitForExit(5000)) concentrador.Kill();
        }

        string[] Log()
        {
            // Returns a copy taken under the lock, so LINQ queries never race the output handler.
            lock (log) return log.ToArray();
        }

        static void Espera(Func<bool> pronto, int ms = 10000)
        {
            // Polls every 100 ms; the default 10000 ms allows at most 100 sleeps. The final Assert
            // evaluates the condition once more, so a condition met at the deadline still passes.
            for (int t = 0; t < ms && !pronto(); t += 100) Thread.Sleep(100);
            Assert.True(pronto());
        }

        void Inicia(int config33)
        {
            // All CONFIG_DADOS rows are replaced, and the value is written before the new
            // Companytec and Configuracoes are created. The tests use 0 for plain reads and 1 for
            // tagged reads.
            Banco.Sql("DELETE FROM CONFIG_DADOS;\nINSERT INTO CONFIG_DADOS (CODIGO, DEFINICAO) VALUES (33, '" + config33 + "')");
            posto = new Companytec(7, new Configuracoes());
            // A background thread does not keep the test process alive if a loop is left running.
            fluxo = new Thread(posto.Fluxo) { IsBackground = true };
            fluxo.Start();
        }

        void Para()
        {
            if (fluxo == null) return;
            // Pausa is set and 1.5 s allowed before Abort ends the thread, so a later Inicia never
            // has two loops on the same port.
            posto.Pausa = true;
            Thread.Sleep(1500);
            fluxo.Abort();
            // Clearing fluxo makes Para return at once on a second call, as from Dispose.
            fluxo = null;
        }

        static DataRow[] Abastecidas()
        {
            var tab = new DataTable();
            // The whole table is read with a data adapter and ordered by CODIGO, so the tests can
            // index rows 0, 1 and 2 in that order.
            using (var con = new MySql.Data.MySqlClient.MySqlConnection(Banco.Conexao("DBRede.ini")))
                new MySql.Data.MySqlClient.MySqlDataAdapter("SELECT * FROM POSTO_COMPANYTEC ORDER BY CODIGO", con).Fill(tab);
            return tab.Select();
        }

        void Abastece(string linha)
        {
            // The line format is "abastece <nozzle> <litres> [tag]", with a comma as the decimal
            // separator, as in "12,5".
            concentrador.StandardInput.WriteLine("abastece " + linha);
        }

        [Fact]
        public void Fluxo_grava_as_abastecidas_com_o_frentista_e_as_confirma()
        {
            Inicia(0);
            Abastece("01 12,5");
            Espera(() => Abastecidas().Length == 1);
            // Acknowledged: (&I) drops it, and the next poll finds nothing pending.
            Espera(() => Log().SkipWhile(l => l != "<- (&I)").Contains("-> (0)"));
            // Fluxo is stopped before the row is read, so no later poll changes the table under
            // the asserts.
            Para();
            DataRow a = Abastecidas()[0];
            Assert.Equal(1001, Convert.ToInt32(a["BICO"]));
            Assert.IsType<int>(a["CODIGO"]);
            Assert.Equal(12.5m, a["LITRAGEM"]);
            Assert.Equal(5m, a["PRECOUNITARIO"]);
            // 12.5 L at 5.000 gives 62.5.
            Assert.Equal(62.5m, a["VALORPAGAR"]);
            Assert.Equal(1, Convert.ToInt32(a["SEQUENCIA"]));
            // ENCERRANTE accumulates per nozzle: 12.5 here, then 12.5 + 10 = 22.5 after the second
            // fueling.
            Assert.Equal(12.5m, a["ENCERRANTE"]);
            Assert.Equal(DateTime.Today.ToString("yyyyMMdd"), a["DATAHORA"].ToString().Substring(0, 8));
            // The raw line is stored whole; the tagged read below is 75 characters, 23 more.
            Assert.Equal(52, a["LINHAORIGINAL"].ToString().Length);
            // Without a tag no attendant is linked, so VENDEDORid stays 0.
            Assert.Equal(0, Convert.ToInt32(a["VENDEDORid"]));

            // config_33 = 1: tagged read, the attendant comes from the tag.
            Inicia(1);
            Abastece("01 10 ABCDEF0123456789");
            Espera(() => Abastecidas().Length == 2);
            // The count covers both scenarios, so 2 means the second fueling was also
            // acknowledged.
            Espera(() => Log().Count(l => l == "<- (&I)") == 2);
            Para();
            DataRow b = Abastecidas()[1];
            Assert.Equal(75, b["LINHAORIGINAL"].ToString().Length);
            Assert.Equal(2, Convert.ToInt32(b["SEQUENCIA"]));
            Assert.Equal(22.5m, b["ENCERRANTE"]);
            Assert.Equal(7, Convert.ToInt32(b["VENDEDORid"]));
            Assert.Equal("JOAO", b["VENDEDORNome"]);
            Assert.Contains("<- (&A67)", Log());

            // A fueling that cannot be saved stays in the concentrator and is saved once it can be.
            Banco.Sql("RENAME TABLE POSTO_COMPANYTEC TO POSTO_COMPANYTEC_FORA", "DBRede.ini");
            try
            {
                // lidas marks where this scenario's log begins, so replies from earlier scenarios
                // are not counted.
                int lidas = Log().Length;
                Inicia(0);
                Abastece("01 3");
                // Two long replies mean the unsaved fueling was offered on at least two polls,
                // because no save means no acknowledgment.
                Espera(() => Log().Skip(lidas).Count(l => l.StartsWith("-> (") && l.Length > 20) >= 2);
            }
            finally
            {
                // The finally restores the table even when the wait fails, so later tests still
                // find it.
                Banco.Sql("RENAME TABLE POSTO_COMPANYTEC_FORA TO POSTO_COMPANYTEC", "DBRede.ini");
            }
            // The loop is still running and saves the pending fueling on a later poll once the
            // table is back.
            Espera(() => Abastecidas().Length == 3);
            Para();
            Assert.Equal(3m, Abastecidas()[2]["LITRAGEM"]);
        }

        [Fact]
        public void Comandos_status_preco_totais_hora_e_modo()
        {
            Inicia(0);
            // The handler given to Janela.Responder closes the form that LeituraStatus shows, so
            // the call does not wait on it.
            Janela.Responder<Form>(f => f.Close());
            posto.LeituraStatus();
            Assert.Contains("-> (S01L02BA4)", Log());

            Abastece("02 10");
            Espera(() => Log().Contains("bico 02 bloqueado (modo B)"));
            // Modo sends the mode command for nozzle 02; the fueling of 02 below then goes
            // through.
            posto.Modo();
            Assert.Contains("<- (&M02L21)", Log());

            Janela.Responder<Form>(f => f.Close());
            // MudaPreco sends the MERCADORIA prices, so nozzle 02 now sells at 4.599 and 10 L
            // costs 45.99.
            posto.MudaPreco();
            Assert.Contains("<- (&U010058991B)", Log());
            Assert.Contains("<- (&U0200459918)", Log());
            Abastece("02 10");
            Espera(() => Abastecidas().Length == 1);
            DataRow a = Abastecidas()[0];
            Assert.Equal(1002, Convert.ToInt32(a["BICO"]));
            Assert.Equal(4.599m, a["PRECOUNITARIO"]);
            Assert.Equal(45.99m, a["VALORPAGAR"]);

            posto.LeTotal("L");
            Assert.Contains(Log(), l => l.StartsWith("-> (TL0200001000"));
            // Only nozzle 02 fueled in this test, so its mode-L total is 10 and nozzle 1's is 0.
            Assert.Equal(10m, Banco.Sql("SELECT QUANTIDA FROM POSTO_TOTAIS WHERE BICO = 2 AND MODO = 'L'", "DBRede.ini"));
            Assert.Equal(0m, Banco.Sql("SELECT QUANTIDA FROM POSTO_TOTAIS WHERE BICO = 1", "DBRede.ini"));

            posto.Hora();
            Assert.Contains(Log(), l => System.Text.RegularExpressions.Regex.IsMatch(l, @"^<- \(&H\d{6}\)$"));
            // Hora sends six digits, and the concentrator logs a "relogio" line beginning with
            // today's day.
            Assert.Contains(Log(), l => l.StartsWith("relogio " + DateTime.Now.ToString("dd ")));
        }
    }
}
