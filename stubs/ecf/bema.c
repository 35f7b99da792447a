/* Stand-in for BemaFI32.dll (Bematech, built with -DBEMATECH), CONVECF.DLL (Sweda, -DSWEDA, prefix
   ECF_) and Elgin.dll (Elgin, -DELGIN, prefix Elgin_): the entry points of the Bematech-style API
   that the drivers call, over the core in nucleo.c. Outputs fill the caller's pre-sized buffer.
   The serial readings and the Sintegra records go to bin/nAssinado/Retorno.txt, the PAF files of
   ArquivoMFD to bin/nAssinado/COTEPE_MF.txt or COTEPE_MFD.txt. */
#include "nucleo.h"
#include <ctype.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#if defined(SWEDA)
#define F(n) ECF_##n
const char *MARCA = "SWEDA";
#elif defined(ELGIN)
#define F(n) Elgin_##n
const char *MARCA = "ELGIN";
#else
#define F(n) Bematech_FI_##n
const char *MARCA = "BEMATECH";
#endif

#define CMD(x) { carrega(1); return grava(x); }
#define LE(x) { carrega(0); x; return OK; }

static void sain(char *buf, cent v, int tam)
{
    char b[32];
    poe(b, 0, tam, v);
    b[tam] = 0;
    sai(buf, b, tam);
}

static const char *arquivo_pasta(const char *nome)
{
    static char p[1200];
    snprintf(p, sizeof p, "%s/%s", pasta_arquivos(), nome);
    return p;
}
#define RETORNO arquivo_pasta("Retorno.txt")

static int relatorio(const char *t)     /* the first line opens the report */
{
    int r = E.doc == RG ? OK : ecf_abre_rg("");
    return r == OK ? ecf_texto(RG, t) : r;
}

int F(AbrePortaSerial)(void) { return OK; }
int F(VerificaImpressoraLigada)(void) { return OK; }
int F(ResetaImpressora)(void) CMD(OK)
int F(AberturaDoDia)(const char *v, const char *forma) CMD(ecf_abertura(valor(v, 2), forma))
int F(FechamentoDoDia)(void) CMD(ecf_reducao_z())
int F(ReducaoZ)(const char *data, const char *hora) CMD(ecf_reducao_z())
int F(LeituraX)(void) CMD(ecf_leitura_x(NULL))
int F(LeituraXSerial)(void) CMD(ecf_leitura_x(RETORNO))
int F(AbreCupom)(const char *cpf) CMD(ecf_abre_cf(cpf, "", ""))
int F(IdentificaConsumidor)(const char *cpf, const char *nome, const char *endereco) CMD(ecf_identifica(cpf, nome, endereco))
int F(VendeItemDepartamento)(const char *cod, const char *desc, const char *aliq, const char *vunit, const char *qtd, const char *acresc, const char *desconto, const char *depto, const char *un)
    CMD(valor(acresc, 2) ? ERRO_PARAM : ecf_vende(cod, desc, aliq, valor(qtd, 3), valor(vunit, 3), un, valor(desconto, 2)))
int F(VendeItem)(const char *cod, const char *desc, const char *aliq, const char *tipoqtd, const char *qtd, int casas, const char *vunit, const char *tipodesc, const char *desconto)
    CMD(strcmp(tipodesc, "$") ? ERRO_PARAM : ecf_vende(cod, desc, aliq, valor(qtd, 3), valor(vunit, 3), "", valor(desconto, 2)))
int F(CancelaItemAnterior)(void) CMD(ecf_cancela_item(0))
int F(CancelaItemGenerico)(const char *item) CMD(atoi(item) > 0 ? ecf_cancela_item(atoi(item)) : ERRO_PARAM)
int F(IniciaFechamentoCupom)(const char *ad, const char *tipo, const char *v)
    CMD(strcasecmp(ad, "D") || strcmp(tipo, "$") ? ERRO_PARAM : ecf_totaliza(valor(v, 2)))
