/*
 * Exposes functions exported by the native InterfaceEpson.dll as static extern methods, plus one
 * helper that turns a command's int result and the printer's status reply into Portuguese message
 * text. Each binding passes its arguments through the interop marshaler and returns the native int
 * unchanged. Nothing here opens, tracks or closes a connection, so any order the native side needs
 * between calls is not enforced here. Analisa_RetornoImpressora is the only method with logic. It
 * makes its own status query, checks that query and the code it was given, then slices the
 * 20-character reply into fixed-width hex fields and appends text for each field in a fixed group
 * order.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace ECF_Epson
    {
    /// <summary>
    /// The class has no access modifier, so it is internal to the assembly. It holds no state and
    /// every member is static, so callers use it through the type name without creating an
    /// instance.
    /// </summary>
    class Epson
        {
        /// <summary>
        /// Only the library name is given, so the export looked up is the method name itself,
        /// strings cross as ANSI char pointers and the platform's default calling convention
        /// applies. The DLL is loaded on the first call into any binding, and each export is
        /// resolved on its own first call. A missing library or export therefore surfaces then as
        /// DllNotFoundException or EntryPointNotFoundException, and a process whose bitness differs
        /// from the DLL's gets BadImageFormatException.
        /// </summary>
        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Serial_Abrir_Porta(int dwVelocidade, int wPorta);

        /// <summary>
        /// Same two by-value 32-bit int arguments as the binding above; only the native entry point
        /// differs.
        /// </summary>
        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Serial_Abrir_Fechar_Porta_CMD(int dwVelocidade, int wPorta);

        /// <summary>
        /// Speed and port arrive here as strings rather than ints. Each is marshaled one way only,
        /// as a null-terminated ANSI copy, and a null argument crosses as a null pointer.
        /// </summary>
        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Serial_Abrir_PortaAD(string pszVelocidade, string pszPorta);

        /// <summary>
        /// No argument crosses the boundary, so only the int result comes back to the caller.
        /// </summary>
        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Serial_Abrir_PortaEx();

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Serial_Fechar_Porta();

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Serial_Obter_Estado_Com();

        /// <summary>
        /// The Fiscal_ bindings start here. Every string is a separate one-way ANSI copy and
        /// dwPosicao is a plain by-value int; no value is checked or converted on the managed side.
        /// </summary>
        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Fiscal_Abrir_Cupom(string pszCNPJ, string pszRazaoSocial, string pszEndereco1, string pszEndereco2, int dwPosicao);

        /// <summary>
        /// Quantity and unit price are passed as text, each beside its own int decimal-place count.
        /// Nothing here parses, rounds or validates them, so their formatting is entirely the
        /// caller's responsibility.
        /// </summary>
        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Fiscal_Vender_Item(string pszCodigo, string pszDescricao, string pszQuantidade, int dwQuantCasasDecimais, string pszUnidade, string pszPrecoUnidade, int dwPrecoCasasDecimais, string pszAliquotas, int dwLinhas);

        /// <summary>
        /// The StringBuilder is the output channel. The marshaler hands the native side a writable
        /// buffer sized from the builder's Capacity and copies the text back after the call, so the
        /// caller must set a large enough Capacity beforehand.
        /// </summary>
        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Fiscal_Obter_SubTotal(StringBuilder pszSubTotal);

        /// <summary>
        /// Both value and descriptions travel as strings, with the decimal-place count as a
        /// separate int, the same pairing used by the item and discount bindings.
        /// </summary>
        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Fiscal_Pagamento(string pszNumeroPagamento, string pszValorPagamento, int dwCasasDecimais, string pszDescricao1, string pszDescricao2);

        /// <summary>
        /// Both flags are C# bool, which by default marshals as a 4-byte Win32 BOOL: zero for false
        /// and one for true.
        /// </summary>
        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Fiscal_Desconto_Acrescimo_Item(string pszValor, int dwCasasDecimais, bool bDesconto, bool bPercentagem);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Fiscal_Desconto_Acrescimo_Subtotal(string pszValor, int dwCasasDecimais, bool bDesconto, bool bPercentagem);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Fiscal_Cancelar_Cupom();

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Fiscal_Cancelar_Item(string pszNumeroItem);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Fiscal_Cancelar_Ultimo_Item();

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Fiscal_Cancelar_Desconto_Acrescimo_Item(bool bDesconto);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Fiscal_Cancelar_Acrescimo_Desconto_Subtotal(bool bDesconto);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Fiscal_Cancelar_Item_Parcial(string pszNumeroItem, string pszQuantidade, int dwQuantCasasDecimais);

        /// <summary>
        /// Eight independent line strings in a fixed parameter order; the managed side neither
        /// joins nor splits them.
        /// </summary>
        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Fiscal_Imprimir_Mensagem(string pszLinhaTexto1, string pszLinhaTexto2, string pszLinhaTexto3, string pszLinhaTexto4, string pszLinhaTexto5, string pszLinhaTexto6, string pszLinhaTexto7, string pszLinhaTexto8);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Fiscal_Imprimir_MensagemEX(string pszTextLine);

        /// <summary>
        /// Six by-value ints and no strings, so every setting is numeric on the way in.
        /// </summary>
        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Fiscal_Configurar_Codigo_Barras_Mensagem(int dwLinha, int dwTipo, int dwAltura, int dwLargura, int dwPosicao, int dwCaracter);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Fiscal_Fechar_CupomEx(string pszTotalCupom);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Fiscal_Fechar_Cupom(bool bCortarPapel, bool bAdicional);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Fiscal_Mensagem_Aplicacao(string pszLinha01, string pszLinha02);

        /// <summary>
        /// The NaoFiscal_ bindings start here and use the same conventions: one-way ANSI strings,
        /// by-value ints and 4-byte BOOL flags.
        /// </summary>
        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_NaoFiscal_Abrir_Comprovante(string pszCNPJ, string pszRazaoSocial, string pszEndereco1, string pszEndereco2, int dwPosicao);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_NaoFiscal_Vender_Item(string pszNumeroOperacao, string pszValorOperacao, int dwCasasDecimais);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_NaoFiscal_Obter_SubTotal(string pszSubTotal);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_NaoFiscal_Desconto_Acrescimo_Item(string pszValor, int dwCasasDecimais, bool bDesconto, bool bPercentagem);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_NaoFiscal_Desconto_Acrescimo_Subtotal(string pszValor, int dwCasasDecimais, bool bDesconto, bool bPercentagem);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_NaoFiscal_Pagamento(string pszNumeroPagamento, string pszValorPagamento, int dwCasasDecimais, string pszDescricao1, string pszDescricao2);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_NaoFiscal_Cancelar_Item(string pszItem);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_NaoFiscal_Cancelar_Ultimo_Item();

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_NaoFiscal_Cancelar_Desconto_Acrescimo_Item(bool bDesconto);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_NaoFiscal_Cancelar_Desconto_Acrescimo_Subtotal(bool bDesconto);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_NaoFiscal_Cancelar_Comprovante();

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_NaoFiscal_Fechar_Comprovante(bool bCortarPapel);

        /// <summary>
        /// The value is text with its decimal-place count as a separate int, and the instalments
        /// are passed as a string as well.
        /// </summary>
        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_NaoFiscal_Abrir_CCD(string pszNumeroPagamento, string pszValor, int dwCasasDecimais, string pszParcelas);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_NaoFiscal_Abrir_Relatorio_Gerencial(string pszNumeroRelatorio);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_NaoFiscal_Imprimir_Linha(string pszLinha);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_NaoFiscal_Imprimir_LinhaEX(string pszLinha);

        /// <summary>
        /// Fifteen separate line parameters in fixed order; each is marshaled independently.
        /// </summary>
        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_NaoFiscal_Imprimir_15Linhas(string pszLinha01, string pszLinha02, string pszLinha03, string pszLinha04, string pszLinha05, string pszLinha06, string pszLinha07, string pszLinha08, string pszLinha09, string pszLinha10, string pszLinha11, string pszLinha12, string pszLinha13, string pszLinha14, string pszLinha15);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_NaoFiscal_Fechar_CCD(bool bCortarPapel);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_NaoFiscal_Fechar_Relatorio_Gerencial(bool bCortarPapel);

        /// <summary>
        /// Takes the same four leading parameters as EPSON_NaoFiscal_Abrir_CCD, plus one extra
        /// string at the end.
        /// </summary>
        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_NaoFiscal_Cancelar_CCD(string pszNumeroPagamento, string pszValor, int dwCasasDecimais, string pszParcelas, string pszNumeroCupom);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_NaoFiscal_Cancelar_Pagamento(string pszFormaPagamento, string pszNovaFormaPagamento, string pszValor, int dwCasasDecimais);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_NaoFiscal_Nova_Parcela_CCD();

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_NaoFiscal_Nova_Via_CCD();

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_NaoFiscal_Reimprimir_CCD();

        /// <summary>
        /// Amount as text with its decimal-place count as a by-value int, the same pairing as
        /// EPSON_NaoFiscal_Fundo_Troco below.
        /// </summary>
        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_NaoFiscal_Sangria(string pszValor, int dwCasasDecimais);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_NaoFiscal_Fundo_Troco(string pszValor, int dwCasasDecimais);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_NaoFiscal_Imprimir_Codigo_Barras(int dwTipo, int dwAltura, int dwLargura, int dwPosicao, int dwCaracter, string pszCodigo);

        /// <summary>
        /// The RelatorioFiscal_ bindings start here. Some take no arguments, others take date and
        /// time strings or a file path string.
        /// </summary>
        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_RelatorioFiscal_LeituraX();

        /// <summary>
        /// Date, time and the last string are passed as text; the int flag in the middle goes by
        /// value.
        /// </summary>
        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_RelatorioFiscal_RZ(string pszData, string pszHora, int dwHorarioVerao, string pszCRZ);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_RelatorioFiscal_RZEx(int dwHorarioVerao);

        /// <summary>
        /// This is the only binding with both a StringBuilder and a ref int. pszBuffer receives
        /// text up to its Capacity. pdwTamanhoBuffer is passed as a pointer to the caller's
        /// variable, so a value the native side writes there lands in that variable after the call.
        /// dwTamBuffer is a separate by-value int, and nothing here ties it to the builder's
        /// Capacity, so the caller must keep the two consistent.
        /// </summary>
        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_RelatorioFiscal_Leitura_MF(string pszInicio, string pszFim, int dwTipoImpressao, StringBuilder pszBuffer, string pszArquivo, ref int pdwTamanhoBuffer, int dwTamBuffer);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_RelatorioFiscal_Salvar_LeituraX(string pszArquivo);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_RelatorioFiscal_Abrir_Dia();

        /// <summary>
        /// The Obter_ bindings start here. Those that take a StringBuilder return text through it
        /// and need a Capacity set before the call.
        /// </summary>
        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Dados_Usuario(StringBuilder pszDadosUsuario);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Tabela_Aliquotas(string pszTabelaAliquotas);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Total_JornadaEX(string pszOption, string pszZnumber, string pszData);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Tabela_Pagamentos(string pszTabelaPagamentos);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Tabela_NaoFiscais(string pszTabelaNaoFiscais);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Tabela_Relatorios_Gerenciais(string pszTabelaRelatoriosGerenciais);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Total_Cancelado(string pszTotalCancelado);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Total_Aliquotas(string pszAliquotasTotal);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Total_Bruto(string pszVendaBruta);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Total_Descontos(string pszTotalDescontos);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Total_Acrescimos(string pszTotalAcrescimos);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Total_Troco(string pszTotalTroco);

        /// <summary>
        /// Output arrives through the StringBuilder, sized by its Capacity before the call.
        /// </summary>
        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Dados_Impressora(StringBuilder pszDadosImpressora);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Cliche_Usuario(string pszDadosUsuario);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Data_Hora_Jornada(string pszDataHora);

        /// <summary>
        /// The StringBuilder receives the reply and must be given its Capacity by the caller.
        /// </summary>
        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Numero_ECF_Loja(StringBuilder pszDados);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Hora_Relogio(string pszDados);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Simbolo_Moeda(string pszDados);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Casas_Decimais(string pszDados);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Contadores(StringBuilder pszDados);

        /// <summary>
        /// Analisa_RetornoImpressora calls this with a builder of Capacity 20. It then reads the
        /// reply as six fixed-width hex fields, 2+2+4+4+4+4 characters long.
        /// </summary>
        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Estado_Impressora(StringBuilder pszDados);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_GT(string pszDados);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Linhas_Impressas(string pszDados);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Linhas_Impressas_RG(string pszDados);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Linhas_Impressas_CCD(string pszDados);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Linhas_Impressas_Vendas(string pszLinhasImpressas);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Linhas_Impressas_Pagamentos(string pszLinhasImpressas);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Total_Itens_Vendidos(string pszItens);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Estado_Memoria_Fiscal(string pszEstado);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Estado_MFD(string pszEstado);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Total_Leituras_X_Impressas(string pszLeituras);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Dados_Jornada(string pszDados);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Caracteres_Linha(string pszDados);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Operador(string pszDados);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Numero_Ultimo_Item(string pszDados);

        /// <summary>
        /// Two strings in a fixed order: the item number first, then the second text argument.
        /// </summary>
        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Informacao_Item(string pszNumeroItem, string pszDadosItem);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Estado_Cupom(string pszEstado);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Informacao_Ultimo_Documento(string pszInfo);

        /// <summary>
        /// ref bool passes a pointer to a 4-byte BOOL. The caller's current value goes in, and
        /// whatever the native side writes is copied back into the caller's variable once the call
        /// returns.
        /// </summary>
        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Estado_Corte_Papel(ref bool bHabilitado);

        /// <summary>
        /// Uses the same ref bool marshaling as the binding above: in and out through a pointer to
        /// a 4-byte BOOL.
        /// </summary>
        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Estado_Horario_Verao(ref bool bEstado);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Versao_DLL(string pszVersao);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Mensagem_Erro(string pszCodigoErro, string pszMensagemErro);

        /// <summary>
        /// Two output builders, each with its own Capacity; the caller sizes both before the call.
        /// </summary>
        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Venda_Bruta(StringBuilder pszBrutAmount, StringBuilder pszLastBrutAmount);

        /// <summary>
        /// The range bounds and the output path are strings; the four int options between them go
        /// by value.
        /// </summary>
        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Dados_MF_MFD(string pszInicio, string pszFinal, int dwTipoEntrada, int dwEspelhos, int dwAtoCotepe, int dwSintegra, string pszArquivoSaida);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Dados_Ultima_RZ(StringBuilder pszLastRZData);

        /// <summary>
        /// Same leading parameters as EPSON_Obter_Dados_MF_MFD, plus two trailing file path
        /// strings.
        /// </summary>
        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Dados_Arquivos_MF_MFD(string pszInicio, string pszFinal, int dwTipoEntrada, int dwEspelhos, int dwAtoCotepe, int dwSintegra, string pszArquivoSaida, string pszArquivoMF, string pszArquivoMFD);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Separar_AtoCOTEPE(string pszFileName);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Salvar_Binario_MF(string pszArquivo);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Arquivo_Binario_MFD(string pszFileName);

        /// <summary>
        /// The Config_ bindings start here. bTipoISS marshals as a 4-byte BOOL beside the string
        /// argument.
        /// </summary>
        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Config_Aliquota(string pszTaxa, bool bTipoISS);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Config_Relatorio_Gerencial(string pszReportDescription);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Config_Forma_Pagamento(bool bVinculado, string pszNumeroMeio, string pszDescricao);

        /// <summary>
        /// The description goes in as a one-way string. pdwNumeroTotalizador is passed by
        /// reference, so a number the native side writes lands in the caller's int.
        /// </summary>
        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Config_Totalizador_NaoFiscal(string pszDescricao, ref int pdwNumeroTotalizador);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Config_Corte_Papel(bool bHabilitado);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Config_Horario_Verao();

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Config_Espaco_Entre_Documentos(string pszLinhas);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Config_Espaco_Entre_Linhas(string pszEspacos);

        /// <summary>
        /// Text data, an int length and a line string are passed as three independent arguments.
        /// </summary>
        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Config_Logotipo(string pszDados, int dwTamDados, string pszLinha);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Config_Habilita_Logotipo(bool bHabilita);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Config_Operador(string pszDados);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Config_OperadorEX(string pszDados, int dwReport);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Config_Serial_Impressora(string pszVelocidade);

        /// <summary>
        /// Eleven strings in a fixed order, each marshaled separately, so swapping two arguments of
        /// the same type compiles without complaint.
        /// </summary>
        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Config_Dados_Sintegra(string pszRazaoSocial, string pszLogradouro, string pszNumero, string pszComplemento, string pszBairro, string pszMunicipio, string pszCEP, string pszUF, string pszFax, string pszFone, string pszNomeContato);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Download_Segmentado_MFD(bool bHabilitado);

        /// <summary>
        /// The Cheque_ bindings start here. Positions, offsets and amounts are all passed as
        /// strings, not numbers.
        /// </summary>
        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Cheque_Configurar_Moeda(string pszSingular, string pszPlural);

        /// <summary>
        /// Every coordinate is text; the parameter order pairs each X with its Y.
        /// </summary>
        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Cheque_Configurar_Parametros1(string pszNumeroRegistro, string pszValorX, string pszValorY, string pszDescricao1X, string pszDescricao1Y, string pszDescricao2X, string pszDescricao2Y);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Cheque_Configurar_Parametros2(string pszNumeroRegistro, string pszParaX, string pszParaY, string pszCidadeX, string pszCidadeY, string pszOffsetDia, string pszOffsetMes, string pszOffsetAno, string pszAdicionalX, string pszAdicionalY);

        /// <summary>
        /// Same parameter list as EPSON_Cheque_ImprimirEX below; the two differ only in the native
        /// entry point called.
        /// </summary>
        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Cheque_Imprimir(string pszNumeroRegistro, string pszValor, int dwCasasDecimais, string pszPara, string pszCidade, string pszDados, string pszTexto);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Cheque_ImprimirEX(string pszNumeroRegistro, string pszValor, int dwCasasDecimais, string pszPara, string pszCidade, string pszDados, string pszTexto);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Cheque_Preparar_Endosso();

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Endosso_Estacao_Cheque(string pszToX, string pszToY, int dwHorizontal);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Cheque_Imprimir_Endosso(string pszLinhaTexto);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Cheque_Ejetar_Endosso();

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Cheque_Cancelar_Impressao();

        /// <summary>
        /// Takes the same three arguments as EPSON_Endosso_Estacao_Cheque, plus a trailing text
        /// string.
        /// </summary>
        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Endosso_Estacao_ChequeEX(string pszToX, string pszToY, int dwHorizontal, string pszTexto);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Cheque_Ler_MICR(string pszMICR);

        /// <summary>
        /// The Impressora_ bindings take at most one by-value int.
        /// </summary>
        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Impressora_Abrir_Gaveta();

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Impressora_Avancar_Papel(int dwLines);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Impressora_Cortar_Papel();

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Autenticar_Imprimir(string pszMensagem);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Autenticar_Reimprimir();

        /// <summary>
        /// The Sys_ bindings start here. The two bool parameters of EPSON_Sys_Aguardar_Arquivo each
        /// marshal as a 4-byte BOOL.
        /// </summary>
        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Sys_Atualizar_Janela();

        /// <summary>
        /// The path is an ANSI string, dwTimeout a by-value int, and the two flags are 4-byte
        /// BOOLs.
        /// </summary>
        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Sys_Aguardar_Arquivo(string pszArquivo, int dwTimeout, bool bBloqueiaEntradas, bool bSincrono);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Sys_Bloquear_Entradas(bool bBloqueiaEntradas);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Sys_Log(string pszPath, int dwAction);

        /// <summary>
        /// The Display_ bindings take only by-value ints, except this one, which takes a single
        /// string.
        /// </summary>
        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Display_Enviar_Texto(string pszTexto);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Display_Set_Cursor(int dwAcao, int dwColuna, int dwLinha);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Display_Apagar_Texto(int dwLinha);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Display_Configurar(int dwBrilho, int dwLampejo, int dwRolagem);

        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Display_Inicializar(int dwAcao);

        /// <summary>
        /// Three output builders, each needing its own Capacity before the call.
        /// </summary>
        [DllImport("InterfaceEpson.dll")]
        public static extern int EPSON_Obter_Versao_SWBasicoEX(StringBuilder pszVersion, StringBuilder pszDate, StringBuilder pzsTime);

        /// <summary>
        /// The result is built from up to five parts, always in this order: the Erro_1 text, the
        /// Erro_2 text, the bit messages from Erro_3, the bit messages from Erro_4 and the Erro_5
        /// code text. An empty string means no field matched a message, or decoding stopped on an
        /// exception before anything was added. Retorno is only compared with zero; its value never
        /// selects a message.
        /// </summary>
        public static string Analisa_RetornoImpressora(int Retorno)
        {

            // Starts empty, so every later += appends to text rather than to null. This is also
            // the value returned when an exception stops decoding before any message is added.
            string Retorno_Impressora = "";
            // The try covers the status query, the Substring slicing and the hex parsing. All of
            // these run before any text is appended, so an exception from them (a reply shorter
            // than 20 characters, a non-hex field, a failure loading the DLL) lands in the empty
            // catch and the method returns "".
            try
            {
                // faz a analise de erro.
                int Erro_1 = 0;
                // Erro_3 and Erro_4 are later consumed a value at a time, shrinking as each
                // matched threshold is subtracted.
                int Erro_2 = 0;
                int Erro_3 = 0;
                int Erro_4 = 0;
                // Erro_5 stays text because its code table below is matched as four-character
                // strings, not as numbers.
                string Erro_5 = "    ";


                // Only the Length of these 20 spaces is used, to size the status buffer; the
                // variable is then overwritten with the actual reply.
                string Status_Erro = "                    ";

                // Holds only the status query's int result; the check below treats zero as
                // success.
                int Comando_EPSON = 0;

                // A Capacity of 20 is the room the marshaler offers the native side for the reply,
                // matching the 20 characters that the Substring calls below read.
                StringBuilder Buffer_Status = new StringBuilder(Status_Erro.Length);
                // The status is fetched before Retorno is examined, so this query reaches the
                // printer on every call, including calls that end with the generic command
                // message.
                Comando_EPSON = EPSON_Obter_Estado_Impressora(Buffer_Status);
                // ToString copies whatever text the native side left in the builder.
                Status_Erro = Buffer_Status.ToString();

                // A failed status query ends the method here whatever Retorno holds, since there
                // is no reply to decode.
                if (Comando_EPSON != 0)
                {
                    Retorno_Impressora = "Erro ao obter informação da impressora!";
                    return Retorno_Impressora;
                }

                // Any nonzero Retorno returns this fixed message without looking at the status
                // fields. The detailed decoding below therefore runs only after a zero Retorno,
                // and it describes whatever the status reply holds at that point.
                if (Retorno != 0)
                {
                    Retorno_Impressora = "Erro ao executar comando!";
                    return Retorno_Impressora;
                }

                string str_erro_1 = "  ";
                string str_erro_2 = "  ";
                string str_erro_3 = "    ";
                string str_erro_4 = "    ";
                string str_erro_5 = "    ";
                string str_erro_6 = "    ";

                // Slices the reply by position into fields of 2, 2, 4, 4, 4 and 4 characters at
                // offsets 0, 2, 4, 8, 12 and 16. For example, the reply "00000000810818000101"
                // gives "00", "00", "0000", "8108", "1800" and "0101".
                str_erro_1 = Status_Erro.Substring(0, 2);
                str_erro_2 = Status_Erro.Substring(2, 2);
                str_erro_3 = Status_Erro.Substring(4, 4);
                str_erro_4 = Status_Erro.Substring(8, 4);
                str_erro_5 = Status_Erro.Substring(12, 4);
                str_erro_6 = Status_Erro.Substring(16, 4);

                // NumberStyles.HexNumber accepts hex digits in either case, with leading and
                // trailing white space, but no sign and no 0x prefix, so an all-space field throws
                // FormatException. Erro_1 comes from offset 0, Erro_2 from offset 4, Erro_3 from
                // offset 8 and Erro_4 from offset 12. A four-digit field parses to at most 0xFFFF,
                // so the result always fits an int.
                Erro_1 = int.Parse(str_erro_1,System.Globalization.NumberStyles.HexNumber);
                Erro_2 = int.Parse(str_erro_3,System.Globalization.NumberStyles.HexNumber);
                Erro_3 = int.Parse(str_erro_4,System.Globalization.NumberStyles.HexNumber);
                Erro_4 = int.Parse(str_erro_5,System.Globalization.NumberStyles.HexNumber);
                // Upper-casing lets a reply containing lowercase hex letters, such as "020a",
                // still match the uppercase case labels below.
                Erro_5 = str_erro_6.ToUpper();

                // Each value from 1 to 6 appends one message; 0 and any unlisted value append
                // nothing.
                switch (Erro_1)
                {
                    // As the first group, the text is already empty here, so a first field of "00"
                    // keeps the result empty.
                    case 0:
                        Retorno_Impressora = "";
                        break;
                    case 1: Retorno_Impressora += "Campo deve ser um ponteiro para string."; break;
                    case 2: Retorno_Impressora += "String com data inválida."; break;
                    case 3: Retorno_Impressora += "String com hora inválida."; break;
                    case 4: Retorno_Impressora += "String não está vazia ou contém data inválida."; break;
                    case 5: Retorno_Impressora += "String não está vazia ou contém hora inválida."; break;
                    case 6: Retorno_Impressora += "String não pode ser vazia."; break;

                }

                // Unlisted codes add nothing, and so does 0x03, which has its own empty case.
                // Nothing separates groups, so a message from this switch runs straight on from an
                // Erro_1 message.
                switch (Erro_2)
                {
                    // ?? leaves the text unchanged, because it is never null at this point.
                    case 0:
                        Retorno_Impressora = Retorno_Impressora ?? "";
                        break;
                    case 1: Retorno_Impressora += "Porta já está aberta."; break;
                    case 2: Retorno_Impressora += "Porta usada por outra aplicação."; break;
                    case 4: Retorno_Impressora += "Número de porta inválido."; break;
                    case 5: Retorno_Impressora += "Velocidade inválida."; break;
                    case 0x10: Retorno_Impressora += "String não está vazia ou contém hora inválida."; break;
                    case 0x03: break;
                }

                // Segundo grupo de defeitos da impressora
                if (Erro_3 >= 0x8000)
                {
                    // The checks run from the highest value down, and each match subtracts its
                    // value so it cannot also satisfy the smaller thresholds. Trace for Erro_3 =
                    // 0x8108: this check adds "Impressora(Offline) - " and leaves 0x108. Nothing
                    // matches until 0x100, which adds the paper-removal text and leaves 0x08. Then
                    // 0x08 adds "Sem papel - " and leaves 0.
                    Retorno_Impressora += "Impressora(Offline) - ";
                    Erro_3 = Erro_3 - 0x8000;   // informa que erro foi informado e so subtrai, para avisar se há outro erro.
                }
                if (Erro_3 >= 0x4000)
                {
                    Retorno_Impressora += "Erro de impressão - ";
                    Erro_3 = Erro_3 - 0x4000;   // informa que erro foi informado e so subtrai, para avisar se há outro erro.
                }
                if (Erro_3 >= 0x2000)
                {
                    Retorno_Impressora += "Tampa superior aberta - ";
                    Erro_3 = Erro_3 - 0x2000;   // informa que erro foi informado e so subtrai, para avisar se há outro erro.
                }
                if (Erro_3 >= 0x1000)
                {
                    // Each message in this group ends with " - ", so the last one leaves a
                    // trailing dash before any text from the later groups.
                    Retorno_Impressora += "Estado da gaveta = 1 - ";
                    Erro_3 = Erro_3 - 0x1000;   // informa que erro foi informado e so subtrai, para avisar se há outro erro.
                }
                if (Erro_3 >= 0x400)
                {
                    // 0x400 and 0x200 are subtracted without adding text, which keeps them from
                    // satisfying the smaller thresholds that follow.
                    Erro_3 = Erro_3 - 0x400;   // informa que erro foi informado e so subtrai, para avisar se há outro erro.
                }
                if (Erro_3 >= 0x200)
                {
                    Erro_3 = Erro_3 - 0x200;   // informa que erro foi informado e so subtrai, para avisar se há outro erro.
                }
                if (Erro_3 >= 0x100)
                {
                    Retorno_Impressora += "Aguardando retirada do papel - ";
                    Erro_3 = Erro_3 - 0x100;   // informa que erro foi informado e so subtrai, para avisar se há outro erro.
                }
                if (Erro_3 >= 0x80)
                {
                    Retorno_Impressora += "Aguardando inserção do papel - ";
                    Erro_3 = Erro_3 - 0x80;   // informa que erro foi informado e so subtrai, para avisar se há outro erro.
                }
                if (Erro_3 >= 0x40)
                {
                    Retorno_Impressora += "Estado do sensor inferior da estação de cheque = 1 - ";
                    Erro_3 = Erro_3 - 0x40;   // informa que erro foi informado e so subtrai, para avisar se há outro erro.
                }
                if (Erro_3 >= 0x20)
                {
                    Retorno_Impressora += "Estado do sensor superior da estação do cheque = 1 - ";
                    Erro_3 = Erro_3 - 0x20;   // informa que erro foi informado e so subtrai, para avisar se há outro erro.
                }
                if (Erro_3 >= 0x10)
                {
                    Retorno_Impressora += "Estado do sensor de autenticação = 1 - ";
                    Erro_3 = Erro_3 - 0x10;   // informa que erro foi informado e so subtrai, para avisar se há outro erro.
                }
                if (Erro_3 >= 0x08)
                {
                    Retorno_Impressora += "Sem papel - ";
                    Erro_3 = Erro_3 - 8;   // informa que erro foi informado e so subtrai, para avisar se há outro erro.
                }
                if (Erro_3 >= 0x04)
                {
                    // 0x04 is cleared with no message; the ?? assignment leaves the text as it is.
                    Retorno_Impressora = Retorno_Impressora ?? "";
                    Erro_3 = Erro_3 - 0x04;   // informa que erro foi informado e so subtrai, para avisar se há outro erro.
                }
                if (Erro_3 >= 0x02)
                {
                    // 0x02 appends the same "Sem papel - " as 0x08, so a value with both set, such
                    // as 0x0A, shows that text twice.
                    Retorno_Impressora += "Sem papel - ";
                    Erro_3 = Erro_3 - 0x02;   // informa que erro foi informado e so subtrai, para avisar se há outro erro.
                }
                if (Erro_3 >= 0x01)
                {
                    // 0x01 is cleared with no message, leaving Erro_3 at 0 once every threshold
                    // has been tested.
                    Retorno_Impressora = Retorno_Impressora ?? "";
                    Erro_3 = Erro_3 - 0x01;   // informa que erro foi informado e so subtrai, para avisar se há outro erro.
                }

                // Terceiro grupo de defeitos da impressora
                if (Erro_4 >= 0x8000)
                {
                    // Erro_4 uses the same subtract-and-continue scheme; 0x8000 and 0x4000 are
                    // cleared without text.
                    Erro_4 = Erro_4 - 0x8000;   // informa que erro foi informado e so subtrai, para avisar se há outro erro.
                }
                if (Erro_4 >= 0x4000)
                {
                    Erro_4 = Erro_4 - 0x4000;   // informa que erro foi informado e so subtrai, para avisar se há outro erro.
                }
                if (Erro_4 >= 0x1000)
                {
                    // Trace for Erro_4 = 0x1800: this check adds the technical-intervention text
                    // and leaves 0x800, which then adds the fiscal-memory message below and leaves
                    // 0.
                    Retorno_Impressora += "Modo de Intervenção Técnica - ";
                    Erro_4 = Erro_4 - 0x1000;   // informa que erro foi informado e so subtrai, para avisar se há outro erro.
                }

                if (Erro_4 >= 0x800)
                {
                    // Unlike the other bit messages, this one has no trailing " - ", so any Erro_5
                    // text follows it directly.
                    Retorno_Impressora += "Memoria fiscal com defeito ou cheia!";
                    Erro_4 = Erro_4 - 0x800;   // informa que erro foi informado e so subtrai, para avisar se há outro erro.
                }
                if (Erro_4 >= 0x400)
                {

                    // 0x400 is removed without adding any message.
                    Erro_4 = Erro_4 - 0x400;   // informa que erro foi informado e so subtrai, para avisar se há outro erro.
                }
                if (Erro_4 >= 0x80)
                {
                    // 0x80 is removed without a message; this is the last threshold tested in this
                    // group.
                    Erro_4 = Erro_4 - 0x80;   // informa que erro foi informado e so subtrai, para avisar se há outro erro.
                }


                // Quarto grupo de defeitos da impressora
                switch (Erro_5)
                {
                    // Matching is exact on the four-character upper-cased text, so a code missing
                    // from the table adds nothing. "0000" and "0305" also leave the text as it is.
                    case "0000": Retorno_Impressora = Retorno_Impressora ?? ""; break;
                    case "0001": Retorno_Impressora += "Erro interno"; break;
                    case "0002": Retorno_Impressora += "Erro de iniciação do equipamento"; break;
                    case "0003": Retorno_Impressora += "Erro de processo interno"; break;
                    case "0101": Retorno_Impressora += "Comando inválido para o estado atual"; break;
                    case "0102": Retorno_Impressora += "Comando inválido para o documento atual"; break;
                    case "0106": Retorno_Impressora += "Comando aceito apenas fora de intervenção"; break;
                    case "0107": Retorno_Impressora += "Comando aceito apenas dentro de intervenção"; break;
                    case "0108": Retorno_Impressora += "Comando inválido durante processo de scan"; break;
                    case "0109": Retorno_Impressora += "Excesso de intervenções"; break;

                    // The field is always four characters because of the fixed-width Substring, so
                    // keys must be written with all four digits, "0201" rather than "201".
                    case "0201": Retorno_Impressora += "Comando com frame inválido"; break;
                    case "0202": Retorno_Impressora += "Comando inválido"; break;
                    case "0203": Retorno_Impressora += "Campos em excesso"; break;
                    case "0204": Retorno_Impressora += "Campos em falta"; break;
                    case "0205": Retorno_Impressora += "Campo não opcional"; break;
                    case "0206": Retorno_Impressora += "Campo alfanumérico inválido"; break;
                    case "0207": Retorno_Impressora += "Campo alfabético inválido"; break;
                    case "0208": Retorno_Impressora += "Campo numérico inválido"; break;
                    case "0209": Retorno_Impressora += "Campo binário inválido"; break;
                    case "020A": Retorno_Impressora += "Campo imprimível inválido"; break;
                    case "020B": Retorno_Impressora += "Campo hexadecimal inválido"; break;
                    case "020C": Retorno_Impressora += "Campo data inválido"; break;
                    case "020D": Retorno_Impressora += "Campo hora inválido"; break;
                    case "020E": Retorno_Impressora += "Campo com atributos de impressão inválidos"; break;
                    case "020F": Retorno_Impressora += "Campo booleano inválido"; break;
                    case "0210": Retorno_Impressora += "Campo com tamanho inválido"; break;
                    case "0211": Retorno_Impressora += "Extensão de comando inválida"; break;
                    case "0212": Retorno_Impressora += "Código de barra não permitido"; break;
                    case "0213": Retorno_Impressora += "Atributos de impressão não permitidos"; break;
                    case "0214": Retorno_Impressora += "Atributos de impressão inválidos"; break;
                    case "0215": Retorno_Impressora += "Código de barras incorretamente definido"; break;
                    case "0217": Retorno_Impressora += "Comando invalido para a porta selecionada"; break;

                    case "0301": Retorno_Impressora += "Erro de hardware"; break;
                    case "0302": Retorno_Impressora += "Impressora não está pronta"; break;
                    case "0303": Retorno_Impressora += "Erro de Impressão"; break;
                    case "0304": Retorno_Impressora += "Falta de papel"; break;
                    case "0305": Retorno_Impressora = Retorno_Impressora ?? ""; break;
                    case "0306": Retorno_Impressora += "Erro em carga ou expulsão do papel"; break;
                    case "0307": Retorno_Impressora += "Característica não suportada pela impressora"; break;
                    case "0308": Retorno_Impressora += "Erro de display"; break;
                    case "0309": Retorno_Impressora += "Seqüência de scan inválida"; break;
                    case "300A": Retorno_Impressora += "Número de área de recorte inválido"; break;
                    case "300B": Retorno_Impressora += "Scanner não preparado"; break;
                    case "300C": Retorno_Impressora += "Qualidade de Logotipo não suportada pela impressora"; break;

                    case "030E": Retorno_Impressora += "Erro de leitura do microcódigo"; break;

                    case "0401": Retorno_Impressora += "Número de série inválido"; break;
                    case "0402": Retorno_Impressora += "Requer dados de fiscalização já configurados"; break;

                    case "0501": Retorno_Impressora += "Data / Hora não configurada"; break;
                    case "0502": Retorno_Impressora += "Data inválida"; break;
                    case "0503": Retorno_Impressora += "Data em intervalo inválido"; break;
                    case "0504": Retorno_Impressora += "Nome operador inválido"; break;
                    case "0505": Retorno_Impressora += "Número de caixa inválido"; break;
                    case "0508": Retorno_Impressora += "Dados de Cabeçalho ou rodapé inválidos"; break;
                    case "0509": Retorno_Impressora += "Excesso de fiscalização"; break;
                    case "500C": Retorno_Impressora += "Número máximo de meios de pagamento já definidos"; break;
                    case "050D": Retorno_Impressora += "Meio de pagamento já definido"; break;
                    case "050E": Retorno_Impressora += "Meio de pagamento inválido"; break;
                    case "050F": Retorno_Impressora += "Descrição do meio de pagamento inválido"; break;
                    case "0510": Retorno_Impressora += "Valor máximo de desconto inválido"; break;
                    case "0513": Retorno_Impressora += "Logotipo do usuário inválido"; break;
                    case "0514": Retorno_Impressora += "Seqüência de logotipo inválido"; break;
                    case "0515": Retorno_Impressora += "Configuração de display inválida"; break;
                    case "0516": Retorno_Impressora += "Dados do MICR inválidos"; break;
                    case "0517": Retorno_Impressora += "Campo de endereço inválido"; break;
                    case "0518": Retorno_Impressora += "Nome da loja não definido"; break;
                    case "0519": Retorno_Impressora += "Dados fiscais não definidos"; break;
                    case "510A": Retorno_Impressora += "Número seqüencial do ECF inválido"; break;
                    case "510B": Retorno_Impressora += "Simbologia do GT inválida, devem ser todos diferentes"; break;
                    case "510C": Retorno_Impressora += "Número de CNPJ inválido"; break;
                    case "051D": Retorno_Impressora += "Senha de fiscalização inválida"; break;
                    case "051E": Retorno_Impressora += "Último documento deve ser uma redução Z"; break;
                    case "051F": Retorno_Impressora += "Símbolo da moeda igual ao atualmente cadastrado"; break;
                    case "0520": Retorno_Impressora += "Identificação da alíquota não cadastrada"; break;
                    case "0521": Retorno_Impressora += "Alíquota não cadastrada"; break;

                    case "0601": Retorno_Impressora += "Memória de Fita-detalhe esgotada"; break;
                    case "0605": Retorno_Impressora += "Número de série invalido para a Memória de Fita-detalhe"; break;
                    case "0606": Retorno_Impressora += "Memória de Fita-detalhe não iniciada"; break;
                    case "0607": Retorno_Impressora += "Memória de Fita-detalhe não pode estar iniciada"; break;
                    case "0608": Retorno_Impressora += "Número de série da Memória de Fita-detalhe não confere"; break;
                    case "0609": Retorno_Impressora += "Erro Interno na Memória de Fita-detalhe"; break;

                    case "0701": Retorno_Impressora += "Valor inválido para o número do registro"; break;
                    case "0702": Retorno_Impressora += "Valor inválido para o número do item"; break;
                    case "0703": Retorno_Impressora += "Intervalo inválido para a leitura da MFD"; break;
                    case "0704": Retorno_Impressora += "Número de usuário inválido para MFD"; break;

                    case "0801": Retorno_Impressora += "Comando inválido com jornada fiscal fechada"; break;
                    case "0802": Retorno_Impressora += "Comando inválido com jornada fiscal aberta"; break;
                    case "0803": Retorno_Impressora += "Memória Fiscal esgotada"; break;
                    case "0804": Retorno_Impressora += "Jornada fiscal deve ser fechada"; break;
                    case "0805": Retorno_Impressora += "Não há meios de pagamento definidos"; break;
                    case "0806": Retorno_Impressora += "Excesso de meios de pagamento utilizados na jornada fiscal"; break;
                    case "0807": Retorno_Impressora += "Jornada fiscal sem movimento de vendas"; break;
                    case "0808": Retorno_Impressora += "Intervalo de jornada fiscal inválido"; break;
                    case "0809": Retorno_Impressora += "Existem mais dados para serem lidos"; break;
                    case "800A": Retorno_Impressora += "Não existem mais dados para serem lidos"; break;
                    case "800B": Retorno_Impressora += "Não pode abrir jornada fiscal"; break;
                    case "800C": Retorno_Impressora += "Não pode fechar jornada fiscal"; break;
                    case "080D": Retorno_Impressora += "Limite máximo do período fiscal atingido"; break;
                    case "080E": Retorno_Impressora += "Limite máximo do período fiscal não atingido"; break;
                    case "080F": Retorno_Impressora += "Abertura da jornada fiscal não permitida"; break;

                    case "0901": Retorno_Impressora += "Valor muito grande"; break;
                    case "0902": Retorno_Impressora += "Valor muito pequeno"; break;
                    case "0903": Retorno_Impressora += "Itens em excesso"; break;
                    case "0904": Retorno_Impressora += "Alíquotas em excesso"; break;
                    case "0905": Retorno_Impressora += "Desconto ou acréscimos em excesso"; break;
                    case "0906": Retorno_Impressora += "Meios de pagamento em excesso"; break;
                    case "0907": Retorno_Impressora += "Item não encontrado"; break;
                    case "0908": Retorno_Impressora += "Meio de pagamento não encontrado"; break;
                    case "0909": Retorno_Impressora += "Total nulo"; break;
                    case "900C": Retorno_Impressora += "Tipo de pagamento não definido"; break;
                    case "090F": Retorno_Impressora += "Alíquota não encontrada"; break;
                    case "0910": Retorno_Impressora += "Alíquota inválida"; break;
                    case "0911": Retorno_Impressora += "Excesso de meios de pagamento com CDC"; break;
                    case "0912": Retorno_Impressora += "Meio de pagamento com CDC já emitido"; break;
                    case "0913": Retorno_Impressora += "Meio de pagamento com CDC ainda não emitido"; break;
                    case "0914": Retorno_Impressora += "Leitura da Memória Fiscal – intervalo CRZ inválido"; break;
                    case "0915": Retorno_Impressora += "Leitura da Memória Fiscal – intervalo de data inválido"; break;

                    case "0A01": Retorno_Impressora += "Operação não permitida após desconto / acréscimo"; break;
                    case "0A02": Retorno_Impressora += "Operação não permitida após registro de pagamentos"; break;
                    case "0A03": Retorno_Impressora += "Tipo de item inválido"; break;
                    case "0A04": Retorno_Impressora += "Linha de descrição em branco"; break;
                    case "0A05": Retorno_Impressora += "Quantidade muito pequena"; break;
                    case "0A06": Retorno_Impressora += "Quantidade muito grande"; break;
                    case "0A07": Retorno_Impressora += "Total do item com valor muito alto"; break;
                    case "0A08": Retorno_Impressora += "Operação não permitida antes do registro de pagamentos"; break;
                    case "0A09": Retorno_Impressora += "Registro de pagamento incompleto"; break;
                    case "0A0A": Retorno_Impressora += "Registro de pagamento finalizado"; break;
                    case "0A0B": Retorno_Impressora += "Valor pago inválido"; break;
                    case "0A0C": Retorno_Impressora += "Valor de desconto ou acréscimo não permitido"; break;
                    case "0A0E": Retorno_Impressora += "Valor não pode ser zero"; break;
                    case "0A0F": Retorno_Impressora += "Operação não permitida antes do registro de itens"; break;
                    case "0A11": Retorno_Impressora += "Cancelamento de desconto e acréscimo somente para item atual"; break;
                    case "0A12": Retorno_Impressora += "Não foi possível cancelar último Cupom Fiscal"; break;
                    case "0A13": Retorno_Impressora += "Último Cupom Fiscal não encontrado"; break;
                    case "0A14": Retorno_Impressora += "Último Comprovante Não-Fiscal não encontrado"; break;
                    case "0A15": Retorno_Impressora += "Cancelamento de CDC necessária"; break;
                    case "0A16": Retorno_Impressora += "Número de item em Cupom Fiscal inválido"; break;
                    case "0A17": Retorno_Impressora += "Operação somente permitida após subtotalização"; break;
                    case "0A18": Retorno_Impressora += "Operação somente permitida durante a venda de itens"; break;
                    case "0A19": Retorno_Impressora += "Operação não permitida em item com desconto ou acréscimo"; break;
                    case "0A1A": Retorno_Impressora += "Dígitos de quantidade inválidos"; break;
                    case "0A1B": Retorno_Impressora += "Dígitos de valor unitário inválido"; break;
                    case "0A1C": Retorno_Impressora += "Não há desconto ou acréscimo a cancelar"; break;
                    case "0A1D": Retorno_Impressora += "Não há item para cancelar"; break;
                    case "0A1E": Retorno_Impressora += "Desconto ou acréscimo somente no item atual"; break;
                    case "0A1F": Retorno_Impressora += "Desconto ou acréscimo já efetuado"; break;
                    case "0A20": Retorno_Impressora += "Desconto ou acréscimo nulo não permitido"; break;
                    case "0A21": Retorno_Impressora += "Valor unitário inválido"; break;
                    case "0A22": Retorno_Impressora += "Quantidade inválida"; break;
                    case "0A23": Retorno_Impressora += "Código de item inválido"; break;
                    case "0A24": Retorno_Impressora += "Descrição inválida"; break;
                    case "0A25": Retorno_Impressora += "Operação de desconto ou acréscimo não permitida"; break;
                    case "0A26": Retorno_Impressora += "Mensagem promocional já impressa"; break;
                    case "0A27": Retorno_Impressora += "Linhas adicionais não podem ser impressas"; break;
                    case "0A28": Retorno_Impressora += "Dados do consumidor já impresso"; break;
                    case "0A29": Retorno_Impressora += "Dados do consumidor somente no fim do documento"; break;
                    case "0A2A": Retorno_Impressora += "Dados do consumidor somente no inicio do documento"; break;
                    case "0A2B": Retorno_Impressora += "Comando Inválido para o item"; break;

                    case "0E01": Retorno_Impressora += "Número de linhas em documento excedido"; break;
                    case "0E02": Retorno_Impressora += "Número do relatório inválido"; break;
                    case "0E03": Retorno_Impressora += "Operação não permitida após registro de itens"; break;
                    case "0E04": Retorno_Impressora += "Registro de valor nulo não permitido"; break;
                    case "0E05": Retorno_Impressora += "Não há desconto a cancelar"; break;
                    case "0E06": Retorno_Impressora += "Não há acréscimo a cancelar"; break;
                    case "0E07": Retorno_Impressora += "Operação somente permitida após subtotalização"; break;
                    case "0E08": Retorno_Impressora += "Operação somente permitida durante registro de itens"; break;
                    case "0E09": Retorno_Impressora += "Operação não-fiscal inválida"; break;
                    case "0E0A": Retorno_Impressora += "Último comprovante Não-Fiscal não encontrado"; break;
                    case "0E0B": Retorno_Impressora += "Meio de pagamento não encontrado"; break;
                    case "0E0C": Retorno_Impressora += "Não foi possível imprimir nova via"; break;
                    case "0E0D": Retorno_Impressora += "Não foi possível realizar reimpressão"; break;
                    case "0E0E": Retorno_Impressora += "Não foi possível imprimir nova parcela"; break;
                    case "0E0F": Retorno_Impressora += "Não há mais parcelas a imprimir"; break;
                    case "0E10": Retorno_Impressora += "Registro de item Não-Fiscal inválido"; break;
                    case "0E11": Retorno_Impressora += "Desconto ou acréscimo já efetuado"; break;
                    case "0E12": Retorno_Impressora += "Valor de desconto ou acréscimo inválido"; break;
                    case "0E13": Retorno_Impressora += "Não foi possível cancelar o item"; break;
                    case "0E14": Retorno_Impressora += "Itens em excesso"; break;
                    case "0E15": Retorno_Impressora += "Operação Não-Fiscal não cadastrada"; break;
                    case "0E16": Retorno_Impressora += "Excesso de relatórios / operações não-fiscais cadastradas"; break;
                    case "0E17": Retorno_Impressora += "Relatório não encontrado"; break;
                    case "0E18": Retorno_Impressora += "Comando não permitido"; break;
                    case "0E19": Retorno_Impressora += "Comando não permitido em operações não-fiscais para movimento de monetário"; break;
                    case "0E1A": Retorno_Impressora += "Comando permitido apenas em operações não-fiscais para movimento de monetário"; break;
                    case "0E1B": Retorno_Impressora += "Número de parcelas inválido para a emissão de CCD"; break;
                    case "0E1C": Retorno_Impressora += "Operação não fiscal já cadastrada"; break;
                    case "0E1D": Retorno_Impressora += "Relatório gerencial já cadastrado"; break;
                    case "0E1E": Retorno_Impressora += "Relatório Gerencial Inválido"; break;

                    // This is the last group of codes; any Erro_5 beyond this table falls out of
                    // the switch with no text added.
                    case "3001": Retorno_Impressora += "Configuração de cheque não registrada"; break;
                    case "3002": Retorno_Impressora += "Configuração de cheque não encontrada"; break;
                    case "3003": Retorno_Impressora += "Valor do cheque já impresso"; break;
                    case "3004": Retorno_Impressora += "Nominal ao cheque já impresso"; break;
                    case "3005": Retorno_Impressora += "Linhas adicionais no cheque já impresso"; break;
                    case "3006": Retorno_Impressora += "Autenticação já impressa"; break;
                    case "3007": Retorno_Impressora += "Número máximo de autenticações já impresso"; break;
                }

            }
            catch
            {
            }


            // For the reply "00000000810818000101" with Retorno 0, the result is
            // "Impressora(Offline) - Aguardando retirada do papel - Sem papel - ", then "Modo de
            // Intervenção Técnica - Memoria fiscal com defeito ou cheia!", then "Comando inválido
            // para o estado atual", joined in that order. An all-zero reply returns "".
            return Retorno_Impressora;
        } // fim do metodo Analisa_RetornoImpressora      
    }
}
