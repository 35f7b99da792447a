/*
 * Declares the P/Invoke entry points of BemaFI32.dll, plus one of sign_bema.dll. Each entry
 * returns an int status code, and the helpers turn those codes and the printer's two status bytes
 * into text for the operator. Analisa_iRetorno maps a code to a header and a message from the
 * Retornos table. For -27 it instead calls Analisa_RetornoImpressora, which asks the DLL for ST1
 * and ST2 and passes them to Analisa_Status for a bit-by-bit reading. The only state kept is the
 * read-only tables, so the helpers can be called in any order, but each -27 makes a fresh call
 * into the DLL.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ECF_Bematech
{
    /// <summary>
    /// Entradas da BemaFI32.dll que Funcoes chama, mais os dois auxiliares que traduzem o retorno
    /// (1 = OK) e os bytes de status ST1/ST2 em texto. As saídas "ref string" são buffers
    /// pré-dimensionados pelo chamador (VBByRefStr).
    /// </summary>
    public static class BemaFI32
    {
        /// <summary>
        /// String arguments without MarshalAs go in by value, marshalled with DllImport's default
        /// ANSI character set, so the DLL can only read them; every amount, date and code crosses
        /// as text, not as a number.
        /// </summary>
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_AberturaDoDia(string ValorCompra, string FormaPagamento);
        /// <summary>
        /// VBByRefStr hands the DLL a buffer built from the caller's string, and the caller's
        /// variable receives a new string from that buffer when the call returns, so the buffer is
        /// only as long as the string passed in.
        /// </summary>
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_DataMovimento([MarshalAs(UnmanagedType.VBByRefStr)] ref string Data);
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_DataHoraImpressora([MarshalAs(UnmanagedType.VBByRefStr)] ref string Data, [MarshalAs(UnmanagedType.VBByRefStr)] ref string Hora);
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_FechamentoDoDia();
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_VerificaImpressoraLigada();
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_NumeroSerie([MarshalAs(UnmanagedType.VBByRefStr)] ref string NumeroSerie);
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_GrandeTotal([MarshalAs(UnmanagedType.VBByRefStr)] ref string GrandeTotal);
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_ReducaoZ(string Data, string Hora);
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_AbreCupom(string CGC_CPF);
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_NumeroCupom([MarshalAs(UnmanagedType.VBByRefStr)] ref string NumeroCupom);
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_ContadorCupomFiscalMFD([MarshalAs(UnmanagedType.VBByRefStr)] ref string CuponsEmitidos);
        /// <summary>
        /// Arguments match by position only: all nine are strings, so swapping two of them still
        /// compiles and marshals, and the mismatch shows only in what the DLL receives.
        /// </summary>
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_VendeItemDepartamento(string Codigo, string Descricao, string Aliquota, string ValorUnitario, string Quantidade, string Acrescimo, string Desconto, string IndiceDepartamento, string UnidadeMedida);
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_CancelaItemAnterior();
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_CancelaItemGenerico(string NumeroItem);
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_IniciaFechamentoCupom(string AcrescimoDesconto, string TipoAcrescimoDesconto, string ValorAcrescimoDesconto);
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_EfetuaFormaPagamento(string FormaPagamento, string ValorFormaPagamento);
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_TerminaFechamentoCupom(string Mensagem);
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_CancelaCupom();
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_AbreComprovanteNaoFiscalVinculado(string FormaPagamento, string Valor, string NumeroCupom);
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_UsaComprovanteNaoFiscalVinculado(string Texto);
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_FechaComprovanteNaoFiscalVinculado();
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_RelatorioGerencial(string Texto);
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_FechaRelatorioGerencial();
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_IniciaModoTEF();
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_FinalizaModoTEF();
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_ResetaImpressora();
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_AcionaGaveta();
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_Suprimento(string Valor, string FormaPagamento);
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_Sangria(string Valor);
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_SubTotal([MarshalAs(UnmanagedType.VBByRefStr)] ref string SubTotal);
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_CodigoBarrasCODE128MFD(string Codigo);
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_IdentificaConsumidor(string CPF, string Nome, string Endereco);
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_LeituraX();
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_LeituraXSerial();
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_LeituraMemoriaFiscalReducaoMFD(string ReducaoInicial, string ReducaoFinal, string FlagLeitura);
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_LeituraMemoriaFiscalDataMFD(string DataInicial, string DataFinal, string FlagLeitura);
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_LeituraMemoriaFiscalSerialReducaoMFD(string ReducaoInicial, string ReducaoFinal, string FlagLeitura);
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_LeituraMemoriaFiscalSerialDataMFD(string DataInicial, string DataFinal, string FlagLeitura);
        /// <summary>
        /// Unlike EspelhoMFD, this entry takes TipoGeracao and UnicoArquivo as ints passed by value
        /// as 32-bit integers; the key parameters are plain strings, so the DLL only reads them.
        /// </summary>
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_ArquivoMFD(string Arquivo, string DadoInicial, string DadoFinal, string TipoDownload, string Usuario, int TipoGeracao, string ChavePublica, string ChavePrivada, int UnicoArquivo);
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_EspelhoMFD(string Arquivo, string DadoInicial, string DadoFinal, string TipoDownload, string Usuario, string ChavePublica, string ChavePrivada);
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_NumeroSubstituicoesProprietario([MarshalAs(UnmanagedType.VBByRefStr)] ref string NumeroSubstituicoes);
        /// <summary>
        /// StringBuilder is marshalled as a writable native buffer sized by its capacity, and its
        /// text is copied back on return, so the caller must give it enough capacity before the
        /// call.
        /// </summary>
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_DadosUltimaReducaoMFD(StringBuilder DadosReducao);
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_DataHoraReducao([MarshalAs(UnmanagedType.VBByRefStr)] ref string Data, [MarshalAs(UnmanagedType.VBByRefStr)] ref string Hora);
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_VendaBruta([MarshalAs(UnmanagedType.VBByRefStr)] ref string VendaBruta);
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_NumeroSerieMFD([MarshalAs(UnmanagedType.VBByRefStr)] ref string NumeroSerie);
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_DataHoraGravacaoUsuarioSWBasicoMFAdicional([MarshalAs(UnmanagedType.VBByRefStr)] ref string DataUsuario, [MarshalAs(UnmanagedType.VBByRefStr)] ref string DataSWBasico, [MarshalAs(UnmanagedType.VBByRefStr)] ref string MFAdicional);
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_MarcaModeloTipoImpressoraMFD([MarshalAs(UnmanagedType.VBByRefStr)] ref string Marca, [MarshalAs(UnmanagedType.VBByRefStr)] ref string Modelo, [MarshalAs(UnmanagedType.VBByRefStr)] ref string Tipo);
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_VersaoFirmware([MarshalAs(UnmanagedType.VBByRefStr)] ref string VersaoFirmware);
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_NumeroCaixa([MarshalAs(UnmanagedType.VBByRefStr)] ref string NumeroCaixa);
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_CNPJMFD([MarshalAs(UnmanagedType.VBByRefStr)] ref string CNPJ);
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_InscricaoEstadualMFD([MarshalAs(UnmanagedType.VBByRefStr)] ref string InscricaoEstadual);
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_RelatorioTipo60Mestre();
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_RelatorioTipo60AnaliticoMFD();
        /// <summary>
        /// ref int passes the address of the caller's variable, so the DLL can both read Flag and
        /// overwrite it.
        /// </summary>
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_AtivaDesativaVendaUmaLinhaMFD(ref int Flag);
        /// <summary>
        /// Fills ACK, ST1 and ST2 through pointers to the caller's ints; ST1 and ST2 are the bytes
        /// whose bits BitsST1 and BitsST2 describe.
        /// </summary>
        [DllImport("BemaFI32.dll")]
        public static extern int Bematech_FI_RetornoImpressora(ref int ACK, ref int ST1, ref int ST2);
        /// <summary>
        /// Gera o par de chaves RSA (biblioteca de assinatura sign_bema.dll).
        /// </summary>
        [DllImport("sign_bema.dll")]
        public static extern int genkkey(StringBuilder ChavePublica, StringBuilder ChavePrivada);

        // Textos dos retornos da DLL; 0, -1, -2, -5 e -8 são "Erro", os outros "Atenção".
        static readonly Dictionary<int, string> Retornos = new Dictionary<int, string>
        {
            { 0, "Erro de Comunicação !" }, { -1, "Erro de Execução na Função. Verifique!" },
            { -2, "Parâmetro Inválido !" }, { -3, "Alíquota não programada !" },
            { -4, "Arquivo BemaFI32.INI não encontrado. Verifique!" }, { -5, "Erro ao Abrir a Porta de Comunicação" },
            { -6, "Impressora Desligada ou Desconectada." }, { -7, "Banco Não Cadastrado no Arquivo BemaFI32.ini" },
            { -8, "Erro ao Criar ou Gravar no Arquivo Retorno.txt ou Status.txt." },
            { -18, "Não foi possível abrir arquivo INTPOS.001!" }, { -19, "Parâmetros diferentes!" },
            { -20, "Transação cancelada pelo Operador!" }, { -21, "A Transação não foi aprovada!" },
            { -22, "Não foi possível terminar a Impressão!" }, { -23, "Não foi possível terminar a Operação!" },
            { -24, "Não foi possível terminal a Operação!" }, { -25, "Totalizador não fiscal não programado." },
            { -26, "Transação já Efetuada!" }, { -28, "Não há Informações para serem Impressas!" }
        };
        /// <summary>
        /// Membership here only picks the header word; any code missing from this array, whether or
        /// not Retornos knows it, is labelled "Atenção".
        /// </summary>
        static readonly int[] RetornosErro = { 0, -1, -2, -5, -8 };

        // Texto de cada bit de ST1 e ST2, do bit 0 ao 7; null = bit sem mensagem (pouco papel,
        // cupom aberto).
        static readonly string[] BitsST1 = { "Nº de Parâmetros Inválidos", null, "Comando Inexistente", "CMD não iniciado com ESC", "Impressora em ERRO", "Erro no Relógio", null, "Fim de Papel" };
        /// <summary>
        /// Unlike BitsST1, every ST2 bit has a text, so any set bit in ST2 produces a line.
        /// </summary>
        static readonly string[] BitsST2 = { "Comando não Executado", "CGC/IE não Programados", "Cancelamento ñ Permitido", "Alíquotas lotadas", "Alíquota Não Programada", "CMOS não Volátil", "Memória Fiscal Lotada", "Tipo de Parâmetro Inválido" };

        /// <summary>
        /// Cabeçalho ("Atenção" ou "Erro") + NewLine + o texto do retorno; -27 lê o status.
        /// </summary>
        public static string Analisa_iRetorno(int IRetorno)
        {
            // TryGetValue overwrites this, with null when the code is absent, and string
            // concatenation then treats that null as empty.
            string strRetorno = "";
            // -27 has no fixed text: the message comes from querying the printer at the moment of
            // analysis, so it reflects the current ST1/ST2, not a stored value.
            if (IRetorno == -27)
                strRetorno = Analisa_RetornoImpressora();
            else
                Retornos.TryGetValue(IRetorno, out strRetorno);
            // Example: -5 is in RetornosErro, giving "Erro" + NewLine + "Erro ao Abrir a Porta de
            // Comunicação"; -3 is not, giving "Atenção" + NewLine + "Alíquota não programada !". A
            // code absent from Retornos, such as -9, yields "Atenção" + NewLine with nothing after
            // it.
            return (Array.IndexOf(RetornosErro, IRetorno) >= 0 ? "Erro" : "Atenção") + Environment.NewLine + strRetorno;
        }

        /// <summary>
        /// Uma linha "BIT n - texto\r" por bit ligado de ST1 e depois de ST2; "" sem erro.
        /// </summary>
        public static string Analisa_RetornoImpressora()
        {
            // Initialised because C# requires ref arguments to be definitely assigned before the
            // call.
            int ACK = 0, ST1 = 0, ST2 = 0;
            Bematech_FI_RetornoImpressora(ref ACK, ref ST1, ref ST2);
            // An empty result means that no bit with a message is set in either ST1 or ST2.
            return Analisa_Status(ST1, ST2);
        }

        /// <summary>
        /// Only bits 0 to 7 of each int are tested, so any higher bits are ignored.
        /// </summary>
        public static string Analisa_Status(int ST1, int ST2)
        {
            // Returned as "" when no bit with a message is set.
            string strRetorno = "";
            // ST1 is read before ST2, and within each byte bits go from 7 down to 0. Example: ST1
            // = 0x81 and ST2 = 0x04 give "BIT 7 - Fim de Papel\r", then "BIT 0 - Nº de Parâmetros
            // Inválidos\r", then "BIT 2 - Cancelamento ñ Permitido\r". Bit numbers restart for
            // each byte, so "BIT 0" can appear twice. ST1 bits 1 and 6 are skipped even when set,
            // because their texts are null.
            foreach (var Byte in new[] { Tuple.Create(ST1, BitsST1), Tuple.Create(ST2, BitsST2) })
                for (int Bit = 7; Bit >= 0; Bit--)
                    if ((Byte.Item1 & (1 << Bit)) != 0 && Byte.Item2[Bit] != null)
                        strRetorno = strRetorno + "BIT " + Bit + " - " + Byte.Item2[Bit] + "\r";
            // Lines end in a bare carriage return, not Environment.NewLine.
            return strRetorno;
        }
    }
}
