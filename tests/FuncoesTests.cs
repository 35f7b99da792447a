/*
 * Tests for the Funcoes library against the PDV database. Each one drives DAV, PV, ArqConfig, the
 * scale readers, the Funcoes helpers or GerenteLibera as the application would, then checks return
 * codes, the printed text built up in `imp` and the stored rows read back through Banco.Sql. Calls
 * that open a modal window block until it closes, so Janela.Responder is armed before such a call
 * and closes or fills the window from a timer. Test parallelization is disabled for the assembly,
 * so the tables that the constructor resets are not shared with another running test.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Funcoes;
using Xunit;

namespace Tests
{
    public class FuncoesTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this reset and seed runs before each one:
        /// it gives one company, cash register 1 and shift 1 that later rows point to, plus one DAV
        /// type.
        /// </summary>
        public FuncoesTests()
        {
            // The statements are joined with ";\n" because Banco.Sql splits on exactly that
            // sequence and runs each piece on its own.
            Banco.Sql("DELETE FROM CONFIG_DADOS;\nDELETE FROM EMPRESA;\nDELETE FROM CAIXA;\nDELETE FROM TURNO;\nDELETE FROM DAV_TIPO;\nDELETE FROM PV_VENDEITEM;\nDELETE FROM PV_CANCELAITEM;\n" +
                "INSERT INTO EMPRESA (CODIGO, FANTASIA, RAZAOSOCIAL, CNPJ) VALUES (1, 'MERCADO BOM', 'MERCADO BOM LTDA', '11.222.333/0001-81');\n" +
                "INSERT INTO CAIXA (CODIGO, EMPRESA) VALUES (1, 1);\nINSERT INTO TURNO (CODIGO, CAIXA) VALUES (1, 1);\n" +
                "INSERT INTO DAV_TIPO (CODIGO, TIPO) VALUES (1, 'ORCAMENTO')");
        }

        [Fact]
        public void DAV_abre_vende_cancela_paga_fecha_e_imprime()
        {
            // Turno 1 matches the TURNO row seeded in the constructor.
            var dav = new DAV { Turno = 1, nomeCaixa = "CAIXA 1", nomeTurno = "TURNO 1" };
            string imp = "";
            // A return of 1 means success here and in every call below. `imp` is passed by ref and
            // collects the text printed so far, which the assertions at the end search.
            Assert.Equal(1, dav.DAVAbre(1, "Maria", "529.982.247-25", 7, ref imp));
            string numero = dav.nrDAV;
            // The DAV number has 13 characters. Its first three are dropped when it is looked for
            // in the printed copy further down.
            Assert.Equal(13, numero.Length);
            // The items are 2 × 5,50 = 11,00 and 1 × 8,00 = 8,00, so the coupon stands at 19,00
            // before the cancellation.
            Assert.Equal(1, dav.DAVVenderitem("7891000100103", "ARROZ", "T18", 2, 5.5f, "UN", 0, ref imp, 2, "T1"));
            Assert.Equal(1, dav.DAVVenderitem("7891000200204", "FEIJAO", "T18", 1, 8f, "UN", 0, ref imp, 2, "T1"));
            // The first cancellation of item 2 succeeds. The second returns 0 and opens a window,
            // so the responder is armed before that call, which blocks until the window closes.
            Assert.Equal(1, dav.DAVCancelaItem(2, ref imp));
            Janela.Responder<Form>(f => f.Close());
            Assert.Equal(0, dav.DAVCancelaItem(2, ref imp));
            // 19,00 minus the cancelled 8,00 leaves 11,00. The 1,00 passed to DAVFecha then brings
            // the stored total to 10,00, which is the amount paid.
            Assert.Equal(11f, dav.vlCupom);
            Assert.Equal("7891000200204", Banco.Sql("SELECT ITEM FROM DAV_CANCELAITEM WHERE NUMERODAV = '" + numero + "'"));
            Assert.Equal(1, dav.DAVFormaPagamento("DINHEIRO", 10f, numero, 0, 0));
            Assert.Equal(1, dav.DAVFecha("", ref imp, 1f));

            Assert.Contains("Cancelado item 002", imp);
            Assert.Contains("DINHEIRO", imp);
            // printed as stored: items 11,00, discount 1,00, total 10,00
            Assert.Matches(@"TOTAL DOS ITENS +R\$ +11,00(.*\n)+TOTAL DESCONTO +R\$ +1,00\s+TOTAL +R\$ +10,00", imp);
            Assert.Equal(10m, Convert.ToDecimal(Banco.Sql("SELECT VLTOTAL FROM DAV_FECHACUPOM WHERE NUMERODAV = '" + numero + "'")));
            Assert.Equal(1, Convert.ToInt32(Banco.Sql("SELECT CANCELADO FROM DAV_VENDEITEM WHERE NUMERODAV = '" + numero + "' AND ITEMORDEM = 2")));
            Assert.Equal("Maria", Banco.Sql("SELECT NOMECLIENTE FROM DAV_ABRECUPOM WHERE NUMERODAV = '" + numero + "'"));
            // the second copy: header once, the customer's acknowledgement, and nothing of an earlier DAV
            Assert.Single(dav.SegVia.Split('\n'), l => l.StartsWith("Numero DAV:"));
            Assert.Contains("Reconheço e pagarei esta divida.", dav.SegVia);

            // The PDF is matched by "Numero DAV: " followed by the DAV number without its first
            // three characters, so a PDF printed by another job is not taken.
            string pdf = Pdf.Impresso(() => Assert.Equal("", dav.Dav_ImprimeCupom(dav.SegVia)), () => "Numero DAV: " + numero.Substring(3));
            Assert.Contains("ARROZ", pdf);
            Assert.Contains("ASS.CLIENTE", pdf);

            // Opening a second DAV gives a new number, and its second copy must not carry the
            // first DAV's number.
            Assert.Equal(1, dav.DAVAbre(1, "", "", 0, ref imp));
            Assert.NotEqual(numero, dav.nrDAV);
            Assert.DoesNotContain(numero.Substring(3), dav.SegVia);
        }

        [Fact]
        public void PV_pede_numero_vende_cancela_uma_vez_e_fecha()
        {
            // This setting row makes PVAbre ask for the ticket number in a PV_InfoTicket window.
            // The responder enters 57 and accepts before PVAbre is called.
            Banco.Sql("INSERT INTO CONFIG_DADOS (CODIGO, DEFINICAO) VALUES (10, '1')");
            var pv = new PV();
            string imp = "";
            Janela.Responder<PV_InfoTicket>(f => { f.txtPV.Text = "57"; f.AcceptButton.PerformClick(); });
            Assert.Equal(1, pv.PVAbre(0, ref imp));
            // The typed 57 becomes the PV number, left-padded with zeros to 13 digits.
            Assert.Equal("0000000000057", pv.nrPV);
            Assert.Contains("MERCADO BOM LTDA", imp);
            // 2 × 3,50 = 7,00 with 0,50 passed as the discount gives 6,50. FEIJAO at 8,00 is
            // cancelled next, and so is BANANA after it, which leaves 6,50.
            Assert.Equal(1, pv.PVVenderitem("10", "ARROZ", "T18", 2, 3.5f, "UN", 0.5f, ref imp));
            Assert.Equal(1, pv.PVVenderitem("7891000200204", "FEIJAO", "T18", 1, 8f, "UN", 0, ref imp));
            Assert.Equal(1, pv.PVCancelaItem(2, ref imp));
            // A weighed item (1,00165) cancelled: the total stays in cents.
            Assert.Equal(1, pv.PVVenderitem("20", "BANANA", "T18", 0.335f, 2.99f, "KG", 0, ref imp));
            Assert.Equal(1, pv.PVCancelaItem(3, ref imp));
            Janela.Responder<Form>(f => f.Close());
            // A second cancellation of the same item returns 0 and shows a window, which the
            // responder closes.
            Assert.Equal(0, pv.PVCancelaItem(2, ref imp));
            Assert.Equal(6.5f, pv.vlCupom);
            Assert.Equal(1, pv.PVFecha("", ref imp));
            Assert.EndsWith("6,50", imp);
            Assert.Equal(6.5m, Convert.ToDecimal(Banco.Sql("SELECT VLTOTAL FROM PV_FECHACUPOM WHERE NUMEROPV = '0000000000057'")));
            Assert.Equal("7891000200204", Banco.Sql("SELECT ITEM FROM PV_CANCELAITEM WHERE NUMEROPV = '0000000000057'"));
        }

        [Fact]
        public void Empresa_vem_do_DESENVOLVEDOR_e_depois_do_sistema_conf_cifrado()
        {
            // With sistema.conf gone, the first Empresa call must read the DESENVOLVEDOR row. It
            // then writes the file, and the name does not appear in it as plain text.
            string conf = Path.Combine(Banco.Pasta, "sistema.conf");
            File.Delete(conf);
            Banco.Sql("DELETE FROM DESENVOLVEDOR;\nINSERT INTO DESENVOLVEDOR (CODIGO, CNPJ, DENOMINACAO, APLICACAO, VERSAO) VALUES (1, '99.888.777/0001-66', 'SOFTWARE HOUSE', 'PDV', '1.0')");
            DataTable t = ArqConfig.Empresa("", "");
            Assert.Equal("SOFTWARE HOUSE", t.Rows[0]["DENOMINACAO"]);
            Assert.True(File.Exists(conf));
            Assert.DoesNotContain("SOFTWARE HOUSE", File.ReadAllText(conf));

            // After the row is renamed, Empresa still returns the old name, so it now reads from
            // the file. Passing "SERIE9" stores the series, which a later call with an empty
            // series returns.
            Banco.Sql("UPDATE DESENVOLVEDOR SET DENOMINACAO = 'OUTRA'");
            t = ArqConfig.Empresa("", "SERIE9");
            Assert.Equal("SOFTWARE HOUSE", t.Rows[0]["DENOMINACAO"].ToString());
            Assert.Equal("SERIE9", ArqConfig.Empresa("", "").Rows[0]["SERIE"].ToString());
            Assert.False(File.Exists(Path.Combine(Banco.Pasta, "sistema.temp")));
            File.Delete(conf);
        }

        [Fact]
        public void Balancas_pesam_o_que_o_arquivo_de_peso_diz()
        {
            // The weight file holds grams: 1250 is read as 1,25 kg on port 1. A reader with no
            // port set reads 0.
            File.WriteAllText(Path.Combine(Banco.Pasta, "peso.txt"), "1250\n");
            Assert.Equal(1.25f, new CapturaPeso { Porta = 1 }.Pesa());
            Assert.Equal(0f, new CapturaPeso().Pesa());

            string link = Path.Combine(Path.GetTempPath(), "balanca-" + Process.GetCurrentProcess().Id);
            // The helper program is started with the link path, and the test waits up to 5 s (50 ×
            // 100 ms) for it to create that path. PAF_COM5 then points port 5 at it.
            Process balanca = Process.Start(new ProcessStartInfo(Path.Combine(Banco.Pasta, "balanca"), link) { UseShellExecute = false });
            try
            {
                for (int i = 0; i < 50 && !File.Exists(link); i++) Thread.Sleep(100);
                Environment.SetEnvironmentVariable("PAF_COM5", link);
                Assert.Equal(1.25f, new CapturaPeso { Porta = 5 }.PesaDireto("Coloque o produto na balança", 0, true));

                var continuo = new BalancaContinuo();
                // BalancaContinuo fills `peso` in the background, so the test polls up to 5 s
                // until it is no longer empty.
                continuo.Pesar("COM5", 2, 0, 1);
                for (int i = 0; i < 50 && continuo.peso == ""; i++) Thread.Sleep(100);
                Assert.Equal("0<mcu>1.250kg", continuo.peso);
            }
            finally
            {
                // The helper is killed and the link deleted in `finally`, so neither is left
                // behind when an assertion fails.
                balanca.Kill();
                balanca.WaitForExit();
                File.Delete(link);
            }
        }

        [Fact]
        public void ValidaDOC_confere_os_digitos_de_CPF_e_CNPJ()
        {
            // Valid CPF and CNPJ numbers pass, and changing the last check digit by one fails. For
            // 111.111.111 the check-digit arithmetic gives 1 and 1, so its refusal comes from
            // another rule. "1234" is refused for its length.
            var f = new Funcoes.Funcoes();
            Assert.True(f.ValidaDOC("529.982.247-25"));
            Assert.True(f.ValidaDOC("11.222.333/0001-81"));
            Assert.False(f.ValidaDOC("529.982.247-24"));
            Assert.False(f.ValidaDOC("11.222.333/0001-80"));
            Assert.False(f.ValidaDOC("111.111.111-11"));
            Assert.False(f.ValidaDOC("1234"));
        }

        [Fact]
        public void Consultar_recusa_sem_servidor_de_licencas()
        {
            var f = new Funcoes.Funcoes();
            // The call runs in a task bounded to 60 s, so a stuck network call fails the test
            // instead of hanging it. With no license server reachable it returns false.
            Task<bool> consulta = Task.Run(() => f.Consultar("11222333000181", "token", "PDV", "", DateTime.Now));
            Assert.True(consulta.Wait(TimeSpan.FromSeconds(60)));
            Assert.False(consulta.Result);
            Assert.False(f.Consultar("11222333000181", "token", "PDV", "<SENHA_EXPIRADA>", DateTime.Now));
            // No password is written to EMPRESA. The `??` also turns a missing row into DBNull, so
            // both cases pass.
            Assert.Equal(DBNull.Value, Banco.Sql("SELECT SENHA FROM EMPRESA WHERE CODIGO = 1") ?? DBNull.Value);
        }

        [Fact]
        public void GerenteLibera_so_libera_com_a_senha_gravada()
        {
            // `libera` shows GerenteLibera modally, types the given password and presses OK. If
            // the window is still visible, the password was refused, so Cancel is pressed to make
            // ShowDialog return. The result is Liberado.
            Func<string, bool> libera = senha =>
            {
                using (var w = new GerenteLibera { Mensagem = "Autorização", Turno = 1 })
                {
                    Janela.Responder<GerenteLibera>(g => { g.txtSenha.Text = senha; g.btnOK.PerformClick(); if (g.Visible) g.btnCancela.PerformClick(); });
                    w.ShowDialog();
                    return w.Liberado;
                }
            };
            // With no password row stored, even an empty password is refused. After the row is
            // stored under CodigoSenha, only its exact value is accepted.
            Assert.False(libera(""));
            Banco.Sql("INSERT INTO CONFIG_DADOS (CODIGO, DEFINICAO) VALUES (" + GerenteLibera.CodigoSenha + ", 'segredo')");
            Assert.False(libera("errada"));
            Assert.True(libera("segredo"));
        }
    }
}
