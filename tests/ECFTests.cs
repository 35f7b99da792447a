/*
 * Exercises each printer driver class through reflection. Nova clears the marca's files and the
 * output folders and resolves the driver type, and F invokes a static Soften_ method by name and
 * returns its string. Each test then checks the returned strings, the ref values written back into
 * the argument arrays, and the text the driver appended to its tape file. Every successful step is
 * asserted to return an empty string, and a non-empty one is expected where the printer must
 * refuse. The tests share the files under Banco.Pasta, so each test that drives a printer calls
 * Nova first to drop what an earlier test left.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The printer drivers (ECF_Bematech, ECF_Daruma, ECF_Elgin, ECF_Epson, ECF_Sweda) through their
    /// Funcoes, against the native stand-ins of stubs/ecf. Each test starts from a new printer and reads the tape bin/ecf-marca-bobina.txt.
    /// </summary>
    public class ECFTests
    {
        /// <summary>
        /// Today in ddMMyy form, passed as both ends of a one-day period to the reading methods
        /// below.
        /// </summary>
        static readonly string Hoje = DateTime.Today.ToString("ddMMyy");

        /// <summary>
        /// One row per driver for MemberData; the string is both the assembly suffix and,
        /// lowercased, the prefix of that driver's files.
        /// </summary>
        public static object[][] Marcas = { new[] { "Bematech" }, new[] { "Daruma" }, new[] { "Elgin" }, new[] { "Epson" }, new[] { "Sweda" } };

        /// <summary>
        /// Deletes every ecf-&lt;marca&gt;- file in Banco.Pasta, so the tape and the state file
        /// start over, then empties the output folders. Type.GetType with throwOnError true
        /// resolves ECF_&lt;marca&gt;.Funcoes in assembly ECF_&lt;marca&gt;, so an absent driver
        /// fails the test here instead of returning null.
        /// </summary>
        static Type Nova(string marca)
        {
            foreach (string f in Directory.GetFiles(Banco.Pasta, "ecf-" + marca.ToLower() + "-*")) File.Delete(f);
            LimpaArquivos();
            return Type.GetType("ECF_" + marca + ".Funcoes, ECF_" + marca, true);
        }

        /// <summary>Empties bin/nAssinado, the folder the build makes, and drops bin/Assinado.</summary>
        public static void LimpaArquivos()
        {
            // Only files at the folder's top level are deleted, and GetFiles throws if the folder
            // is missing.
            foreach (string f in Directory.GetFiles(Path.Combine(Banco.Pasta, "nAssinado"))) File.Delete(f);
            // Recursive delete, so signed output from an earlier test cannot satisfy the
            // assertions on Assinado.
            if (Directory.Exists(Path.Combine(Banco.Pasta, "Assinado"))) Directory.Delete(Path.Combine(Banco.Pasta, "Assinado"), true);
        }

        /// <summary>
        /// Read whole so that assertions can search across lines and match patterns spanning
        /// several of them.
        /// </summary>
        static string Bobina(string marca) => File.ReadAllText(Path.Combine(Banco.Pasta, "ecf-" + marca.ToLower() + "-bobina.txt"));

        /// <summary>
        /// Takes a path relative to Banco.Pasta, such as "nAssinado/Retorno.txt".
        /// </summary>
        static string Arquivo(string nome) => File.ReadAllText(Path.Combine(Banco.Pasta, nome));

        /// <summary>
        /// Looks up the public static method by name and invokes it with a as the argument array.
        /// When a caller passes its own object[], it binds directly to the params parameter instead
        /// of being wrapped, so ref and out results written by Invoke land in the caller's array.
        /// If the type lacks the name, GetMethod returns null and the call throws.
        /// </summary>
        static string F(Type t, string metodo, params object[] a) => (string)t.GetMethod(metodo).Invoke(null, a);

        /// <summary>
        /// Sells one unit at valor and pays exactly valor with forma, so there is no change and
        /// every step must return empty; tests use it when they need a finished coupon.
        /// </summary>
        static void Venda(Type t, string forma, float valor)
        {
            Assert.Equal("", F(t, "Soften_AbreCupom", "", "", ""));
            Assert.Equal("", F(t, "Soften_VenderItem", "7892", "FEIJAO", "FF", 1f, valor, "KG", 0f));
            Assert.Equal("", F(t, "Soften_IniciaFechamentoCupom", 0f));
            Assert.Equal("", F(t, "Soften_FormaPagamento", forma, valor));
            Assert.Equal("", F(t, "Soften_FechaCupom", ""));
        }

        [Theory]
        [MemberData(nameof(Marcas))]
        public void CupomLeituraXReducaoZ(string marca)
        {
            // Worked totals: ARROZ at 2 × 5,50 = 11,00 plus FEIJAO at 3,25 give a gross of 14,25,
            // and FEIJAO carries a 0,25 discount. Cancelling item 1 removes 11,00, leaving 3,00 to
            // pay, so 10,00 in cash leaves 7,00 change. These are the 1425, 1100, 300 and 3
            // asserted below.
            Type t = Nova(marca);
            object[] abre = { "12345678909", "", "" };
            Assert.Equal("", F(t, "Soften_AbreCupom", abre));
            // Invoke wrote the two ref results back into abre; slot 0 keeps the customer document,
            // and slots 1 and 2 must both read 000001 on a fresh printer.
            Assert.Equal(new object[] { "000001", "000001" }, abre.Skip(1));
            Assert.Equal("", F(t, "Soften_VenderItem", "7891", "ARROZ", "1800", 2f, 5.5f, "UN", 0f));
            Assert.Equal("", F(t, "Soften_VenderItem", "7892", "FEIJAO", "FF", 1f, 3.25f, "KG", 0.25f));
            Assert.Equal("", F(t, "Soften_CancelaItem", 1));
            // Subtotal and consumer identification are checked only for the first three marcas;
            // the subtotal of 3 is 3,25 − 0,25, since item 1 was cancelled.
            if (marca == "Bematech" || marca == "Daruma" || marca == "Elgin")
            {
                object[] total = { 0f };
                Assert.Equal("", F(t, "Soften_CupomSubtotal", total));
                Assert.Equal(3f, total[0]);
                Assert.Equal("", F(t, "Soften_IdentificaConsumidor", "12345678909", "FULANO", "RUA A"));
            }
            Assert.Equal("", F(t, "Soften_IniciaFechamentoCupom", 0f));
            Assert.Equal("", F(t, "Soften_FormaPagamento", "Dinheiro", 10f));
            Assert.Equal("", F(t, "Soften_FechaCupom", "Volte sempre"));
            object[] gt = { "" };
            Assert.Equal("", F(t, "Soften_GrandeTotal", gt));
            // The grand total is compared in cents: 1425 is the 14,25 gross, so the cancelled
            // item's value is included.
            if (marca != "Epson") Assert.Equal(1425, decimal.Parse((string)gt[0]));     // Epson's GrandeTotal reads nothing back
            // The movement day moved back to yesterday in the printer's state: a Z is pending.
            string estado = Path.Combine(Banco.Pasta, "ecf-" + marca.ToLower() + "-estado.dat");
            // Kept so the state file can be restored after the pending-Z probe.
            byte[] antes = File.ReadAllBytes(estado);
            // Code page 28591 maps each byte to one char and back unchanged, so the edit below
            // rewrites only the 8 date characters and leaves every other byte of the state as it
            // was.
            string texto = System.Text.Encoding.GetEncoding(28591).GetString(antes);
            // If today's yyyyMMdd is not in the state, IndexOf returns -1 and Remove throws, which
            // fails the test.
            int dia = texto.IndexOf(DateTime.Today.ToString("yyyyMMdd"));
            // The replacement date has the same 8 characters, so no other offset in the file
            // moves.
            File.WriteAllBytes(estado, System.Text.Encoding.GetEncoding(28591).GetBytes(texto.Remove(dia, 8).Insert(dia, DateTime.Today.AddDays(-1).ToString("yyyyMMdd"))));
            object[] pendente = { false };
            Assert.Equal("", F(t, "Soften_ReducaoZPendente", pendente));
            Assert.Equal(marca != "Epson", (bool)pendente[0]);     // Epson's check reports nothing pending
            // Restores the original bytes so the X and Z below run on today's movement.
            File.WriteAllBytes(estado, antes);
            Assert.Equal("", F(t, "Soften_LeituraX"));
            Assert.Equal("", F(t, "Soften_ReducaoZ"));
            Assert.NotEqual("", F(t, "Soften_AbreCupom", "", "", ""));     // the day is closed by its Z

            string bobina = Bobina(marca);
            foreach (string s in new[] { "CPF/CNPJ consumidor: 12345678909", "001 7891 ARROZ", "CANCELAMENTO ITEM 001", "desconto item", "Volte sempre", "LEITURA X", "REDUCAO Z" })
                Assert.Contains(s, bobina);
            // " +" accepts any run of spaces, so each driver's column padding does not matter.
            Assert.Matches(@"VENDA BRUTA +14,25", bobina);
            // 10,00 paid minus the 3,00 due.
            Assert.Matches(@"TROCO R\$ +7,00", bobina);
            if (marca == "Elgin") return;           // Elgin's DadosReducao reads nothing back

            // Soften_DadosReducao takes one string ref parameter per field. It is invoked directly
            // rather than through F, so its return value is not checked, and every slot starts as
            // an empty string.
            MethodInfo m = t.GetMethod("Soften_DadosReducao");
            object[] a = m.GetParameters().Select(p => (object)"").ToArray();
            m.Invoke(null, a);
            // Reads the value written into the slot of the parameter named n, using its Position
            // as the array index.
            Func<string, string> z = n => (string)a[m.GetParameters().First(p => p.Name == n).Position];
            // Expected: one Z; COO 3 after the coupon, the X and the Z; one coupon; gross 1425;
            // cancelled 1100; final grand total 1425 from an initial 0; and VENDAF 300, the FEIJAO
            // line's net 3,00.
            Assert.Equal(new decimal[] { 1, 3, 1, 1425, 1100, 1425, 0, 300 }, new[] { "CRZ", "COO", "CCF", "VENDABRUTA", "VENDACANCELADA", "GTFINAL", "GTINICIAL", "VENDAF" }.Select(n => decimal.Parse(z(n))));
            foreach (string data in new[] { "DTMOVIMENTO", "DTEMISSAO", "DATASB" })
                Assert.Equal(DateTime.Today.ToString("yyyyMMdd"), z(data));
            // Trimmed, ALIQ1 must hold 1800, the rate code the ARROZ line was sold under.
            Assert.Equal("1800", z("ALIQ1").Trim());
        }

        [Theory]
        [MemberData(nameof(Marcas))]
        public void ComunicacaoStatusSerieNumeroCupom(string marca)
        {
            Type t = Nova(marca);
            // Both calls are made only where the driver type declares them; AbreComunicacao gets
            // the argument 1 and DefineECF none.
            foreach (string m in new[] { "Soften_AbreComunicacao", "Soften_DefineECF" })
                if (t.GetMethod(m) != null) Assert.Equal("", F(t, m, m == "Soften_DefineECF" ? new object[0] : new object[] { 1 }));
            Assert.Equal("", F(t, "Soften_VerificaLigado"));
            Assert.Equal("", F(t, "Soften_ResetaImpressora"));
            object[] serie = { "" }, cupom = { "" };
            Assert.Equal("", F(t, "Soften_NumeroSerie", serie));
            // The trimmed serial must be the first two letters of marca in upper case followed by
            // exactly 12 digits.
            Assert.Matches("^" + marca.Substring(0, 2).ToUpper() + @"\d{12}$", ((string)serie[0]).Trim());
            // A sale puts a coupon on the tape, so the tape header can be checked and the coupon
            // number read.
            Venda(t, "Dinheiro", 1f);
            // The upper-case marca followed by three spaces must appear on the tape, and the
            // serial must appear there too.
            Assert.Contains(marca.ToUpper() + "   ", Bobina(marca));
            Assert.Contains(((string)serie[0]).Trim(), Bobina(marca));
            Assert.Equal("", F(t, "Soften_NumeroCupom", cupom));
            Assert.Equal("000001", cupom[0]);
        }

        [Theory]
        [InlineData("Bematech", "70,00")]
        [InlineData("Daruma", "70,00")]
        [InlineData("Epson", "70,00")]
        [InlineData("Sweda", "70,00")]
        public void AberturaSuprimentoSangriaGavetaFechamento(string marca, string suprimentos)
        {
            Type t = Nova(marca);
            Assert.Equal("", F(t, "Soften_Abertuadodia", 50f, "Dinheiro"));
            Assert.Equal("", F(t, "Soften_CaixaSuprimento", 20f, "Dinheiro"));
            Assert.Equal("", F(t, "Soften_CaixaSangria", 10f));
            Assert.Equal("", F(t, "Soften_Gaveta"));
            Assert.Equal("", F(t, "Soften_LeituraX"));
            Assert.Equal("", F(t, "Soften_Fechamentododia"));
            string bobina = Bobina(marca);
            // The 50 opening float plus the 20 supply make the 70,00 total each marca is given;
            // the 10 withdrawal shows as SANGRIAS 10,00.
            Assert.Matches("SUPRIMENTOS +" + suprimentos, bobina);
            Assert.Matches("SANGRIAS +10,00", bobina);
            Assert.Contains("[gaveta acionada]", bobina);
            // Fechamentododia must print a Z on the tape.
            Assert.Contains("REDUCAO Z", bobina);
        }

        [Theory]
        [MemberData(nameof(Marcas))]
        public void VinculadoEGerencial(string marca)
        {
            Type t = Nova(marca);
            // A card sale comes first, since the linked receipt is issued for that payment.
            Venda(t, "Cartao", 12f);
            // Slot 0 names the payment the receipt is linked to, and slot 1 holds its text with
            // CRLF breaks; as an object[] it binds directly as the argument array.
            object[] texto = { "Cartao", "VIA DO CLIENTE\r\nAUTORIZACAO 123456" };
            Assert.Equal("", F(t, "Soften_CupomVinculado", texto));
            // Lines are LF-separated, and the second one is checked on the tape below.
            Assert.Equal("", F(t, "Soften_Gerencial", "PRIMEIRA LINHA\nSEGUNDA LINHA"));
            Venda(t, "Dinheiro", 1f);                 // the report was closed
            string bobina = Bobina(marca);
            foreach (string s in new[] { "COMPROVANTE CREDITO OU DEBITO", "AUTORIZACAO 123456", "FIM DO COMPROVANTE", "RELATORIO GERENCIAL", "SEGUNDA LINHA", "FIM DO RELATORIO" })
                Assert.Contains(s, bobina);
        }

        [Theory]
        [InlineData("Bematech")]
        [InlineData("Daruma")]
        [InlineData("Elgin")]
        public void TicketPreVenda(string marca)
        {
            Type t = Nova(marca);
            // One call prints a ticket with the code as CODE128, inside a report closed by FIM DO
            // RELATORIO.
            Assert.Equal("", F(t, "Soften_CodigoBarra", "000123"));
            string bobina = Bobina(marca);
            Assert.Contains("APRESENTE NO CAIXA", bobina);
            Assert.Contains("[CODE128 000123]", bobina);
            Assert.Contains("FIM DO RELATORIO", bobina);
        }

        [Fact]
        public void ModoTEF()
        {
            Type t = Nova("Bematech");
            // Called directly on the type, since only this driver is checked for TEF mode; the two
            // markers must sit on adjacent lines of the tape.
            Assert.Equal("", ECF_Bematech.Funcoes.Soften_IniciaModoTEF());
            Assert.Equal("", ECF_Bematech.Funcoes.Soften_FinalizaModoTEF());
            Assert.Contains("[modo TEF iniciado]\n[modo TEF finalizado]", Bobina("Bematech"));
        }

        [Theory]
        [MemberData(nameof(Marcas))]
        public void CancelaCupomAbertoEUltimo(string marca)
        {
            Type t = Nova(marca);
            object[] cupom = { "" };
            Assert.Equal("", F(t, "Soften_AbreCupom", "", "", ""));
            Assert.Equal("", F(t, "Soften_VenderItem", "7891", "ARROZ", "1800", 1f, 5.5f, "UN", 0f));
            Assert.Equal("", F(t, "Soften_VenderItem", "7892", "FEIJAO", "FF", 1f, 2f, "KG", 0f));
            // Cancels the last item sold, item 002.
            Assert.Equal("", F(t, "Soften_CancelaItemAnterior"));
            Assert.Contains("CANCELAMENTO ITEM 002", Bobina(marca));
            // The coupon is still open, so this cancels it; the number written back into cupom is
            // not checked here.
            Assert.Equal("", F(t, "Soften_CancelaCupom", cupom));
            Venda(t, "Dinheiro", 2f);
            // This time it cancels the last closed coupon, the second one since Nova, so 000002
            // comes back.
            Assert.Equal("", F(t, "Soften_CancelaCupom", cupom));
            Assert.Equal("000002", cupom[0]);
            Assert.NotEqual("", F(t, "Soften_CancelaCupom", cupom));   // no closed coupon left to cancel
            // The lines must match exactly: one CUPOM FISCAL CANCELADO for the open coupon and one
            // for the closed one, so a line ending in \r would not count.
            Assert.Equal(2, Bobina(marca).Split('\n').Count(l => l == "CUPOM FISCAL CANCELADO"));
        }

        static void Chave()
        {
            // The key is reused across runs: openssl generates a 1024-bit RSA key only when the
            // file is absent, and WaitForExit makes sure the file exists before anything is
            // signed.
            string chave = Path.Combine(Banco.Pasta, "soften.key");
            if (!File.Exists(chave)) Process.Start("openssl", "genrsa -out \"" + chave + "\" 1024").WaitForExit();
        }

        [Fact]
        public void LeiturasPAFBematechSintegraEAssinatura()
        {
            Nova("Bematech");
            Chave();
            // 14,25 is sold so that the Z's gross reads 1425.
            Venda(typeof(ECF_Bematech.Funcoes), "Dinheiro", 14.25f);
            Assert.Equal("", ECF_Bematech.Funcoes.Soften_ReducaoZ());
            Assert.Equal("", ECF_Bematech.Funcoes.Soften_Sintegra60M());
            // Retorno.txt is read by fixed columns: the gross 1425, zero-padded to 15 digits, from
            // index 37; the reduction counter 0001 from index 48; the emission date from index 44.
            string[] m60 = File.ReadAllLines(Path.Combine(Banco.Pasta, "nAssinado", "Retorno.txt"));
            Assert.Equal("000000000001425", m60.First(l => l.StartsWith("Venda Bruta")).Substring(37, 15));
            Assert.Equal("0001", m60.First(l => l.StartsWith("Contador de redu")).Substring(48, 4));
            Assert.Equal(DateTime.Today, DateTime.Parse(m60.First(l => l.StartsWith("Data de emiss")).Substring(44, 8)));
            Assert.Equal("", ECF_Bematech.Funcoes.Soften_Sintegra60A());
            Assert.Contains("Aliquota F..", Arquivo("nAssinado/Retorno.txt"));
            // In these calls a first argument of 1 goes with counter ranges (CRZ or COO strings),
            // and 2 goes with date ranges from Hoje to Hoje.
            Assert.Equal("", ECF_Bematech.Funcoes.Soften_LMFC(1, "0001", "0001"));
            Assert.Contains("LEITURA MEMORIA FISCAL COMPLETA", Bobina("Bematech"));
            Assert.Equal("", ECF_Bematech.Funcoes.Soften_LMFSEspelho(2, Hoje, Hoje));
            Assert.Contains("REDUCOES NO PERIODO: 1", Arquivo("nAssinado/Retorno.txt"));
            Assert.Equal("", ECF_Bematech.Funcoes.Soften_LMFCCotepe(1, "0001", "0001"));
            // COO 000002 is the Z, the document that followed the sale.
            Assert.Contains("E12|0001|000002|", Arquivo("nAssinado/COTEPE_MF.txt"));
            Assert.Equal("", ECF_Bematech.Funcoes.Soften_MFDEspelho(1, "000001", "000001"));
            string espelho = Arquivo("nAssinado/EspelhoMFD.txt");
            Assert.Contains("FEIJAO", espelho);
            // The COO range 000001 to 000001 covers the sale only, so the Z, COO 2, is absent.
            Assert.DoesNotContain("REDUCAO Z", espelho);
            Assert.Equal("", ECF_Bematech.Funcoes.Soften_MFDCotepe(2, Hoje, Hoje));
            Assert.Contains("E21|", Arquivo("nAssinado/COTEPE_MFD.txt"));
            Assert.Equal("", ECF_Bematech.Funcoes.Soften_LeituraXSerial());

            // The signing routine from the other driver's assembly also handles these files; it
            // returns one line per signed file, must leave nAssinado empty and writes into
            // Assinado.
            string assinados = ECF_Daruma.Funcoes.AssinarArquivos();
            Assert.Equal(4, assinados.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Length);
            Assert.Empty(Directory.GetFiles(Path.Combine(Banco.Pasta, "nAssinado")));
            // A 1024-bit key gives a 128-byte signature, which is 256 hex digits after the EAD
            // prefix on the last line.
            Assert.Matches("^EAD[0-9A-F]{256}$", File.ReadAllLines(Path.Combine(Banco.Pasta, "Assinado", "Retorno.txt")).Last());
            // The published key must show a 256-hex-digit modulus and the exponent 10001 hex
            // (65537), zero-padded.
            Assert.Matches("<modulo>[0-9A-F]{256}</modulo><expoente_publico>0+10001</expoente_publico>", Arquivo("Assinado/Norsadex Nornedor Garrifen Me.xml"));
        }

        [Fact]
        public void LeiturasPAFDaruma()
        {
            Nova("Daruma");
            Venda(typeof(ECF_Daruma.Funcoes), "Dinheiro", 3f);
            Assert.Equal("", ECF_Daruma.Funcoes.Soften_ReducaoZ());
            Assert.Equal("", ECF_Daruma.Funcoes.Soften_LeituraXSerial());
            Assert.Contains("LEITURA X", Arquivo("nAssinado/LeituraX.txt"));
            // Here LMFS takes CRZ strings, LMFCEspelho takes dates, and LMFCCotepe takes 2 with
            // dates.
            Assert.Equal("", ECF_Daruma.Funcoes.Soften_LMFS("0001", "0001"));
            Assert.Contains("LEITURA MEMORIA FISCAL SIMPLIFICADA", Bobina("Daruma"));
            Assert.Equal("", ECF_Daruma.Funcoes.Soften_LMFCEspelho(Hoje, Hoje));
            Assert.Contains("REDUCAO Z  MOVIMENTO", Arquivo("nAssinado/LMF.txt"));
            Assert.Equal("", ECF_Daruma.Funcoes.Soften_LMFCCotepe(2, Hoje, Hoje));
            Assert.Contains("E13|0001|F  SUBSTITUICAO|300", Arquivo("nAssinado/COTEPE_MF.txt"));
            // The COO range 000001 to 000002 includes the Z this time.
            Assert.Equal("", ECF_Daruma.Funcoes.Soften_MFDEspelho(1, "000001", "000002"));
            Assert.Contains("REDUCAO Z", Arquivo("nAssinado/ESPELHO_MFD.txt"));
            Assert.Equal("", ECF_Daruma.Funcoes.Soften_MFDCotepe(1, "000001", "000001"));
            Assert.Contains("E21|", Arquivo("nAssinado/COTEPE_MFD.txt"));
            string h = "", a = "";
            // MD5 fills a through its ref parameter. The expected value is the file's MD5 in
            // uppercase hex: BitConverter.ToString gives pairs like "AB-CD", and Replace drops the
            // dashes. h is not checked.
            ECF_Daruma.Funcoes.MD5(Path.Combine(Banco.Pasta, "nAssinado", "LMF.txt"), ref h, ref a);
            using (var md5 = System.Security.Cryptography.MD5.Create())
                Assert.Equal(BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(Path.Combine(Banco.Pasta, "nAssinado", "LMF.txt")))).Replace("-", ""), a);
        }

        [Fact]
        public void DecodificacaoDosErros()
        {
            string nl = Environment.NewLine;
            // Code 0 decodes to a communication error and -3 to an aliquota not programmed; each
            // text is a heading, a newline and the message.
            Assert.Equal("Erro" + nl + "Erro de Comunicação !", ECF_Bematech.BemaFI32.Analisa_iRetorno(0));
            Assert.Equal("Atenção" + nl + "Alíquota não programada !", ECF_Bematech.BemaFI32.Analisa_iRetorno(-3));
            // An unlisted code such as -99 yields the heading alone.
            Assert.Equal("Atenção" + nl, ECF_Sweda.Sweda.Analisa_iRetorno(-99));
            // Status byte 0xD2 includes bits 7 and 4, and the second byte 0x10 is bit 4; each
            // decoded bit is one line ending in \r.
            Assert.Equal("BIT 7 - Fim de Papel\rBIT 4 - Impressora em ERRO\rBIT 4 - Alíquota Não Programada\r", ECF_Bematech.BemaFI32.Analisa_Status(0xD2, 0x10));
            // For this decoder, 1 gives an empty string and 0 an error text.
            Assert.Equal("", ECF_Daruma.DarumaFramework.Confere_Erro(1));
            Assert.StartsWith("Erro" + nl, ECF_Daruma.DarumaFramework.Confere_Erro(0));

            // A command the printer refuses: status bits for the Bematech-style APIs, each helper.
            string recusado = "Atenção" + nl + "BIT 0 - Comando não Executado\r";
            // Selling with no coupon open is refused. Three drivers report it through status bit
            // 0, and the other two give the texts below; each call gets a fresh printer from Nova.
            foreach (string marca in new[] { "Bematech", "Elgin", "Sweda" })
                Assert.Equal(recusado, F(Nova(marca), "Soften_VenderItem", "1", "X", "FF", 1f, 1f, "UN", 0f));
            Assert.StartsWith("Erro" + nl, F(Nova("Daruma"), "Soften_VenderItem", "1", "X", "FF", 1f, 1f, "UN", 0f));
            Assert.Equal("Erro ao executar comando!", F(Nova("Epson"), "Soften_VenderItem", "1", "X", "FF", 1f, 1f, "UN", 0f));

            Type t = Nova("Bematech");
            Assert.Equal("", F(t, "Soften_AbreCupom", "", "", ""));
            // Sixteen items with rate codes 0101 to 0116, from (100 + i) formatted to four digits,
            // all sell.
            for (int i = 1; i <= 16; i++)
                Assert.Equal("", F(t, "Soften_VenderItem", "1", "X", (100 + i).ToString("0000"), 1f, 1f, "UN", 0f));
            Assert.Equal("Atenção" + nl + "Alíquota não programada !", F(t, "Soften_VenderItem", "1", "X", "0200", 1f, 1f, "UN", 0f));
            // Item 17 was never registered because its sale failed, and cancelling it is refused
            // through status bit 2.
            Assert.Equal("Atenção" + nl + "BIT 2 - Cancelamento ñ Permitido\r", F(t, "Soften_CancelaItem", 17));
        }
    }
}