int F(EfetuaFormaPagamento)(const char *forma, const char *v) CMD(ecf_paga(forma, forma, valor(v, 2)))
int F(TerminaFechamentoCupom)(const char *msg) CMD(ecf_fecha_cf(msg))
int F(CancelaCupom)(void) CMD(ecf_cancela_cf())
int F(AbreComprovanteNaoFiscalVinculado)(const char *forma, const char *v, const char *coo) CMD(ecf_abre_ccd(forma, valor(v, 2)))
int F(UsaComprovanteNaoFiscalVinculado)(const char *t) CMD(ecf_texto(CCD, t))
int F(FechaComprovanteNaoFiscalVinculado)(void) CMD(ecf_fecha(CCD))
int F(RelatorioGerencial)(const char *t) CMD(relatorio(t))
int F(FechaRelatorioGerencial)(void) CMD(ecf_fecha(RG))
int F(CodigoBarrasCODE128MFD)(const char *c) CMD(ecf_codigo_barras(c, NULL))
int F(IniciaModoTEF)(void) CMD((E.tef = 1, ecf_evento("modo TEF iniciado")))
int F(FinalizaModoTEF)(void) CMD((E.tef = 0, ecf_evento("modo TEF finalizado")))
int F(AcionaGaveta)(void) CMD(ecf_evento("gaveta acionada"))
int F(Suprimento)(const char *v, const char *forma) CMD(ecf_cnf(1, valor(v, 2), forma))
int F(Sangria)(const char *v) CMD(ecf_cnf(0, valor(v, 2), ""))
int F(AtivaDesativaVendaUmaLinhaMFD)(int *flag) CMD((E.umalinha = *flag, OK))
int F(LeituraMemoriaFiscalReducaoMFD)(const char *i, const char *f, const char *flag) CMD(ecf_lmf(NULL, 'C', i, f, tolower(flag[0]) == 'c'))
int F(LeituraMemoriaFiscalDataMFD)(const char *i, const char *f, const char *flag) CMD(ecf_lmf(NULL, 'D', i, f, tolower(flag[0]) == 'c'))
int F(LeituraMemoriaFiscalSerialReducaoMFD)(const char *i, const char *f, const char *flag) CMD(ecf_lmf(RETORNO, 'C', i, f, tolower(flag[0]) == 'c'))
int F(LeituraMemoriaFiscalSerialDataMFD)(const char *i, const char *f, const char *flag) CMD(ecf_lmf(RETORNO, 'D', i, f, tolower(flag[0]) == 'c'))
int F(EspelhoMFD)(const char *arq, const char *i, const char *f, const char *tipo, const char *usuario, const char *pub, const char *priv)
    CMD(ecf_espelho(caminho_local(arq), toupper(tipo[0]), i, f))
int F(ArquivoMFD)(const char *arq, const char *i, const char *f, const char *tipo, const char *usuario, int mfd, const char *pub, const char *priv, int unico)
    CMD(ecf_cotepe(*arq ? caminho_local(arq) : arquivo_pasta(mfd ? "COTEPE_MFD.txt" : "COTEPE_MF.txt"), mfd, toupper(tipo[0]), i, f))

int F(NumeroCupom)(char *coo) LE(sain(coo, E.coo, 6))
int F(RetornaCOO)(char *coo) LE(sain(coo, E.coo, 6))
int F(ContadorCupomFiscalMFD)(char *ccf) LE(sain(ccf, E.ccf, 6))
int F(NumeroSerie)(char *s) LE(sai(s, E.serie, 15))
int F(NumeroSerieMFD)(char *s) LE(sai(s, E.serie, 15))
int F(GrandeTotal)(char *gt) LE(sain(gt, E.gt, 18))
int F(SubTotal)(char *s) LE(sain(s, ecf_subtotal(), 14))
int F(NumeroSubstituicoesProprietario)(char *n) LE(sain(n, E.usuario, 2))
int F(NumeroCaixa)(char *n) LE(sain(n, E.caixa, 4))
int F(VersaoFirmware)(char *v) LE(sai(v, VERSAO, 4))
int F(CNPJMFD)(char *c) LE(sai(c, E.cnpj, 20))
int F(InscricaoEstadualMFD)(char *c) LE(sai(c, E.ie, 20))
int F(MarcaModeloTipoImpressoraMFD)(char *marca, char *modelo, char *tipo) LE((sai(marca, MARCA, 15), sai(modelo, MODELO, 20), sai(tipo, TIPO, 7)))

int F(DataHoraImpressora)(char *data, char *hora)
{
    char b[32];
    agora("%d%m%y", b);
    sai(data, b, 6);
    agora("%H%M%S", b);
    sai(hora, b, 6);
    return OK;
}

int F(DataMovimento)(char *data)
{
    char b[16];
    carrega(0);
    snprintf(b, sizeof b, "%.2s%.2s%.2s", E.mov + 6, E.mov + 4, E.mov + 2);
    sai(data, E.mov[0] ? b : "000000", 6);
    return OK;
}

int F(DataHoraReducao)(char *data, char *hora)
{
    Z z;
    char b[16];
    carrega(0);
    ultimo_z(&z);
    snprintf(b, sizeof b, "%.4s%.2s", z.emissao, z.emissao + 6);
    sai(data, b, 6);
    sai(hora, z.emissao + 8, 6);
    return OK;
}

int F(VendaBruta)(char *v)
{
    Z z;
    carrega(0);
    ultimo_z(&z);
    sain(v, z.bruta, 18);
    return OK;
}

/* Recording date of the user and of the basic software: Bematech "dd/mm/yyyy hh:mm:ss", Sweda
   "ddmmyyhhmmss". No additional fiscal memory. */
