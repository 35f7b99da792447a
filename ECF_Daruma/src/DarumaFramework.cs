/*
 * Declares the P/Invoke entry points of DarumaFrameWork.dll, each returning an int code, and
 * Confere_Erro turns a code into an operator message. Each call goes straight to the DLL. Unlike
 * the Bematech helper, Confere_Erro never queries the printer; it reads only the code it is given.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace ECF_Daruma
{
    /// <summary>
    /// Entradas da DarumaFrameWork.dll que Funcoes chama, mais Confere_Erro, que traduz o retorno
    /// (1 = OK). As saídas "ref string" são buffers pré-dimensionados pelo chamador (VBByRefStr).
    /// </summary>
    public static class DarumaFramework
    {
        /// <summary>
        /// Static, so there is one value for the whole process, shared by every caller that reads
        /// or writes it.
        /// </summary>
        public static int iRetorno;

        /// <summary>
        /// Strings without MarshalAs go in as read-only ANSI text under DllImport's default, so
        /// values and quantities cross as strings.
        /// </summary>
        [DllImport("DarumaFrameWork.dll")]
        public static extern int rVerificarImpressoraLigada_ECF_Daruma();
        [DllImport("DarumaFrameWork.dll")]
        public static extern int iSuprimento_ECF_Daruma(string Valor, string Mensagem);
        [DllImport("DarumaFrameWork.dll")]
        public static extern int iSangria_ECF_Daruma(string Valor, string Mensagem);
        [DllImport("DarumaFrameWork.dll")]
        public static extern int rVerificarReducaoZ_ECF_Daruma([MarshalAs(UnmanagedType.VBByRefStr)] ref string Status);
        [DllImport("DarumaFrameWork.dll")]
        public static extern int iReducaoZ_ECF_Daruma(string Data, string Hora);
        [DllImport("DarumaFrameWork.dll")]
        public static extern int eDefinirProduto_Daruma(string Produto);
        /// <summary>
        /// Indice is the only input; the answer comes back in Retorno, whose buffer length is set
        /// by the string the caller passes.
        /// </summary>
        [DllImport("DarumaFrameWork.dll")]
        public static extern int rRetornarInformacao_ECF_Daruma(string Indice, [MarshalAs(UnmanagedType.VBByRefStr)] ref string Retorno);
        [DllImport("DarumaFrameWork.dll")]
        public static extern int iCFAbrir_ECF_Daruma(string CPF, string Nome, string Endereco);
        /// <summary>
        /// Eight positional strings in a different order from Bematech's VendeItemDepartamento:
        /// here the tax rate comes first and the item code sixth.
        /// </summary>
        [DllImport("DarumaFrameWork.dll")]
        public static extern int iCFVender_ECF_Daruma(string Aliquota, string Quantidade, string PrecoUnitario, string TipoDescAcresc, string ValorDescAcresc, string CodigoItem, string Unidade, string Descricao);
        [DllImport("DarumaFrameWork.dll")]
        public static extern int iCFCancelarUltimoItem_ECF_Daruma();
        [DllImport("DarumaFrameWork.dll")]
        public static extern int iCFCancelarItem_ECF_Daruma(string NumeroItem);
        [DllImport("DarumaFrameWork.dll")]
        public static extern int iCFTotalizarCupom_ECF_Daruma(string TipoDescAcresc, string ValorDescAcresc);
        [DllImport("DarumaFrameWork.dll")]
        public static extern int iCFEfetuarPagamento_ECF_Daruma(string FormaPgto, string Valor, string InfoAdicional);
        [DllImport("DarumaFrameWork.dll")]
        public static extern int iCFEncerrar_ECF_Daruma(string CupomAdicional, string Mensagem);
        [DllImport("DarumaFrameWork.dll")]
        public static extern int iCFCancelar_ECF_Daruma();
        /// <summary>
        /// Takes a StringBuilder instead of a VBByRefStr string: its capacity is the buffer the DLL
        /// writes into, and its text is copied back on return.
        /// </summary>
        [DllImport("DarumaFrameWork.dll")]
        public static extern int rCFSubTotal_ECF_Daruma(StringBuilder SubTotal);
        [DllImport("DarumaFrameWork.dll")]
        public static extern int iCFIdentificarConsumidor_ECF_Daruma(string Nome, string Endereco, string CPF);
        [DllImport("DarumaFrameWork.dll")]
        public static extern int iCCDAbrirPadrao_ECF_Daruma();
        [DllImport("DarumaFrameWork.dll")]
        public static extern int iCCDImprimirTexto_ECF_Daruma(string Texto);
        [DllImport("DarumaFrameWork.dll")]
        public static extern int iCCDFechar_ECF_Daruma();
        [DllImport("DarumaFrameWork.dll")]
        public static extern int iRGAbrir_ECF_Daruma(string NomeRelatorio);
        [DllImport("DarumaFrameWork.dll")]
        public static extern int iRGImprimirTexto_ECF_Daruma(string Texto);
        [DllImport("DarumaFrameWork.dll")]
        public static extern int iRGFechar_ECF_Daruma();
        [DllImport("DarumaFrameWork.dll")]
        public static extern int iImprimirCodigoBarras_ECF_Daruma(string Tipo, string Largura, string Altura, string ImprTexto, string Codigo, string Orientacao, string TextoLivre);
        [DllImport("DarumaFrameWork.dll")]
        public static extern int eAbrirGaveta_ECF_Daruma();
        [DllImport("DarumaFrameWork.dll")]
        public static extern int iLeituraX_ECF_Daruma();
        [DllImport("DarumaFrameWork.dll")]
        public static extern int rLeituraX_ECF_Daruma();
        [DllImport("DarumaFrameWork.dll")]
        public static extern int iMFLer_ECF_Daruma(string Inicial, string Final);
        [DllImport("DarumaFrameWork.dll")]
        public static extern int iMFLerSerial_ECF_Daruma(string Inicial, string Final);
        [DllImport("DarumaFrameWork.dll")]
        public static extern int rGerarRelatorio_ECF_Daruma(string Relatorio, string Tipo, string Inicial, string Final);
        [DllImport("DarumaFrameWork.dll")]
        public static extern int rGerarEspelhoMFD_ECF_Daruma(string Tipo, string Inicial, string Final);
        [DllImport("DarumaFrameWork.dll")]
        public static extern int regAlterarValor_Daruma(string Chave, string Valor);
        [DllImport("DarumaFrameWork.dll")]
        public static extern int eRSAAssinarArquivo_ECF_Daruma(string Arquivo, string ChavePrivada);
        /// <summary>
        /// Reads ChavePrivada and writes Modulo and Expoente, each into its own pre-sized buffer.
        /// </summary>
        [DllImport("DarumaFrameWork.dll")]
        public static extern int rRSAChavePublica_ECF_Daruma(string ChavePrivada, [MarshalAs(UnmanagedType.VBByRefStr)] ref string Modulo, [MarshalAs(UnmanagedType.VBByRefStr)] ref string Expoente);
        /// <summary>
        /// Two StringBuilder outputs in one call; each needs its own capacity set before the call.
        /// </summary>
        [DllImport("DarumaFrameWork.dll")]
        public static extern int rCalcularMD5_ECF_Daruma(string Arquivo, StringBuilder MD5, StringBuilder MD5Hex);

        /// <summary>
        /// "" quando o retorno é 1; senão "Erro" + NewLine + o texto do retorno (nunca vazio).
        /// </summary>
        public static string Confere_Erro(int rt)
        {
            // 1 is the only code that returns "", so callers can test for an empty result to
            // detect success.
            if (rt == 1) return "";
            string Texto;
            // Only 0, -2, -3, -6 and -52 have their own text; every other code, -1 included, gets
            // the default text with the number appended. Example: -52 gives "Erro" + NewLine +
            // "Erro ao abrir o arquivo !", and -27 gives "Erro" + NewLine + "Erro de Execução na
            // Função. Verifique! (-27)".
            switch (rt)
            {
                case 0: Texto = "Erro de Comunicação !"; break;
                case -2: Texto = "Parâmetro Inválido !"; break;
                case -3: Texto = "Alíquota não programada !"; break;
                case -6: Texto = "Impressora Desligada ou Desconectada."; break;
                case -52: Texto = "Erro ao abrir o arquivo !"; break;
                default: Texto = "Erro de Execução na Função. Verifique! (" + rt + ")"; break;
            }
            // The header is always "Erro", unlike Bematech's Analisa_iRetorno, which can return
            // "Atenção".
            return "Erro" + Environment.NewLine + Texto;
        }
    }
}
