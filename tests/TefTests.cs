/*
 * Tests the TEF_discado and TEF_tecban classes, the TEF_Amplacard card client and a PAF_ECF card
 * payment against GerenciadorTEF.exe, which logs each request it reads. ProgramaTef is a class
 * fixture shared by every test in TefTests. It takes a machine-wide file lock, deletes the
 * exchange folders, starts the process and keeps its output in a locked list read by Pedidos and
 * Ultimo. Tests answer dialogs with Janela.Responder and Ok, close Mensagem boxes with Mensagens,
 * and call TEF methods by reflection through Tef. Results are checked in the semicolon-separated
 * DIARIO.TXT journal and the Bematech tape file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using ECF_Padrao;
using Funcoes;
using TEF_Melreto;
using TEF_Padrao;
using Xunit;

namespace Tests
{
    /// <summary>Runs the TEF stand-in (bin/GerenciadorTEF.exe), on fresh folders, while the TEF tests run.</summary>
    public class ProgramaTef : IDisposable
    {
        private readonly Process processo;
        private readonly List<string> pedidos = new List<string>();

        [DllImport("libc")] private static extern int open(string caminho, int modo, int permissao);
        [DllImport("libc")] private static extern int flock(int arquivo, int operacao);
        [DllImport("libc")] private static extern int close(int arquivo);
        /// <summary>
        /// trava is the lock file's descriptor; it stays open until Dispose, and closing it
        /// releases the flock.
        /// </summary>
        private readonly int trava;

        public ProgramaTef()
        {
            // The folders are the machine's: a run from another worktree waits up to 5 minutes for
            // this one (O_CREAT|O_RDWR; LOCK_EX|LOCK_NB).
            trava = open("/tmp/paf-tef.lock", 0x42, 438);
            // Tries up to 600 times, 500 ms apart, which is the 5 minutes; after that it goes on
            // either way.
            for (int i = 0; i < 600 && flock(trava, 6) != 0; i++) Thread.Sleep(500);
            // The exchange folders are deleted so every run starts from empty journals and reply
            // files.
            foreach (string d in new[] { "/TEF_DIAL", "/TEF_DISC", "/winguest", "/SOLVEDEX", "/CAIXAPDV_TECBAN" })
                if (Directory.Exists(d)) Directory.Delete(d, true);
            processo = Process.Start(new ProcessStartInfo("mono", Path.Combine(Banco.Pasta, "GerenciadorTEF.exe")) { UseShellExecute = false, RedirectStandardOutput = true });
            processo.OutputDataReceived += (s, e) => { lock (pedidos) if (e.Data != null) pedidos.Add(e.Data); };
            processo.BeginOutputReadLine();
            // Waits up to 10 s for the first output line, taken as the process being ready; no
            // assert follows.
            for (int i = 0; i < 100 && Pedidos().Count == 0; i++) Thread.Sleep(100);
        }

        /// <summary>The requests the stand-in has read so far, one line each ("|" for line breaks).</summary>
        public List<string> Pedidos() { lock (pedidos) return pedidos.ToList(); }

        /// <summary>The last request read that starts with the given text.</summary>
        public string Ultimo(string inicio) => Pedidos().Last(p => p.StartsWith(inicio)).Substring(inicio.Length);

        public void Dispose()
        {
            // Kill, then WaitForExit, so the process is gone before the lock is released to
            // another run.
            processo.Kill();
            processo.WaitForExit();
            close(trava);
        }
    }

    /// <summary>
    /// xUnit creates one ProgramaTef for the whole class and passes it to every test, so one
    /// process serves them all.
    /// </summary>
    public class TefTests : IClassFixture<ProgramaTef>
    {
        private readonly ProgramaTef tef;

        public TefTests(ProgramaTef programa) { tef = programa; }

        /// <summary>Types the texts into the dialog's text boxes, in order, and presses OK.</summary>
        private static void Ok(Form f, params string[] textos)
        {
            // Text boxes are filled in Controls order; more texts than boxes throws
            // IndexOutOfRangeException.
            TextBox[] caixas = f.Controls.OfType<TextBox>().ToArray();
            for (int i = 0; i < textos.Length; i++) caixas[i].Text = textos[i];
            ((Button)f.AcceptButton).PerformClick();
        }

        /// <summary>Runs the action, closing every Mensagem it shows; returns their texts.</summary>
        private static List<string> Mensagens(Action acao)
        {
            List<string> textos = new List<string>();
            Dictionary<Form, int> vistas = new Dictionary<Form, int>();
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // Closed on the second sighting, so each stays open 100 to 200 ms, as read by the operator.
                foreach (Mensagem m in Application.OpenForms.OfType<Mensagem>().Where(f => f.Visible).ToList())
                {
                    // Counts sightings per form instance, so a later Mensagem starts again at 1.
                    vistas[m] = vistas.TryGetValue(m, out int n) ? n + 1 : 1;
                    if (vistas[m] != 2) continue;
                    // The text is the form's first Label.
                    textos.Add(m.Controls.OfType<Label>().First().Text);
                    m.Close();
                }
            };
            timer.Start();
            // The timer is disposed even when acao throws, so no ticks outlive the call.
            try { acao(); } finally { timer.Dispose(); }
            return textos;
        }

        /// <summary>Calls a static method of TEF_discado or TEF_tecban (same API); ref arguments come back in args.</summary>
        private static object Tef(Type classe, string metodo, params object[] args) => classe.GetMethod(metodo).Invoke(null, args);

        /// <summary>
        /// Each DIARIO.TXT line is split on ';'. The tests read field 0 as the NSU printed on the
        /// tape, 1 as the type, 2 as cents and 6 as the state: C after confirmation, X after
        /// cancellation, D after undo.
        /// </summary>
        private static List<string[]> Diario(string raiz) => File.ReadAllLines(raiz + "/DIARIO.TXT").Select(l => l.Split(';')).ToList();

        /// <summary>A new Bematech printer (stubs/ecf); its tape is bin/ecf-bematech-bobina.txt.</summary>
        private static ImpressoraECF Impressora()
        {
            // Removing the bematech files gives each new printer an empty tape.
            foreach (string f in Directory.GetFiles(Banco.Pasta, "ecf-bematech-*")) File.Delete(f);
            return new ImpressoraECF(modeloECF.Bematech, new Configuracoes());
        }

        [Theory]
        [InlineData(typeof(TEF_discado), "/TEF_DIAL", "/SOLVEDEX", "REDE DIAL")]
        [InlineData(typeof(TEF_tecban), "/TEF_DISC", "/CAIXAPDV_TECBAN", "TECBAN")]
        public void Tef_venda_com_comprovante_confirmada_cancelamento_e_administrativo(Type classe, string raiz, string trabalho, string rede)
        {
            ImpressoraECF ecf = Impressora();
            Mensagens(() =>
            {
                Assert.True((bool)Tef(classe, "VerificaGerenciadorTEF"));
                Tef(classe, "TestaTEFAberto", "123", "25,50", ecf, null);
            });
            // The value is sent in cents with no separator: "25,50" becomes 2550.
            Assert.Contains("|002-000 = 123|003-000 = 2550|", tef.Ultimo(raiz + " 000-000 = CRT"));
            string[] venda = Diario(raiz).Last();
            Assert.Equal(new[] { "CRT", "2550", "C" }, new[] { venda[1], venda[2], venda[6] });
            // The confirmation repeats journal fields 0 and 5 in 012-000 and 027-000.
            Assert.Contains("012-000 = " + venda[0] + "|027-000 = " + venda[5] + "|", tef.Ultimo(raiz + " 000-000 = CNF"));
            // The in-operation marker is removed once the sale is finished.
            Assert.False(File.Exists(trabalho + "/EM_OP_TEF.TXT"));
            string bobina = File.ReadAllText(Path.Combine(Banco.Pasta, "ecf-bematech-bobina.txt"));
            Assert.Contains("RELATORIO GERENCIAL", bobina);
            // The tape shows that NSU on exactly two lines.
            Assert.Equal(2, bobina.Split('\n').Count(l => l.Contains("NSU: " + venda[0])));

            // Cancellation of that sale, with the data on its voucher, then confirmed.
            List<string> textos = Mensagens(() =>
            {
                // The cancellation takes the value, the network name and journal fields 0, 3 and
                // 4.
                Assert.True((bool)Tef(classe, "CancelaTransacao", "2550", rede, venda[0], venda[3], venda[4]));
                Assert.True((bool)Tef(classe, "ConfirmaTef", ecf));
            });
            Assert.Contains("CANCELAMENTO APROVADO", textos[0]);
            Assert.Equal("X", Diario(raiz).Single(d => d[0] == venda[0])[6]);

            // An array is passed so the method's ref argument comes back in imprime[0] through
            // reflection.
            object[] imprime = { false };
            Mensagens(() => Assert.Equal(1, Tef(classe, "Administrativo", imprime)));
            Assert.True((bool)imprime[0]);
            // The administrative report written to IMPRIME.TXT counts the cancellation made above.
            Assert.Contains("CANCELADAS: 1", File.ReadAllText(trabalho + "/IMPRIME.TXT"));
            Mensagens(() => Assert.True((bool)Tef(classe, "ConfirmaTef", ecf)));
        }

        [Theory]
        [InlineData(typeof(TEF_discado), "/TEF_DIAL", "/SOLVEDEX")]
        [InlineData(typeof(TEF_tecban), "/TEF_DISC", "/CAIXAPDV_TECBAN")]
        public void Tef_recusa_desfazimento_queda_de_energia_e_aviso(Type classe, string raiz, string trabalho)
        {
            ImpressoraECF ecf = Impressora();
            // Journal lines are counted before the refusal, and 0 if there is no journal yet.
            int vendas = File.Exists(raiz + "/DIARIO.TXT") ? Diario(raiz).Count : 0;
            List<string> textos = Mensagens(() => Tef(classe, "TestaTEFAberto", "124", "6000,00", ecf, null));
            Assert.Contains("TRANSACAO NEGADA - VALOR ACIMA DO LIMITE", textos[0]);
            Assert.StartsWith(raiz + " 000-000 = NCN", tef.Pedidos().Last(p => p.StartsWith(raiz)));
            // A refused sale adds no journal line.
            Assert.Equal(vendas, File.Exists(raiz + "/DIARIO.TXT") ? Diario(raiz).Count : 0);

            // The last request was an undo: the notice shows once.
            textos = Mensagens(() =>
            {
                Assert.True((bool)Tef(classe, "VerificaUltimaTransacao"));
                // The notice shows only once: the second check returns false.
                Assert.False((bool)Tef(classe, "VerificaUltimaTransacao"));
            });
            Assert.StartsWith("Última Transação TEF foi Cancelada", textos.Single());
            Assert.EndsWith("Valor...: 6000,00", textos.Single());

            // Undo of an unconfirmed cheque sale.
            Mensagens(() =>
            {
                Assert.True((bool)Tef(classe, "IniciaTEF"));
                // With the flag true the journal records CHQ; the sale is left unconfirmed for
                // CancelaTef.
                Assert.Equal(1, Tef(classe, "TransacaoTEF", "", "125", "1000", true, null));
                Assert.True((bool)Tef(classe, "CancelaTef", ecf));
                Assert.True((bool)Tef(classe, "EncerraTEF"));
            });
            Assert.Equal(new[] { "CHQ", "D" }, new[] { Diario(raiz).Last()[1], Diario(raiz).Last()[6] });

            // Power loss in the middle of a sale: the recovery undoes it.
            Mensagens(() =>
            {
                Assert.True((bool)Tef(classe, "IniciaTEF"));
                // No confirmation follows, so the sale is still open when QuedaEnergia runs.
                Assert.Equal(1, Tef(classe, "TransacaoTEF", "", "126", "1100", false, null));
            });
            Mensagens(() => Assert.True((bool)Tef(classe, "QuedaEnergia", ecf)));
            // The recovery undoes the open 1100 sale and removes the marker file.
            Assert.Equal(new[] { "1100", "D" }, new[] { Diario(raiz).Last()[2], Diario(raiz).Last()[6] });
            Assert.False(File.Exists(trabalho + "/EM_OP_TEF.TXT"));

            // Power loss before any request: the recovery closes the session, so a new one opens.
            Mensagens(() =>
            {
                Assert.True((bool)Tef(classe, "IniciaTEF"));
                Assert.True((bool)Tef(classe, "QuedaEnergia", ecf));
                // A new IniciaTEF succeeding shows the recovery closed the previous session.
                Assert.True((bool)Tef(classe, "IniciaTEF"));
                Assert.True((bool)Tef(classe, "EncerraTEF"));
            });
        }

        [Fact]
        public void Tef_aprovado_no_PAF_com_o_pagamento_recusado_pela_impressora_e_desfeito()
        {
            // Bematech, and no "Iniciar fechamento" before the card payment: the printer refuses it.
            Banco.Sql("DELETE FROM CONFIG_DADOS;\nINSERT INTO CONFIG_DADOS (CODIGO, DEFINICAO) VALUES (1, '3')");
            // The tape is emptied before the PAF window opens.
            Impressora();
            using (new Operador())
            using (PAF_ECF.PAF paf = new PAF_ECF.PAF())
            {
                paf.Show();
                // Finds the top menu item by text, then its entry by text; First throws if either
                // is missing.
                Action<string, string> menu = (grupo, texto) => paf.MainMenuStrip.Items.OfType<ToolStripMenuItem>().First(m => m.Text == grupo)
                    .DropDownItems.OfType<ToolStripItem>().First(i => i.Text == texto).PerformClick();
                foreach (var (caixa, texto) in new[] { ("txtCodigo", "1"), ("txtDescricao", "PRODUTO 1"), ("txtAliquota", "1800"), ("txtQuantidade", "1"), ("txtPreco", "18,00"), ("txtValor", "18,00") })
                    paf.Controls[caixa].Text = texto;
                menu("Venda", "Abrir cupom");
                menu("Venda", "Vender item");
                Mensagens(() => menu("TEF discado", "Pagamento com cartão"));
            }
            // Once the printer refuses the payment, the approved transaction is undone with NCN.
            Assert.StartsWith("/TEF_DIAL 000-000 = NCN", tef.Pedidos().Last(p => p.StartsWith("/TEF_DIAL")));
            string[] venda = Diario("/TEF_DIAL").Last();
            // 18,00 is 1800 cents, and the journal marks the sale D.
            Assert.Equal(new[] { "CRT", "1800", "D" }, new[] { venda[1], venda[2], venda[6] });
        }

        [Fact]
        public void Amplacard_cartao_venda_cancelamento_saldo_e_itens()
        {
            Janela.Responder<EntraCartao>(f => Ok(f, "1234"));
            TEF_Amplacard amplacard = new TEF_Amplacard();
            // The four typed digits are padded with zeros to 16.
            Assert.Equal("0000000000001234", amplacard.CartaoN);
            Assert.Equal(1, amplacard.VerificaGP());

            string info = "", escolha = "";
            Janela.Responder<Conferencia>(c => { info = c.Texto; Ok(c); });
            // The Conferencia after the selection goes to the handler registered inside, which
            // records escolha; the first one records info.
            Janela.Responder<Selecao>(s =>
            {
                s.Controls.OfType<ListBox>().First().SelectedIndex = 0;
                Janela.Responder<Conferencia>(c => { escolha = c.Texto; Ok(c); });
                Ok(s);
            });
            Assert.Equal(1, amplacard.VerificaCartao());
            Assert.Contains("JOSE DA SILVA", info);
            Assert.Contains("FARMACIA", escolha);
            Assert.Equal(3, amplacard.ParcelaMax);
            // The card's limits are read back: 3 instalments and a 0.1 discount.
            Assert.Equal(0.1f, amplacard.Desconto);

            // Sale with password, prescription and 2 instalments.
            amplacard.ValorVenda = 30.5f;
            amplacard.Itens.Add(new EspelhoItens("7890000000011", 1, 30.5f, 33.9f, "ANALGESICO 500MG"));
            Janela.Responder<TEF_Melreto.Senha>(f => Ok(f, "123456"));
            Janela.Responder<Receita>(f => Ok(f, "01/12/2024", "RX123", "CRM", "12345", "DR PEREIRA"));
            Janela.Responder<Parcela>(f => { f.Controls.OfType<NumericUpDown>().First().Value = 2; Ok(f); });
            string autorizacao = "";
            // The authorization is the first 10 characters after the first ':' of the
            // confirmation.
            Janela.Responder<Conferencia>(c => { autorizacao = c.Texto.Split(':')[1].Substring(0, 10); Ok(c); });
            string cupom = "";
            Assert.Equal(1, amplacard.Vender(ref cupom));
            Assert.Contains("AUTORIZACAO: " + autorizacao, cupom);
            string pedido = tef.Ultimo("/winguest 0305");
            // After the 16-digit card comes a three-digit field and 30,50 as 12 digits of cents
            // (000000003050), then 02 instalments.
            Assert.StartsWith("07295" + "01" + "0000000000001234" + "001" + "000000003050" + "02", pedido);
            // The item is sent at 30,50, the sale price, not 33,90; its code is padded to 16 and
            // the quantity to 5 digits.
            Assert.Contains("01123456|1802" + "0007890000000011" + "00001" + "00003050", pedido);
            // The date loses its slashes, and the prescription fields are padded to 10, 8 and 8.
            Assert.Contains("01122024" + "RX123     " + "CRM     " + "12345   " + "DR PEREIRA", pedido);

            float saldo = 0;
            Assert.Equal(1, amplacard.Saldo(ref saldo));
            // 500 − 30,5 = 469,5; cancelling restores 500.
            Assert.Equal(469.5f, saldo);

            // The authorization is typed without leading zeros, yet the request carries all 10
            // digits.
            Janela.Responder<Autorizacao>(f => Ok(f, autorizacao.TrimStart('0'), "30,50"));
            Janela.Responder<Conferencia>(c => Ok(c));
            cupom = "";
            Assert.Equal(1, amplacard.CancelarVenda(ref cupom));
            Assert.Contains("VALOR: R$ 30,50", cupom);
            Assert.Equal("07295" + "01" + "0000000000001234" + autorizacao + "000000003050", tef.Ultimo("/winguest 0602"));
            Assert.Equal(1, amplacard.Saldo(ref saldo));
            Assert.Equal(500f, saldo);

            // The stand-in's reply of covered items gets a line too short to read, which is skipped.
            string itens = "";
            Janela.Responder<Conferencia>(c => { itens = c.Texto; Ok(c); });
            System.Threading.Tasks.Task curta = System.Threading.Tasks.Task.Run(() =>
            {
                // Waits up to 100 × 20 ms for a reply starting 5301, then appends a line of 4 + 43
                // = 47 characters, which the reader skips.
                for (int i = 0; i < 100 && !Directory.GetFiles("/winguest/RET", "*.RET").Any(r => File.ReadAllText(r).StartsWith("5301")); i++) Thread.Sleep(20);
                File.AppendAllText(Directory.GetFiles("/winguest/RET", "*.RET").Single(), "5301" + "ITEM SEM FABRICANTE".PadRight(43) + "\n");
            });
            Assert.Equal(1, amplacard.ConsultaConveniado());
            // Wait rethrows any failure of the task.
            curta.Wait();
            Assert.Contains("ANALGESICO 500MG 20 COMPRIMIDOS", itens);
            Assert.DoesNotContain("ITEM SEM FABRICANTE", itens);
        }

        [Fact]
        public void Amplacard_recusas()
        {
            Janela.Responder<EntraCartao>(f => Ok(f, "999"));
            // Card 999 is refused at the first check.
            Assert.Equal(0, new TEF_Amplacard().VerificaCartao());

            // A card with no password: the sale above its balance is refused with the reason.
            Janela.Responder<EntraCartao>(f => Ok(f, "5678"));
            TEF_Amplacard amplacard = new TEF_Amplacard();
            Janela.Responder<Selecao>(s => { Janela.Responder<Conferencia>(c => Ok(c)); Ok(s); });
            Janela.Responder<Conferencia>(c => Ok(c));
            Assert.Equal(1, amplacard.VerificaCartao());
            amplacard.ValorVenda = 150;
            amplacard.Itens.Add(new EspelhoItens("7890000000028", 1, 150, 150, "PERFUME"));
            Janela.Responder<Receita>(f => Ok(f));
            bool recusada = false;
            // The refusal message that follows Parcela is caught by the inner handler, which sets
            // recusada.
            Janela.Responder<Parcela>(f => { Janela.Responder<Form>(m => { recusada = true; m.Close(); }); Ok(f); });
            string cupom = "";
            Assert.Equal(0, amplacard.Vender(ref cupom));
            Assert.True(recusada);
            string pedido = tef.Ultimo("/winguest 0305");
            // Offset 23 is just after 5 + 2 + 16 header characters; this card gives 002 where the
            // previous card gave 001.
            Assert.Equal("002", pedido.Substring(23, 3));
            // No Senha handler is registered for this card, and the request carries six zeros from
            // offset 61.
            Assert.Equal("000000", pedido.Substring(61, 6));
        }
    }
}