int F(DataHoraGravacaoUsuarioSWBasicoMFAdicional)(char *usuario, char *sb, char *mfadicional)
{
    char b[32];
    carrega(0);
#ifdef SWEDA
    snprintf(b, sizeof b, "%.4s%.8s", E.sb, E.sb + 6);
#else
    snprintf(b, sizeof b, "%.2s/%.2s/%.4s %.2s:%.2s:%.2s", E.sb, E.sb + 2, E.sb + 4, E.sb + 8, E.sb + 10, E.sb + 12);
#endif
    sai(usuario, b, strlen(b));
    sai(sb, b, strlen(b));
    sai(mfadicional, " ", 1);
    return OK;
}

/* The last Z: CRO 2, CRZ 6, COO 10, GNF 16, CCF 22, GRG 28, CDC 34, GT 300, rates 318 + 14k, I 542,
   N 556, F 570, cancelled 682, discounts 696, rate table 1172 + 4k, movement ddmmyy 1236. */
int F(DadosUltimaReducaoMFD)(char *dados)
{
    char d[1243];
    Z z;
    int i;
    carrega(0);
    ultimo_z(&z);
    memset(d, '0', 1242);
    d[1242] = 0;
    poe(d, 2, 4, z.cro), poe(d, 6, 4, z.crz), poe(d, 10, 6, z.coo), poe(d, 16, 6, z.gnf);
    poe(d, 22, 6, z.ccf), poe(d, 28, 6, z.grg), poe(d, 34, 6, z.cdc), poe(d, 300, 18, z.gt);
    for (i = 0; i < 16; i++) poe(d, 318 + 14 * i, 14, z.tot[i]), poe(d, 1172 + 4 * i, 4, z.aliq[i]);
    poe(d, 542, 14, z.tot[TRIB_I]), poe(d, 556, 14, z.tot[TRIB_N]), poe(d, 570, 14, z.tot[TRIB_F]);
    poe(d, 682, 14, z.canc), poe(d, 696, 14, z.desc);
    memcpy(d + 1236, z.mov + 6, 2), memcpy(d + 1238, z.mov + 4, 2), memcpy(d + 1240, z.mov + 2, 2);
    sai(dados, d, 1242);
    return OK;
}

#ifdef ELGIN
int Elgin_VerificaEstadoImpressora(int *ack, int *st1, int *st2)
#else
int F(RetornoImpressora)(int *ack, int *st1, int *st2)
#endif
{
    carrega(0);
    *ack = 6;
    *st1 = E.st1 | (E.doc == CF ? ST1_CUPOM_ABERTO : 0);
    *st2 = E.st2;
    return OK;
}

/* Sintegra records of the last Z in Retorno.txt: a label, dots up to the value's column. */
static void campo(FILE *f, const char *rotulo, int col, const char *fmt, cent v)
{
    int n = fprintf(f, "%s", rotulo);
    for (; n < col; n++) fputc('.', f);
    fprintf(f, fmt, v);
    fputc('\n', f);
}

int F(RelatorioTipo60Mestre)(void)
{
    Z z;
    FILE *f;
    carrega(0);
    ultimo_z(&z);
    if (!(f = fopen(RETORNO, "w"))) return -8;
    fprintf(f, "Data de emissao.............................%.2s/%.2s/%.2s\n", z.mov + 6, z.mov + 4, z.mov + 2);
    fprintf(f, "Numero de serie......................%-15.15s\n", E.serie);
    campo(f, "Numero do equipamento", 48, "%04lld", E.caixa);
    fprintf(f, "Modelo do documento...............................2D\n");
    campo(f, "COO inicial", 46, "%06lld", z.coo_ini);
    campo(f, "COO final", 46, "%06lld", z.coo);
    campo(f, "Contador de reducao", 48, "%04lld", z.crz);
    campo(f, "Reinicio de Operacao", 48, "%04lld", z.cro);
    campo(f, "Venda Bruta", 37, "%015lld", z.bruta);
    campo(f, "Totalizador geral", 37, "%015lld", z.gt);
    fclose(f);
    return OK;
}

int F(RelatorioTipo60AnaliticoMFD)(void)
{
    Z z;
    FILE *f;
    int i;
    char r[32];
    carrega(0);
    ultimo_z(&z);
    if (!(f = fopen(RETORNO, "w"))) return -8;
    for (i = 0; i < NTRIB; i++) {
        if (i < 16 && !z.aliq[i]) continue;
        if (i < 16) snprintf(r, sizeof r, "Aliquota %04d", z.aliq[i]);
        else snprintf(r, sizeof r, "Aliquota %s", i == TRIB_F ? "F" : i == TRIB_I ? "I" : "N");
        campo(f, r, 37, "%015lld", z.tot[i]);
    }
    campo(f, "Cancelamentos", 37, "%015lld", z.canc);
    campo(f, "Descontos", 37, "%015lld", z.desc);
    fclose(f);
    return OK;
}
