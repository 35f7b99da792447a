/*
 * Declares static P/Invoke bindings to the exported functions of the native Elgin.dll and adds two
 * helpers that turn their integer results into Portuguese text. Every binding returns an int;
 * inputs travel as ANSI strings or by-value ints, and results come back through StringBuilder
 * buffers, ref ints or VBByRefStr ref strings. A caller runs a binding, then passes its return
 * code to Analisa_iRetorno, which yields a severity word and a message. For code -27 that helper
 * calls Analisa_RetornoImpressora, which queries the status bytes through
 * Elgin_VerificaEstadoImpressora and lists each set bit. The class holds no state, and it imposes
 * no call order.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ECF_Elgin
{
    /// <summary>
    /// Has no fields or instance members, so an instance carries nothing. There is no locking, so
    /// calls made from several threads reach the native library at the same time unless the caller
    /// serializes them.
    /// </summary>
    public class Elgin
    {
        /// <summary>
        /// No EntryPoint is given, so each export is looked up by the method's own name. Elgin.dll
        /// is loaded on the first call to any of these methods, not when the class loads. A missing
        /// DLL raises DllNotFoundException at that call, and a missing export raises
        /// EntryPointNotFoundException when that one method is first used.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_AberturaDoDia(string ValorCompra, string FormaPagamento);
        /// <summary>
        /// No CharSet is set, so string arguments use the default ANSI marshaling: each is copied
        /// into a null-terminated buffer in the system code page before the call, in one direction
        /// only. Accented text is converted through that code page, and amounts are passed as text
        /// exactly as the caller formats them.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_AbreComprovanteNaoFiscalVinculado(string FormaPagamento, string Valor, string NumeroCupom);
        /// <summary>
        /// Arguments bind strictly by position. The six strings must be given in the order declared
        /// here, because nothing checks names or meaning across the boundary.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_AbreComprovanteNaoFiscalVinculadoMFD(string FormaPagamento, string Valor, string NumeroCupom, string CGC, string Nome, string Endereco);
        /// <summary>
        /// Takes a single string and returns only an int status. The caller passes that int to
        /// Analisa_iRetorno to get readable text.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_AbreCupom(string CGC_CPF);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_AbreCupomMFD(string CGC, string Nome, string Endereco);
        /// <summary>
        /// Takes no arguments, so its whole effect shows in the returned int. A return of 0 is
        /// reported by Analisa_iRetorno as a communication error, not as success.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_AbrePortaSerial();
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_AbreRecebimentoNaoFiscalMFD(string CGC, string Nome, string Endereco);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_AbreRelatorioGerencial();
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_AbreRelatorioGerencialMFD(string Indice);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_AcionaGaveta();
        /// <summary>
        /// The int argument crosses as a 32-bit value, copied in. No range check happens on the
        /// managed side, so any value reaches the native code unchanged.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_AcionaGuilhotinaMFD(int TipoCorte);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_AcrescimoDescontoItemMFD(string Item, string AcrescimoDesconto, string TipoAcrescimoDesconto, string ValorAcrescimoDesconto);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_AcrescimoDescontoSubtotalMFD(string cFlag, string cTipo, string cValor);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_AcrescimoDescontoSubtotalRecebimentoMFD(string cFlag, string cTipo, string cValor);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_AcrescimoItemNaoFiscalMFD(string strNroItem, string strAcrescDesc, string strTipoAcrescDesc, string strValor);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_Acrescimos(string ValorAcrescimos);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_AlteraSimboloMoeda(string SimboloMoeda);
        /// <summary>
        /// The flag is a plain by-value int. Whatever the caller passes, including negative
        /// numbers, goes through untouched.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_AtivaDesativaVendaUmaLinhaMFD(int iFlag);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_AumentaDescricaoItem(string Descricao);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_Autenticacao();
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_AutenticacaoMFD(string Linhas, string Texto);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_CancelaAcrescimoDescontoItemMFD(string cFlag, string cItem);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_CancelaAcrescimoDescontoSubtotalMFD(string cFlag);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_CancelaAcrescimoDescontoSubtotalRecebimentoMFD(string cFlag);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_CancelaAcrescimoNaoFiscalMFD(string strNumeroItem, string strAcrecDesc);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_CancelaCupom();
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_CancelaCupomMFD(string CGC, string Nome, string Endereco);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_CancelaImpressaoCheque();
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_CancelaItemAnterior();
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_CancelaItemGenerico(string NumeroItem);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_CancelaItemNaoFiscalMFD(string strNroItem);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_Cancelamentos(string ValorCancelamentos);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_CancelaRecebimentoNaoFiscalMFD(string CGC, string Nome, string Endereco);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_CGC_IE(string CGC, string IE);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_ClicheProprietario(string Cliche);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_CNPJ_IE(string CNPJ, string IE);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_CNPJMFD(string CNPJ);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_CodigoBarrasCODABARMFD(string Codigo);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_CodigoBarrasCODE128MFD(string Codigo);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_CodigoBarrasCODE39MFD(string Codigo);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_CodigoBarrasCODE93MFD(string Codigo);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_CodigoBarrasEAN13MFD(string Codigo);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_CodigoBarrasEAN8MFD(string Codigo);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_CodigoBarrasISBNMFD(string Codigo);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_CodigoBarrasITFMFD(string Codigo);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_CodigoBarrasMSIMFD(string Codigo);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_CodigoBarrasPLESSEYMFD(string Codigo);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_CodigoBarrasUPCAMFD(string Codigo);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_CodigoBarrasUPCEMFD(string Codigo);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_ComprovantesNaoFiscaisNaoEmitidosMFD(string Comprovantes);
        /// <summary>
        /// Five by-value ints, matched by position. The same five-int shape appears in
        /// Wind_ConfiguraCodigoBarras, so arguments can be carried across between the two as long
        /// as their order is kept.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_ConfiguraCodigoBarrasMFD(int Altura, int Largura, int pos, int Fonte, int Margem);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_ContadorComprovantesCreditoMFD(string Comprovantes);
        /// <summary>
        /// A StringBuilder parameter is marshaled as a writable character buffer. The native side
        /// writes into it, and after the call the text up to the first null is copied back. The
        /// caller sets enough capacity first, for example new StringBuilder(32), and reads
        /// ToString() afterwards. A builder made with new StringBuilder() has a capacity of only
        /// 16.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_ContadorCupomFiscalMFD(StringBuilder CuponsEmitidos);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_ContadoresTotalizadoresNaoFiscais(string Contadores);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_ContadoresTotalizadoresNaoFiscaisMFD(string Contadores);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_ContadorFitaDetalheMFD(string ContadorFita);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_ContadorOperacoesNaoFiscaisCanceladasMFD(string OperacoesCanceladas);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_ContadorRelatoriosGerenciaisMFD(string Relatorios);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_CupomAdicionalMFD();
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_DadosSintegra(string DataInicial, string DataFinal);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_DadosUltimaReducao(string DadosReducao);
        /// <summary>
        /// Returns its text through a caller-sized StringBuilder in the same way as
        /// Elgin_ContadorCupomFiscalMFD, so capacity has to be set before the call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_DadosUltimaReducaoMFD(StringBuilder DadosReducao);
        /// <summary>
        /// VBByRefStr hands the native code a writable copy of the string's characters, and after
        /// the call it assigns the changed text back to the ref variable. The buffer is as long as
        /// the string passed in, so the caller pre-fills each variable to the length it expects
        /// back, for example new string(' ', 6). A ref argument also has to be definitely assigned
        /// before the call, as C# requires.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_DataHoraImpressora([MarshalAs(UnmanagedType.VBByRefStr)] ref string Data, [MarshalAs(UnmanagedType.VBByRefStr)] ref string Hora);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_DataHoraReducao(string Data, string Hora);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_DataHoraSoftwareBasico(string DataSW, string HoraSW);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_DataHoraUltimoDocumentoMFD(string cDataHora);
        /// <summary>
        /// Uses the same VBByRefStr handling as Elgin_DataHoraImpressora, with a single variable.
        /// Its length on entry sets the space the native code has to write into.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_DataMovimento([MarshalAs(UnmanagedType.VBByRefStr)] ref string Data);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_DataMovimentoUltimaReducaoMFD(string cDataMovimento);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_Descontos(string ValorDescontos);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_DownloadMF(string Arquivo);
        /// <summary>
        /// Five strings in fixed order. The extended form at Elgin_FormatoDadosMFD takes the same
        /// last four arguments after two file arguments and a format argument.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_DownloadMFD(string Arquivo, string TipoDownload, string ParametroInicial, string ParametroFinal, string UsuarioECF);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_EfetuaFormaPagamento(string FormaPagamento, string ValorFormaPagamento);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_EfetuaFormaPagamentoDescricaoForma(string FormaPagamento, string ValorFormaPagamento, string DescricaoFormaPagto);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_EfetuaFormaPagamentoMFD(string FormaPagamento, string ValorFormaPagamento, string Parcelas, string DescricaoFormaPagto);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_EfetuaRecebimentoNaoFiscalMFD(string IndiceTotalizador, string ValorRecebimento);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_EspacoEntreLinhas(int Dots);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_EstornoFormasPagamento(string FormaOrigem, string FormaDestino, string Valor);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_EstornoNaoFiscalVinculadoMFD(string CGC, string Nome, string Endereco);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_FechaComprovanteNaoFiscalVinculado();
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_FechaCupom(string FormaPagamento, string AcrescimoDesconto, string TipoAcrescimoDesconto, string ValorAcrescimoDesconto, string ValorPago, string Mensagem);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_FechaCupomResumido(string FormaPagamento, string Mensagem);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_FechamentoDoDia();
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_FechaPortaSerial();
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_FechaRecebimentoNaoFiscalMFD(string Mensagem);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_FechaRelatorioGerencial();
        /// <summary>
        /// A ref int passes the address of the caller's variable, so the value the native code
        /// stores is visible after the call returns. The variable has to be assigned before the
        /// call, and its old value is whatever the native side sees on entry.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_FlagsFiscais(ref int Flag);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_FlagsFiscaisStr(string FlagFiscal);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_FormatoDadosMFD(string ArquivoOrigem, string ArquivoDestino, string TipoFormato, string TipoDownload, string ParametroInicial, string ParametroFinal, string UsuarioECF);
        /// <summary>
        /// Returns its value through a caller-sized StringBuilder, like the other StringBuilder
        /// bindings here.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_GrandeTotal(StringBuilder GrandeTotal);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_GrandeTotalUltimaReducaoMFD(string cGT);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_HabilitaDesabilitaRetornoEstendidoMFD(string FlagRetorno);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_IdentificaConsumidor(string CNPJ_CPF, string Nome, string Endereco);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_ImprimeCheque(string Banco, string Valor, string Favorecido, string Cidade, string Data, string Mensagem);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_ImprimeChequeMFD(string NumeroBanco, string Valor, string Favorecido, string Cidade, string Data, string Mensagem, string ImpressaoVerso, string Linhas);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_ImprimeConfiguracoesImpressora();
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_ImprimeCopiaCheque();
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_ImprimeDepartamentos();
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_IncluiCidadeFavorecido(string Cidade, string Favorecido);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_IniciaFechamentoCupom(string AcrescimoDesconto, string TipoAcrescimoDesconto, string ValorAcrescimoDesconto);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_IniciaFechamentoCupomMFD(string AcrescimoDesconto, string TipoAcrescimoDesconto, string ValorAcrescimo, string ValorDesconto);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_IniciaFechamentoRecebimentoNaoFiscalMFD(string AcrescimoDesconto, string TipoAcrescimoDesconto, string ValorAcrescimo, string ValorDesconto);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_InicioFimCOOsMFD(string cCOOIni, string cCOOFim);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_InicioFimGTsMFD(string cGTIni, string cGTFim);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_InscricaoEstadualMFD(string InscricaoEstadual);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_InscricaoMunicipalMFD(string InscricaoMunicipal);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_LeArquivoRetorno(string sCupom);
        /// <summary>
        /// Uses the ref int pattern: the caller declares an int, passes it with ref and reads it
        /// after the call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_LeIndicadores(ref int indicador);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_LeituraCheque(string CodigoCMC7);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_LeituraMemoriaFiscalData(string DataInicial, string DataFinal, string FlagLeitura);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_LeituraMemoriaFiscalReducao(string ReducaoInicial, string ReducaoFinal, string FlagLeitura);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_LeituraMemoriaFiscalSerialData(string DataInicial, string DataFinal, string FlagLeitura);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_LeituraMemoriaFiscalSerialReducao(string ReducaoInicial, string ReducaoFinal, string FlagLeitura);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_LeituraX();
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_LeituraXSerial();
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_LeNomeRelatorioGerencial(string Codigo, string NomeRelatorio);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_LinhasEntreCupons(int Linhas);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_MapaResumo();
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_MapaResumoMFD();
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_MarcaModeloTipoImpressoraMFD(string Marca, string Modelo, string Tipo);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_MinutosEmitindoDocumentosFiscaisMFD(string Minutos);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_MinutosImprimindo(string Minutos);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_MinutosLigada(string Minutos);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_ModeloImpressora(string ModeloImpressora);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_NomeiaDepartamento(int Indice, string Departamento);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_NomeiaRelatorioGerencialMFD(string Indice, string Descricao);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_NomeiaTotalizadorNaoSujeitoIcms(int Indice, string Totalizador);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_NumeroCaixa(string NumeroCaixa);
        /// <summary>
        /// Uses a StringBuilder buffer again. The text copied back stops at the first null the
        /// native code writes, so padding past it is dropped.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_NumeroCupom(StringBuilder NumeroCupom);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_NumeroCuponsCancelados(string NumeroCancelamentos);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_NumeroIntervencoes(string NumeroIntervencoes);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_NumeroLoja(string NumeroLoja);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_NumeroOperacoesNaoFiscais(string NumeroOperacoes);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_NumeroReducoes(string NumeroReducoes);
        /// <summary>
        /// Fills a caller-allocated StringBuilder. Too small a capacity leaves no room for the full
        /// text.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_NumeroSerie(StringBuilder NumeroSerie);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_NumeroSerieCriptografado(string NumeroSerie);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_NumeroSerieDescriptografado(string NumeroSerieCriptografado, string NumeroSerieDesCriptografado);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_NumeroSerieMemoriaMFD(string NumeroSerieMFD);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_NumeroSubstituicoesProprietario(string NumeroSubstituicoes);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_PercentualLivreMFD(string cMemoriaLivre);
        /// <summary>
        /// The only binding in this group that mixes a string with a trailing by-value int.
        /// Swapping the two arguments would not compile, because their types differ.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_ProgramaAliquota(string Aliquota, int ICMS_ISS);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_ProgramaArredondamento();
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_ProgramaBaudRate(string BaudRate);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_ProgramaCaracterAutenticacao(string Parametros);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_ProgramaFormaPagamentoMFD(string FormaPagto, string OperacaoTef);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_ProgramaHorarioVerao();
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_ProgramaIdAplicativoMFD(string NomeAplicativo);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_ProgramaMoedaPlural(string MoedaPlural);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_ProgramaMoedaSingular(string MoedaSingular);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_ProgramaOperador(string NomeOperador);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_ProgramaTruncamento();
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_RecebimentoNaoFiscal(string IndiceTotalizador, string Valor, string FormaPagamento);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_ReducaoZ(string Data, string Hora);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_ReducoesRestantesMFD(string Reducoes);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_RegistrosTipo60();
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_ReimpressaoNaoFiscalVinculadoMFD();
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_RelatorioGerencial(string Texto);
        /// <summary>
        /// Fourteen arguments, an int followed by thirteen strings, all bound by position. Adjacent
        /// strings such as cMes and cAno, or cTelefone and cFax, could be swapped without any
        /// compile error.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_RelatorioSintegraMFD(int iRelatorios, string cArquivo, string cMes, string cAno, string cRazaoSocial, string cEndereco, string cNumero, string cComplemento, string cBairro, string cCidade, string cCEP, string cTelefone, string cFax, string cContato);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_RelatorioTipo60Analitico();
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_RelatorioTipo60AnaliticoMFD();
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_RelatorioTipo60Mestre();
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_ResetaImpressora();
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_RetornoAliquotas(string Aliquotas);
        /// <summary>
        /// Mixes a ref int, whose value is written back, with a plain string that is copied in
        /// only.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_RetornoImpressora(ref int i, string ErrorMsg);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_Sangria(string Valor);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_SegundaViaNaoFiscalVinculadoMFD();
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_SimboloMoeda(string SimboloMoeda);
        /// <summary>
        /// Uses the ref int pattern. The value after return is what the native code stored.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_StatusEstendidoMFD(ref int iStatus);
        /// <summary>
        /// Returns text through a StringBuilder, like the other buffer bindings. The caller reads
        /// it with ToString() after checking the int result.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_SubTotal(StringBuilder SubTotal);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_SubTotalComprovanteNaoFiscalMFD(string cSubTotal);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_Suprimento(string Valor, string FormaPagamento);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_TamanhoTotalMFD(string cTamanhoMFD);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_TempoOperacionalMFD(string TempoOperacional);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_TerminaFechamentoCupom(string Mensagem);
        /// <summary>
        /// Three strings followed by seven ints, in fixed order. Every int is passed by value with
        /// no managed range check.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_TerminaFechamentoCupomCodigoBarrasMFD(string cMensagem, string cTipoCodigo, string cCodigo, int iAltura, int iLargura, int iPosicaoCaracteres, int iFonte, int iMargem, int iCorrecaoErros, int iColunas);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_TotalDiaTroco(string TotalDiaTroco);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_TotalDocTroco(string TotalDocTroco);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_TotalLivreMFD(string cMemoriaLivre);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_UltimoItemVendido(string NumeroItem);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_UsaComprovanteNaoFiscalVinculado(string Texto);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_UsaRelatorioGerencialMFD(string Texto);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_ValorFormaPagamento(string FormaPagamento, string Valor);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_ValorFormaPagamentoMFD(string FormaPagamento, string Valor);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_ValorPagoUltimoCupom(string ValorCupom);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_ValorTotalizadorNaoFiscal(string Totalizador, string Valor);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_ValorTotalizadorNaoFiscalMFD(string Totalizador, string Valor);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_VendaBruta(string VendaBruta);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_VendaLiquida(string VendaLiquida);
        /// <summary>
        /// CasasDecimais is the only int among eight strings, so it must stay in the sixth
        /// position. The string arguments carry quantities and prices as text in whatever format
        /// the caller builds.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_VendeItem(string Codigo, string Descricao, string Aliquota, string TipoQuantidade, string Quantidade, int CasasDecimais, string ValorUnitario, string TipoDesconto, string Desconto);
        /// <summary>
        /// All nine arguments are strings, including the index and the quantity. Numeric values
        /// therefore have to be formatted by the caller before the call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_VendeItemDepartamento(string Codigo, string Descricao, string Aliquota, string ValorUnitario, string Quantidade, string Acrescimo, string Desconto, string IndiceDepartamento, string UnidadeMedida);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_VerificaAliquotasICMS(string Flag);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_VerificaAliquotasIss(string Flag);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_VerificaDepartamentos(string Departamentos);
        /// <summary>
        /// The ref int form receives a number. The Str counterpart after it takes a string instead.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_VerificaEstadoGaveta(ref int EstadoGaveta);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_VerificaEstadoGavetaStr(string EstadoGaveta);
        /// <summary>
        /// This is the call Analisa_RetornoImpressora makes. ACK, ST1 and ST2 come back through the
        /// three ref ints, and the helper decodes ST1 and ST2 bit by bit.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_VerificaEstadoImpressora(ref int ACK, ref int ST1, ref int ST2);
        /// <summary>
        /// Adds a fourth ref int, ST3, to the three of Elgin_VerificaEstadoImpressora.
        /// Analisa_RetornoImpressora calls the three-argument form, not this one.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_VerificaEstadoImpressoraMFD(ref int ACK, ref int ST1, ref int ST2, ref int ST3);
        /// <summary>
        /// Has the same three names as Elgin_VerificaEstadoImpressora but takes plain strings,
        /// which are marshaled in only.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_VerificaEstadoImpressoraStr(string ACK, string ST1, string ST2);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_VerificaFormasPagamento(string Formas);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_VerificaFormasPagamentoMFD(string FormasPagamento);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_VerificaImpressoraLigada();
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_VerificaIndiceAliquotasICMS(string Flag);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_VerificaIndiceAliquotasIss(string Flag);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_VerificaModoOperacao(string Modo);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_VerificaRecebimentoNaoFiscal(string Recebimentos);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_VerificaRecebimentoNaoFiscalMFD(string Recebimentos);
        /// <summary>
        /// Uses a ref int. The caller initializes the variable and reads it back after the call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_VerificaReducaoZAutomatica(ref int Flag);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_VerificaRelatorioGerencialMFD(string Relatorios);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_VerificaSensorPoucoPapelMFD(string Flag);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_VerificaStatusCheque(ref int StatusCheque);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_VerificaTipoImpressora(ref int TipoImpressora);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_VerificaTipoImpressoraStr(string TipoImpressora);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_VerificaTotalizadoresNaoFiscais(string Totalizadores);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_VerificaTotalizadoresNaoFiscaisMFD(string Totalizadores);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_VerificaTotalizadoresParciais(string Totalizadores);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_VerificaTotalizadoresParciaisMFD(string Totalizadores);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_VerificaTruncamento(string Flag);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_VerificaZPendente(ref int Flag);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Elgin_VersaoFirmware(string VersaoFirmware);
        /// <summary>
        /// Although its prefix differs, this export is bound from the same Elgin.dll and is found
        /// by exact name.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int RFD_ConvertedaMFD(string CRZ);
        /// <summary>
        /// The Wind_ exports below are also loaded from Elgin.dll. Several of them mirror Elgin_
        /// bindings but take different argument shapes.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Wind_AcionaGaveta();
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Wind_AcionaGuilhotina(int Modo);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Wind_AcionaGuilhotinaParcial(int Modo);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Wind_AjustaLarguraPapel(int LarguraPapel);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Wind_ConfiguraCodigoBarras(int Altura, int Largura, int PosicaoCaracteres, int Fonte, int Margem);
        /// <summary>
        /// A single ANSI string, copied in, null-terminated.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Wind_EnviaBuffer(string Buffer);
        /// <summary>
        /// The buffer is followed by five by-value ints in fixed order. Each is passed exactly as
        /// given.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Wind_EnviaBufferFormatado(string Buffer, int TipoLetra, int Italico, int Sublinhado, int Expandido, int Enfatizado);
        /// <summary>
        /// The length is passed as its own int, and nothing here derives it from Buffer, so the
        /// caller keeps the two in step.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Wind_EnviaComando(string Buffer, int TamanhoBuffer);
        /// <summary>
        /// Takes a file name string and a by-value int mode. The path is converted to ANSI, so
        /// characters outside the system code page do not survive.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Wind_ImprimeBitmap(string NomeArquivo, int Modo);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Wind_ImprimeBmpEspecial(string NomeArquivo, int EscalaX, int EscalaY, int Angulo);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Wind_ImprimeCodigoBarrasCODABAR(string Codigo);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Wind_ImprimeCodigoBarrasCODE128(string Codigo);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Wind_ImprimeCodigoBarrasCODE39(string Codigo);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Wind_ImprimeCodigoBarrasCODE93(string Codigo);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Wind_ImprimeCodigoBarrasEAN13(string Codigo);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Wind_ImprimeCodigoBarrasEAN8(string Codigo);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Wind_ImprimeCodigoBarrasISBN(string Codigo);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Wind_ImprimeCodigoBarrasITF(string Codigo);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Wind_ImprimeCodigoBarrasMSI(string Codigo);
        /// <summary>
        /// Unlike the other barcode bindings, the code text comes last, after four ints. Passing it
        /// first would not compile.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Wind_ImprimeCodigoBarrasPDF417(int NivelCorrecaoErros, int Altura, int Largura, int Colunas, string Codigo);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Wind_ImprimeCodigoBarrasPLESSEY(string Codigo);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Wind_ImprimeCodigoBarrasUPCA(string Codigo);
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Wind_ImprimeCodigoBarrasUPCE(string Codigo);
        /// <summary>
        /// Takes no argument. Its whole answer is the returned int, since there is no out
        /// parameter.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Wind_VerificaEstadoGaveta();
        /// <summary>
        /// Like Wind_VerificaEstadoGaveta, the returned int is the only result.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Wind_VerificaFimPapel();
        /// <summary>
        /// Has the same no-argument, int-only shape as the two bindings before it.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Elgin.dll")]
        public static extern int Wind_VerificaPoucoPapel();

        /// <summary>
        /// Reads the printer's ST1 and ST2 status values, then lists a message for each set bit,
        /// highest bit first. ST1 messages come before ST2 messages, and each ends with "\r".
        /// Example: ST1 = 145 and ST2 = 5 gives "Fim de Papel", "Impressora em ERRO" and "Nº de
        /// Parâmetros Inválidos" from ST1, then "Cancelamento ñ Permitido" and "Comando não
        /// Executado" from ST2. When both are 0 the result is an empty string.
        /// </summary>
        public static string Analisa_RetornoImpressora()
        {
            int ACK, ST1, ST2;
            string strRetorno = "";
            // All three start at zero because C# requires ref arguments to be assigned. If the
            // native call stores nothing, every test below fails and the result is empty.
            int Flag = 0;
            ST2 = Flag;
            ST1 = Flag;
            ACK = Flag;

            // Only the values written back into ST1 and ST2 drive the text built below.
            Elgin_VerificaEstadoImpressora(ref ACK, ref ST1, ref ST2);

            // Each step checks the highest remaining power of two and subtracts it, which strips
            // one bit at a time. Example: 145 is at least 128, leaving 17; 17 is below 64 and 32
            // but at least 16, leaving 1; 1 sets bit 0. This relies on the value lying in 0 to
            // 255, so the remainder after each step stays below the next threshold.
            if (ST1 >= 128)
            {
                ST1 = ST1 - 128;
                // The separator is a bare "\r", not Environment.NewLine. Analisa_iRetorno puts
                // this text after its own newline unchanged.
                strRetorno = strRetorno + "BIT 7 - Fim de Papel" + "\r";
            }
            // Bit 6 of ST1 is removed with no message, so the tests that follow see the right
            // remainder. ST1 = 64 alone yields no text.
            if (ST1 >= 64)
                ST1 = ST1 - 64;
            if (ST1 >= 32)
            {
                ST1 = ST1 - 32;
                strRetorno = strRetorno + "BIT 5 - Erro no Relógio" + "\r";
            }
            // Bit 4 is tested only after bits 7, 6 and 5 are gone, so a remainder of 16 or more
            // here can only come from bit 4.
            if (ST1 >= 16)
            {
                ST1 = ST1 - 16;
                strRetorno = strRetorno + "BIT 4 - Impressora em ERRO" + "\r";
            }
            if (ST1 >= 8)
            {
                ST1 = ST1 - 8;
                strRetorno = strRetorno + "BIT 3 - CMD não iniciado com ESC" + "\r";
            }
            if (ST1 >= 4)
            {
                ST1 = ST1 - 4;
                strRetorno = strRetorno + "BIT 2 - Comando Inexistente" + "\r";
            }
            // Bit 1 of ST1 is also stripped silently. ST1 = 2 produces no message, and ST1 = 3
            // produces only the bit 0 message.
            if (ST1 >= 2)
                ST1 = ST1 - 2;
            // After this step ST1 is 0 for any starting value from 0 to 255.
            if (ST1 >= 1)
            {
                ST1 = ST1 - 1;
                strRetorno = strRetorno + "BIT 0 - Nº de Parâmetros Inválidos" + "\r";
            }

            // ST2 is decoded the same way, except that all eight bits produce text. Example: ST2 =
            // 5 is below 128 down to 8, then at least 4 leaves 1, then at least 1 leaves 0, adding
            // two messages.
            if (ST2 >= 128)
            {
                ST2 = ST2 - 128;
                strRetorno = strRetorno + "BIT 7 - Tipo de Parâmetro Inválido" + "\r";
            }
            if (ST2 >= 64)
            {
                ST2 = ST2 - 64;
                // When the high bits 7 and 6 are both set, for example ST2 = 192, this message
                // follows the bit 7 message in that order.
                strRetorno = strRetorno + "BIT 6 - Memória Fiscal Lotada" + "\r";
            }
            if (ST2 >= 32)
            {
                ST2 = ST2 - 32;
                strRetorno = strRetorno + "BIT 5 - CMOS não Volátil" + "\r";
            }
            if (ST2 >= 16)
            {
                ST2 = ST2 - 16;
                strRetorno = strRetorno + "BIT 4 - Alíquota Não Programada" + "\r";
            }
            if (ST2 >= 8)
            {
                ST2 = ST2 - 8;
                strRetorno = strRetorno + "BIT 3 - Alíquotas lotadas" + "\r";
            }
            if (ST2 >= 4)
            {
                ST2 = ST2 - 4;
                strRetorno = strRetorno + "BIT 2 - Cancelamento ñ Permitido" + "\r";
            }
            if (ST2 >= 2)
            {
                ST2 = ST2 - 2;
                // Example: ST2 = 3 subtracts 2 here and then 1 below, adding this message and then
                // the bit 0 message.
                strRetorno = strRetorno + "BIT 1 - CGC/IE não Programados" + "\r";
            }
            if (ST2 >= 1)
            {
                ST2 = ST2 - 1;
                strRetorno = strRetorno + "BIT 0 - Comando não Executado" + "\r";
            }
            // The text holds ST1 messages first and ST2 messages after. It is empty when no
            // reported bit is set.
            return strRetorno;
        }

        /// <summary>
        /// Maps a return code from the bindings above to "severity + newline + message". Example:
        /// -2 gives "Erro", Environment.NewLine and "Parâmetro Inválido !", which on Windows is
        /// "Erro\r\nParâmetro Inválido !".
        /// </summary>
        public static string Analisa_iRetorno(int IRetorno)
        {
            // Stays empty for any code without a case, such as 1, -9 to -17, or anything below
            // -28. For those codes the result is just the severity word and a newline.
            string strRetorno = "";
            // The default severity is "Atenção". Only codes 0, -1, -2, -5 and -8 change it to
            // "Erro", so every other code, listed or not, is labelled "Atenção".
            string strTipoRetorno = "Atenção";
            switch (IRetorno)
            {
                // A return of 0 is reported as a communication error. In this mapping, 0 is a
                // failure, not a success value.
                case 0:
                    strRetorno = "Erro de Comunicação !";
                    strTipoRetorno = "Erro";
                    break;
                case -1:
                    strRetorno = "Erro de Execução na Função. Verifique!";
                    strTipoRetorno = "Erro";
                    break;
                case -2:
                    strRetorno = "Parâmetro Inválido !";
                    strTipoRetorno = "Erro";
                    break;
                case -3:
                    strRetorno = "Alíquota não programada !";
                    break;
                case -4:
                    // The message names a configuration file, but nothing in this method checks
                    // for that file; the text is returned as written.
                    strRetorno = "Arquivo BemaFI32.INI não encontrado. Verifique!";
                    break;
                case -5:
                    strRetorno = "Erro ao Abrir a Porta de Comunicação";
                    strTipoRetorno = "Erro";
                    break;
                case -6:
                    strRetorno = "Impressora Desligada ou Desconectada.";
                    break;
                case -7:
                    strRetorno = "Banco Não Cadastrado no Arquivo BemaFI32.ini";
                    break;
                case -8:
                    strRetorno = "Erro ao Criar ou Gravar no Arquivo Retorno.txt ou Status.txt.";
                    strTipoRetorno = "Erro";
                    break;
                // The codes jump from -8 to -18. Codes between them reach no case and produce only
                // "Atenção" and a newline.
                case -18:
                    strRetorno = "Não foi possível abrir arquivo INTPOS.001!";
                    break;
                case -19:
                    strRetorno = "Parâmetros diferentes!";
                    break;
                case -20:
                    strRetorno = "Transação cancelada pelo Operador!";
                    break;
                case -21:
                    strRetorno = "A Transação não foi aprovada!";
                    break;
                case -22:
                    strRetorno = "Não foi possível terminar a Impressão!";
                    break;
                case -23:
                    strRetorno = "Não foi possível terminar a Operação!";
                    break;
                case -24:
                    // Codes -23 and -24 each have their own case and return their own fixed text.
                    strRetorno = "Não foi possível terminal a Operação!";
                    break;
                case -25:
                    strRetorno = "Totalizador não fiscal não programado.";
                    break;
                case -26:
                    strRetorno = "Transação já Efetuada!";
                    break;
                case -27:
                    // Code -27 does not use fixed text. It triggers a new native status query
                    // through Analisa_RetornoImpressora, so it depends on the printer answering at
                    // that moment. The severity stays "Atenção". If no status bit is set, the
                    // message part is empty.
                    strRetorno = Analisa_RetornoImpressora();
                    break;
                case -28:
                    strRetorno = "Não há Informações para serem Impressas!";
                    break;
            }
            // Joins the severity and the message with Environment.NewLine, while any lines inside
            // a -27 message stay separated by "\r" only.
            return strTipoRetorno + System.Environment.NewLine + strRetorno;
        }
    }
}
