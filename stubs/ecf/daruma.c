/* Stand-in for DarumaFrameWork.dll (Daruma): the entry points the driver calls, over the core in
   nucleo.c. The files of the readings go to the folder set under START\LocalArquivos (bin/ when
   none): LeituraX.txt, LMF.txt, ESPELHO_MFD.txt, COTEPE_MF.txt, COTEPE_MFD.txt. Signing appends to
   the file a line "EAD" + the RSA signature (MD5, hex) made with the PEM private key given
   (soften.key), through OpenSSL's libcrypto. */
#include "nucleo.h"
#include <openssl/evp.h>
#include <openssl/pem.h>
#include <stdlib.h>
#include <string.h>

const char *MARCA = "DARUMA";

#define CMD(x) { carrega(1); return grava(x); }

static const char *reg(const char *chave)
{
    int i;
    for (i = 0; i < 16; i++) if (!strcmp(E.reg[i][0], chave)) return E.reg[i][1];
    return "";
}

static const char *local(const char *nome)
{
    static char p[1400];
    const char *d = *reg("START\\LocalArquivos") ? caminho_local(reg("START\\LocalArquivos")) : pasta_arquivos();
    snprintf(p, sizeof p, "%s%s%s", d, d[strlen(d) - 1] == '/' ? "" : "/", nome);
    return p;
}

static cent desconto(const char *tipo, const char *v)     /* only "D$" (discount in R$) */
{
    return strcmp(tipo, "D$") ? ERRO_PARAM : valor(v, 2);
}

static int relatorio(const char *t)     /* prints in the report, opening it if needed */
{
    int r = E.doc == RG ? OK : ecf_abre_rg("");
    return r == OK ? ecf_texto(RG, t) : r;
}

int rVerificarImpressoraLigada_ECF_Daruma(void) { return OK; }
int eDefinirProduto_Daruma(const char *produto) { return OK; }
int iSuprimento_ECF_Daruma(const char *v, const char *msg) CMD(ecf_cnf(1, valor(v, 2), msg))
int iSangria_ECF_Daruma(const char *v, const char *msg) CMD(ecf_cnf(0, valor(v, 2), msg))
int iReducaoZ_ECF_Daruma(const char *data, const char *hora) CMD(ecf_reducao_z())
int iLeituraX_ECF_Daruma(void) CMD(ecf_leitura_x(NULL))
int rLeituraX_ECF_Daruma(void) CMD(ecf_leitura_x(local("LeituraX.txt")))
int iCFAbrir_ECF_Daruma(const char *cpf, const char *nome, const char *endereco) CMD(ecf_abre_cf(cpf, nome, endereco))
int iCFVender_ECF_Daruma(const char *aliq, const char *qtd, const char *preco, const char *tipo, const char *v, const char *cod, const char *un, const char *desc)
    CMD(desconto(tipo, v) < 0 ? ERRO_PARAM : ecf_vende(cod, desc, aliq, valor(qtd, 3), valor(preco, 3), un, desconto(tipo, v)))
int iCFCancelarUltimoItem_ECF_Daruma(void) CMD(ecf_cancela_item(0))
int iCFCancelarItem_ECF_Daruma(const char *item) CMD(atoi(item) > 0 ? ecf_cancela_item(atoi(item)) : ERRO_PARAM)
int iCFTotalizarCupom_ECF_Daruma(const char *tipo, const char *v) CMD(desconto(tipo, v) < 0 ? ERRO_PARAM : ecf_totaliza(desconto(tipo, v)))
int iCFEfetuarPagamento_ECF_Daruma(const char *forma, const char *v, const char *info) CMD(ecf_paga(forma, forma, valor(v, 2)))
int iCFEncerrar_ECF_Daruma(const char *adicional, const char *msg) CMD(ecf_fecha_cf(msg))
int iCFCancelar_ECF_Daruma(void) CMD(ecf_cancela_cf())
int iCFIdentificarConsumidor_ECF_Daruma(const char *nome, const char *endereco, const char *cpf) CMD(ecf_identifica(cpf, nome, endereco))
int iCCDAbrirPadrao_ECF_Daruma(void) CMD(ecf_abre_ccd(NULL, 0))
int iCCDImprimirTexto_ECF_Daruma(const char *t) CMD(ecf_texto(CCD, t))
int iCCDFechar_ECF_Daruma(void) CMD(ecf_fecha(CCD))
int iRGAbrir_ECF_Daruma(const char *nome) CMD(ecf_abre_rg(nome))
int iRGImprimirTexto_ECF_Daruma(const char *t) CMD(relatorio(t))
int iRGFechar_ECF_Daruma(void) CMD(ecf_fecha(RG))
int iImprimirCodigoBarras_ECF_Daruma(const char *tipo, const char *largura, const char *altura, const char *texto, const char *codigo, const char *orientacao, const char *livre)
    CMD(ecf_codigo_barras(codigo, livre))
