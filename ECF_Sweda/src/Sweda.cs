/*
 * Binds the CONVECF.DLL exports that Funcoes calls and turns their results into operator text.
 * Each export returns an int that is compared with SUCESSO, and queries hand back their values by
 * writing into StringBuilder arguments. Analisa_iRetorno passes every code except -27 straight to
 * BemaFI32.Analisa_iRetorno. For -27 it reads the printer status through ECF_RetornoImpressora and
 * has BemaFI32.Analisa_Status describe the ST1 and ST2 bytes, so the wording matches the Bematech
 * driver's.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace ECF_Sweda
{
    /// <summary>
    /// Entradas da CONVECF.DLL que Funcoes chama (as saídas são StringBuilder), mais os dois
    /// auxiliares que traduzem o retorno (SUCESSO = 1) e o status. A CONVECF segue a API da
    /// Bematech, com os mesmos retornos e bits de status, então os textos são os de BemaFI32.
    /// </summary>
    public static class Sweda
    {
        /// <summary>
        /// Compared with the int each export returns; Analisa_iRetorno turns any other code into a
        /// message.
        /// </summary>
        public const int SUCESSO = 1;

        /// <summary>
        /// The string parameters use the DllImport default character set, so .NET passes them to
        /// the DLL as ANSI, null-terminated text. The DLL is loaded by name on the first call to
        /// any of these exports.
        /// </summary>
        [DllImport("CONVECF.DLL")]
        public static extern int ECF_AbrePortaSerial();
        [DllImport("CONVECF.DLL")]
        public static extern int ECF_AberturaDoDia(string ValorCompra, string FormaPagamento);
        [DllImport("CONVECF.DLL")]
        public static extern int ECF_FechamentoDoDia();
        [DllImport("CONVECF.DLL")]
        public static extern int ECF_VerificaImpressoraLigada();
        /// <summary>
        /// Output parameters are StringBuilder buffers. The native code writes into a buffer of the
        /// builder's current capacity, so the caller must make that capacity large enough before
        /// the call; the text is copied back when the call returns.
        /// </summary>
        [DllImport("CONVECF.DLL")]
        public static extern int ECF_NumeroSerie(StringBuilder NumeroSerie);
        [DllImport("CONVECF.DLL")]
        public static extern int ECF_GrandeTotal(StringBuilder GrandeTotal);
        [DllImport("CONVECF.DLL")]
        public static extern int ECF_LeituraX();
        [DllImport("CONVECF.DLL")]
        public static extern int ECF_ReducaoZ(string Data, string Hora);
        [DllImport("CONVECF.DLL")]
        public static extern int ECF_AbreCupom(string CGC_CPF);
        [DllImport("CONVECF.DLL")]
        public static extern int ECF_RetornaCOO(StringBuilder COO);
        [DllImport("CONVECF.DLL")]
        public static extern int ECF_ContadorCupomFiscalMFD(StringBuilder CuponsEmitidos);
        [DllImport("CONVECF.DLL")]
        public static extern int ECF_VendeItemDepartamento(string Codigo, string Descricao, string Aliquota, string ValorUnitario, string Quantidade, string Acrescimo, string Desconto, string IndiceDepartamento, string UnidadeMedida);
        [DllImport("CONVECF.DLL")]
        public static extern int ECF_CancelaItemAnterior();
        [DllImport("CONVECF.DLL")]
        public static extern int ECF_CancelaItemGenerico(string NumeroItem);
        [DllImport("CONVECF.DLL")]
        public static extern int ECF_IniciaFechamentoCupom(string AcrescimoDesconto, string TipoAcrescimoDesconto, string ValorAcrescimoDesconto);
        [DllImport("CONVECF.DLL")]
        public static extern int ECF_EfetuaFormaPagamento(string FormaPagamento, string ValorFormaPagamento);
        [DllImport("CONVECF.DLL")]
        public static extern int ECF_TerminaFechamentoCupom(string Mensagem);
        [DllImport("CONVECF.DLL")]
        public static extern int ECF_CancelaCupom();
        [DllImport("CONVECF.DLL")]
        public static extern int ECF_IdentificaConsumidor(string CPF, string Nome, string Endereco);
        [DllImport("CONVECF.DLL")]
        public static extern int ECF_AbreComprovanteNaoFiscalVinculado(string FormaPagamento, string Valor, string NumeroCupom);
        [DllImport("CONVECF.DLL")]
        public static extern int ECF_UsaComprovanteNaoFiscalVinculado(string Texto);
        [DllImport("CONVECF.DLL")]
        public static extern int ECF_FechaComprovanteNaoFiscalVinculado();
        [DllImport("CONVECF.DLL")]
        public static extern int ECF_RelatorioGerencial(string Texto);
        [DllImport("CONVECF.DLL")]
        public static extern int ECF_FechaRelatorioGerencial();
        [DllImport("CONVECF.DLL")]
        public static extern int ECF_CodigoBarrasCODE128MFD(string Codigo);
        [DllImport("CONVECF.DLL")]
        public static extern int ECF_AcionaGaveta();
        [DllImport("CONVECF.DLL")]
        public static extern int ECF_Suprimento(string Valor, string FormaPagamento);
        [DllImport("CONVECF.DLL")]
        public static extern int ECF_Sangria(string Valor);
        [DllImport("CONVECF.DLL")]
        public static extern int ECF_NumeroSubstituicoesProprietario(StringBuilder NumeroSubstituicoes);
        [DllImport("CONVECF.DLL")]
        public static extern int ECF_DadosUltimaReducaoMFD(StringBuilder DadosReducao);
        /// <summary>
        /// Fills two buffers in one call, so both need their capacity set before calling.
        /// </summary>
        [DllImport("CONVECF.DLL")]
        public static extern int ECF_DataHoraReducao(StringBuilder Data, StringBuilder Hora);
        [DllImport("CONVECF.DLL")]
        public static extern int ECF_VendaBruta(StringBuilder VendaBruta);
        [DllImport("CONVECF.DLL")]
        public static extern int ECF_NumeroSerieMFD(StringBuilder NumeroSerie);
        [DllImport("CONVECF.DLL")]
        public static extern int ECF_DataHoraGravacaoUsuarioSWBasicoMFAdicional(StringBuilder DataUsuario, StringBuilder DataSWBasico, StringBuilder MFAdicional);
        [DllImport("CONVECF.DLL")]
        public static extern int ECF_MarcaModeloTipoImpressoraMFD(StringBuilder Marca, StringBuilder Modelo, StringBuilder Tipo);
        [DllImport("CONVECF.DLL")]
        public static extern int ECF_VersaoFirmware(StringBuilder VersaoFirmware);
        [DllImport("CONVECF.DLL")]
        public static extern int ECF_NumeroCaixa(StringBuilder NumeroCaixa);
        [DllImport("CONVECF.DLL")]
        public static extern int ECF_CNPJMFD(StringBuilder CNPJ);
        [DllImport("CONVECF.DLL")]
        public static extern int ECF_InscricaoEstadualMFD(StringBuilder InscricaoEstadual);
        /// <summary>
        /// The DLL writes ACK, ST1 and ST2 through the references; ST1 and ST2 are the two status
        /// bytes that Analisa_Status decodes.
        /// </summary>
        [DllImport("CONVECF.DLL")]
        public static extern int ECF_RetornoImpressora(ref int ACK, ref int ST1, ref int ST2);

        public static string Analisa_iRetorno(int iRetorno)
        {
            // Example: iRetorno -27 gives "Atenção", a line break and the description of the
            // current status bits, read by a new call to the printer. For iRetorno 1, or any other
            // code, BemaFI32's text for that code is returned unchanged.
            return iRetorno == -27 ? "Atenção" + Environment.NewLine + Analisa_RetornoImpressora() : ECF_Bematech.BemaFI32.Analisa_iRetorno(iRetorno);
        }

        public static string Analisa_RetornoImpressora()
        {
            // These start at zero because C# requires ref arguments to be definitely assigned. If
            // the DLL leaves them unwritten, Analisa_Status receives zero status bytes.
            int ACK = 0, ST1 = 0, ST2 = 0;
            ECF_RetornoImpressora(ref ACK, ref ST1, ref ST2);
            return ECF_Bematech.BemaFI32.Analisa_Status(ST1, ST2);
        }
    }
}
