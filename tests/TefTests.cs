using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using TEF_Melreto;
using Xunit;

namespace Tests
{
    /// <summary>Runs the TEF stand-in (bin/GerenciadorTEF.exe) with empty journals while the TEF tests run.</summary>
    public class ProgramaTef : IDisposable
    {
        private readonly Process processo;
        private readonly List<string> pedidos = new List<string>();

        public ProgramaTef()
        {
            foreach (string d in new[] { "/TEF_DIAL/DIARIO.TXT", "/TEF_DISC/DIARIO.TXT", "/winguest/DIARIO.TXT" }) File.Delete(d);
            processo = Process.Start(new ProcessStartInfo("mono", Path.Combine(Banco.Pasta, "GerenciadorTEF.exe")) { UseShellExecute = false, RedirectStandardOutput = true });
            processo.OutputDataReceived += (s, e) => { lock (pedidos) if (e.Data != null) pedidos.Add(e.Data); };
            processo.BeginOutputReadLine();
            for (int i = 0; i < 100 && Pedidos().Count == 0; i++) Thread.Sleep(100);
        }

        /// <summary>The requests the stand-in has read so far, one line each ("|" for line breaks).</summary>
        public List<string> Pedidos() { lock (pedidos) return pedidos.ToList(); }

        /// <summary>The last request read that starts with the given text.</summary>
        public string Ultimo(string inicio) => Pedidos().Last(p => p.StartsWith(inicio)).Substring(inicio.Length);

        public void Dispose()
        {
            processo.Kill();
            processo.WaitForExit();
        }
    }

    public class TefTests : IClassFixture<ProgramaTef>
    {
        private readonly ProgramaTef tef;

        public TefTests(ProgramaTef programa) { tef = programa; }

        /// <summary>Types the texts into the dialog's text boxes, in order, and presses OK.</summary>
        private static void Ok(Form f, params string[] textos)
        {
            TextBox[] caixas = f.Controls.OfType<TextBox>().ToArray();
            for (int i = 0; i < textos.Length; i++) caixas[i].Text = textos[i];
            ((Button)f.AcceptButton).PerformClick();
        }

        [Fact]
        public void Amplacard_cartao_venda_cancelamento_saldo_e_itens()
        {
            Janela.Responder<EntraCartao>(f => Ok(f, "1234"));
            TEF_Amplacard amplacard = new TEF_Amplacard();
            Assert.Equal("0000000000001234", amplacard.CartaoN);
            Assert.Equal(1, amplacard.VerificaGP());

            string info = "", escolha = "";
            Janela.Responder<Conferencia>(c => { info = c.Texto; Ok(c); });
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
            Assert.Equal(0.1f, amplacard.Desconto);

            // Sale with password, prescription and 2 instalments.
            amplacard.ValorVenda = 30.5f;
            amplacard.Itens.Add(new EspelhoItens("7890000000011", 1, 30.5f, 33.9f, "ANALGESICO 500MG"));
            Janela.Responder<TEF_Melreto.Senha>(f => Ok(f, "123456"));
            Janela.Responder<Receita>(f => Ok(f, "01/12/2024", "RX123", "CRM", "12345", "DR PEREIRA"));
            Janela.Responder<Parcela>(f => { f.Controls.OfType<NumericUpDown>().First().Value = 2; Ok(f); });
            Janela.Responder<Conferencia>(c => Ok(c));
            string cupom = "";
            Assert.Equal(1, amplacard.Vender(ref cupom));
            Assert.Contains("AUTORIZACAO: 0000000001", cupom);
            string pedido = tef.Ultimo("/winguest 0305");
            Assert.StartsWith("07295" + "01" + "0000000000001234" + "001" + "000000003050" + "02", pedido);
            Assert.Contains("01123456|1802" + "0007890000000011" + "00001" + "00003050", pedido);
            Assert.Contains("01122024" + "RX123     " + "CRM     " + "12345   " + "DR PEREIRA", pedido);

            float saldo = 0;
            Assert.Equal(1, amplacard.Saldo(ref saldo));
            Assert.Equal(469.5f, saldo);

            Janela.Responder<Autorizacao>(f => Ok(f, "1", "30,50"));
            Janela.Responder<Conferencia>(c => Ok(c));
            cupom = "";
            Assert.Equal(1, amplacard.CancelarVenda(ref cupom));
            Assert.Contains("VALOR: R$ 30,50", cupom);
            Assert.Equal("07295" + "01" + "0000000000001234" + "0000000001" + "000000003050", tef.Ultimo("/winguest 0602"));
            Assert.Equal(1, amplacard.Saldo(ref saldo));
            Assert.Equal(500f, saldo);

            string itens = "";
            Janela.Responder<Conferencia>(c => { itens = c.Texto; Ok(c); });
            Assert.Equal(1, amplacard.ConsultaConveniado());
            Assert.Contains("ANALGESICO 500MG 20 COMPRIMIDOS", itens);
        }
    }
}