int eAbrirGaveta_ECF_Daruma(void) CMD(ecf_evento("gaveta acionada"))
int iMFLer_ECF_Daruma(const char *i, const char *f) CMD(ecf_lmf(NULL, strlen(i) > 4 ? 'D' : 'C', i, f, reg("ECF\\LMFCompleta")[0] == '1'))
int iMFLerSerial_ECF_Daruma(const char *i, const char *f) CMD(ecf_lmf(local("LMF.txt"), strlen(i) > 4 ? 'D' : 'C', i, f, reg("ECF\\LMFCompleta")[0] == '1'))
int rGerarRelatorio_ECF_Daruma(const char *rel, const char *tipo, const char *i, const char *f)
    CMD(ecf_cotepe(local(strcmp(rel, "MF") ? "COTEPE_MFD.txt" : "COTEPE_MF.txt"), strcmp(rel, "MF") != 0, strcmp(tipo, "DATAM") ? 'C' : 'D', i, f))
int rGerarEspelhoMFD_ECF_Daruma(const char *tipo, const char *i, const char *f) CMD(ecf_espelho(local("ESPELHO_MFD.txt"), tipo[0] == '2' ? 'C' : 'D', i, f))

int rVerificarReducaoZ_ECF_Daruma(char *status)
{
    carrega(0);
    sai(status, z_pendente() ? "1" : "0", 1);
    return OK;
}

int rCFSubTotal_ECF_Daruma(char *s)
{
    carrega(0);
    sprintf(s, "%lld", ecf_subtotal());
    return OK;
}

/* The last Z: movement ddmmyyyy 0, GT 8, GT at the start 26, discounts 44, cancelled 72, rates
   128 + 14k, F 352, I 380, N 408, rate table 842 + 5k ("T" + 4 digits), CRO 922, CRZ 926, COO 934,
   GNF 940, CCF 946, CDC 952, GRG 958. */
static void ultima_reducao(char *d)
{
    Z z;
    int i;
    ultimo_z(&z);
    memset(d, '0', 1164);
    d[1164] = 0;
    memcpy(d, z.mov + 6, 2), memcpy(d + 2, z.mov + 4, 2), memcpy(d + 4, z.mov, 4);
    poe(d, 8, 18, z.gt), poe(d, 26, 18, z.gt - z.bruta), poe(d, 44, 14, z.desc), poe(d, 72, 14, z.canc);
    for (i = 0; i < 16; i++) {
        poe(d, 128 + 14 * i, 14, z.tot[i]);
        if (z.aliq[i]) d[842 + 5 * i] = 'T', poe(d, 843 + 5 * i, 4, z.aliq[i]);
    }
    poe(d, 352, 14, z.tot[TRIB_F]), poe(d, 380, 14, z.tot[TRIB_I]), poe(d, 408, 14, z.tot[TRIB_N]);
    poe(d, 922, 4, z.cro), poe(d, 926, 4, z.crz), poe(d, 934, 6, z.coo), poe(d, 940, 6, z.gnf);
    poe(d, 946, 6, z.ccf), poe(d, 952, 6, z.cdc), poe(d, 958, 6, z.grg);
}

int rRetornarInformacao_ECF_Daruma(const char *indice, char *buf)
{
    char v[1200];
    Z z;
    carrega(0);
    ultimo_z(&z);
    switch (atoi(indice)) {
    case 1: snprintf(v, sizeof v, "%018lld", E.gt); break;
    case 26: snprintf(v, sizeof v, "%06ld", E.coo); break;
    case 30: snprintf(v, sizeof v, "%06ld", E.ccf); break;
    case 50: snprintf(v, sizeof v, "%06ld", E.cf_coo); break;        /* COO of the last CF */
    case 76: snprintf(v, sizeof v, "%s", E.sb); break;
    case 77: case 78: snprintf(v, sizeof v, "%s", E.serie); break;
    case 79: snprintf(v, sizeof v, "%s", TIPO); break;
    case 80: snprintf(v, sizeof v, "%s", MARCA); break;
    case 81: snprintf(v, sizeof v, "%s", MODELO); break;
    case 83: snprintf(v, sizeof v, "%s", VERSAO); break;
    case 90: snprintf(v, sizeof v, "%s", E.cnpj); break;
    case 91: snprintf(v, sizeof v, "%s", E.ie); break;
    case 94: snprintf(v, sizeof v, "%02d", E.usuario); break;
    case 107: snprintf(v, sizeof v, "%03d", E.caixa); break;
    case 140: ultima_reducao(v); break;
    case 150: snprintf(v, sizeof v, "  "); break;                   /* no additional fiscal memory */
    case 154: snprintf(v, sizeof v, "%s", z.emissao); break;
    default: return ERRO_PARAM;
    }
    sai(buf, v, strlen(buf));
    return OK;
}

int regAlterarValor_Daruma(const char *chave, const char *v)
{
    int i;
    carrega(0);
    for (i = 0; i < 16 && E.reg[i][0][0] && strcmp(E.reg[i][0], chave); i++);
    if (i == 16 || strlen(chave) > 255 || strlen(v) > 255) return ERRO_PARAM;
    strcpy(E.reg[i][0], chave);
    strcpy(E.reg[i][1], v);
    return grava(OK);
}

static EVP_PKEY *chave_privada(const char *arquivo)
{
    FILE *f = fopen(caminho_local(arquivo), "r");
    EVP_PKEY *k = f ? PEM_read_PrivateKey(f, NULL, NULL, NULL) : NULL;
    if (f) fclose(f);
    return k;
}

static char *le_arquivo(const char *arquivo, long *n)
{
    FILE *f = fopen(caminho_local(arquivo), "rb");
    char *d = NULL;
    if (f && !fseek(f, 0, SEEK_END) && (*n = ftell(f)) >= 0 && (d = malloc(*n + 1))) {
        rewind(f);
        if (fread(d, 1, *n, f) != (size_t)*n) free(d), d = NULL;
    }
    if (f) fclose(f);
    return d;
}

static void hex(const unsigned char *b, size_t n, char *dst, const char *digitos)
{
    size_t i;
    for (i = 0; i < n; i++) dst[2 * i] = digitos[b[i] >> 4], dst[2 * i + 1] = digitos[b[i] & 15];
    dst[2 * n] = 0;
}

int eRSAAssinarArquivo_ECF_Daruma(const char *arquivo, const char *chave)
{
    EVP_PKEY *k = chave_privada(chave);
    EVP_MD_CTX *c = EVP_MD_CTX_new();
    unsigned char ass[1024];
    char txt[2100];
    size_t n = sizeof ass;
    long tam;
    char *d = le_arquivo(arquivo, &tam);
    FILE *f;
    int r = -8;
    if (k && d && EVP_DigestSignInit(c, NULL, EVP_md5(), NULL, k) == 1 && EVP_DigestSign(c, ass, &n, (unsigned char *)d, tam) == 1
        && (f = fopen(caminho_local(arquivo), "ab"))) {
        hex(ass, n, txt, "0123456789ABCDEF");
        fprintf(f, "EAD%s\r\n", txt);
        fclose(f);
        r = OK;
    }
    EVP_MD_CTX_free(c);
    EVP_PKEY_free(k);
    free(d);
    return r;
}

int rRSAChavePublica_ECF_Daruma(const char *chave, char *modulo, char *expoente)
{
    EVP_PKEY *k = chave_privada(chave);
    BIGNUM *n = NULL, *e = NULL;
    char *hn = NULL, *he = NULL;
    int r = -8;
    if (k && EVP_PKEY_get_bn_param(k, "n", &n) && EVP_PKEY_get_bn_param(k, "e", &e) && (hn = BN_bn2hex(n)) && (he = BN_bn2hex(e))) {
        r = strlen(hn) > strlen(modulo) || strlen(he) > strlen(expoente) ? ERRO_PARAM : OK;
        if (r == OK) sai(modulo, hn, strlen(modulo)), sai(expoente, he, strlen(expoente));
    }
    OPENSSL_free(hn);
    OPENSSL_free(he);
    BN_free(n);
    BN_free(e);
    EVP_PKEY_free(k);
    return r;
}

int rCalcularMD5_ECF_Daruma(const char *arquivo, char *hash, char *md5hex)
{
    unsigned char md[EVP_MAX_MD_SIZE];
    unsigned int n;
    long tam;
    char *d = le_arquivo(arquivo, &tam);
    int r = d && EVP_Digest(d, tam, md, &n, EVP_md5(), NULL) == 1;
    if (r) hex(md, n, hash, "0123456789abcdef"), hex(md, n, md5hex, "0123456789ABCDEF");
    free(d);
    return r ? OK : -8;
}
