/* Stand-in for the fiscal printers (ECF) behind BemaFI32.dll, DarumaFrameWork.dll, Elgin.dll,
   InterfaceEpson.dll and CONVECF.DLL: the core shared by the five brand entry points (bema.c,
   daruma.c, epson.c). It keeps the printer's state in bin/ecf-<marca>-estado.dat, its fiscal memory
   (one record per reduction Z) in bin/ecf-<marca>-mf.dat, and appends all it prints to the tape
   bin/ecf-<marca>-bobina.txt (the folder is the one of the .so). Every value comes from that state
   or from the clock. Results: 1 = OK, -2 = invalid parameter, -3 = rate not programmed, -27 = command
   refused (the reason is in the status bytes ST1/ST2, Bematech style). */
#include <stdio.h>

typedef long long cent;                 /* money in cents */

#define OK 1
#define ERRO_PARAM -2
#define ERRO_ALIQ -3
#define RECUSADO -27

/* ST1/ST2 bits set by a refused command (the rest of the Bematech status is never set) */
#define ST1_CUPOM_ABERTO 0x02
#define ST2_NAO_EXECUTADO 0x01
#define ST2_CANCELAMENTO 0x04
#define ST2_ALIQUOTA 0x10

#define MODELO "SIMULADOR ECF"         /* identity of every stand-in printer */
#define TIPO "ECF-IF"
#define VERSAO "010000"

enum { NENHUM, CF, CCD, RG };           /* document open */
enum { VENDA, TOTALIZADO, PAGO };       /* phase of an open CF */
enum { TRIB_F = 16, TRIB_I, TRIB_N, NTRIB };  /* totals: 16 rates, then F, I, N */

#define MAXIT 500
#define MAXPG 20

typedef struct {                        /* one reduction Z in the fiscal memory */
    long coo, crz, cro, gnf, ccf, grg, cdc, coo_ini;
    char mov[9], emissao[15];           /* yyyymmdd; ddmmyyyyhhmmss */
    cent gt, bruta, canc, desc, tot[NTRIB];
    int aliq[16];
} Z;

typedef struct {
    int tamanho;                        /* sizeof(Ecf): another layout starts a new printer */
    char serie[21], cnpj[21], ie[21], sb[15];
    int caixa, usuario, aliq[16];       /* rates in hundredths of %, 0 = free slot */
    long coo, ccf, gnf, grg, cdc, crz, cro, coo_ini;
    cent gt, bruta, canc, desc, tot[NTRIB], suprimento, sangria;
    char mov[9], ultimo_z[9];           /* movement day open (yyyymmdd, "" = closed); day of the last Z */
    int doc, fase, st1, st2, tef, umalinha;
    /* items and payments of the open CF, kept after closing for cancelling it and for the CCD */
    int nit, npg, cf_fechado;           /* cf_fechado: 1 closed, 2 closed and cancelled */
    long cf_coo;
    cent it_valor[MAXIT], cf_desc, cf_pago;
    unsigned char it_trib[MAXIT], it_canc[MAXIT], pg_ccd[MAXPG];
    char pg_forma[MAXPG][21];
    cent pg_valor[MAXPG];
    char reg[16][2][256];               /* Daruma's key/value settings */
} Ecf;

extern Ecf E;
extern const char *MARCA;               /* defined by each brand: "BEMATECH", ... */

void carrega(int comando);              /* loads the state; a command clears the status */
int grava(int r);                       /* saves the state and returns r */
const char *pasta_arquivos(void);       /* bin/nAssinado, created */
const char *caminho_local(const char *p); /* a Windows-style path from the caller, with '/' */
void agora(const char *fmt, char *dst);
void poe(char *dst, int pos, int tam, cent v);        /* zero-padded number */
void sai(char *buf, const char *v, int tam);          /* fills a caller's output buffer */
cent valor(const char *s, int casas);                 /* "05,50" / "5.5" -> units; -1 invalid */
int ultimo_z(Z *z);                                   /* 0 when there is none */
int z_pendente(void);
cent ecf_subtotal(void);                              /* of the open or last CF */

int ecf_abertura(cent valor, const char *forma);
int ecf_cnf(int suprimento, cent valor, const char *forma);
int ecf_abre_cf(const char *cpf, const char *nome, const char *endereco);
int ecf_vende(const char *cod, const char *desc, const char *aliq, cent qtd_mil, cent preco_mil, const char *un, cent desconto);
int ecf_cancela_item(int n);            /* n = 0: the last item */
int ecf_desconto_item(cent desconto);   /* a value discount on the last item sold */
int ecf_totaliza(cent desconto);
int ecf_paga(const char *forma, const char *descricao, cent v);
int ecf_texto_cf(const char *t);
int ecf_fecha_cf(const char *msg);
int ecf_cancela_cf(void);
int ecf_identifica(const char *cpf, const char *nome, const char *endereco);
int ecf_abre_ccd(const char *forma, cent v);  /* forma NULL: the first payment of the last CF */
int ecf_abre_rg(const char *titulo);
int ecf_texto(int doc, const char *t);  /* doc 0: the CCD or RG open */
int ecf_fecha(int doc);
int ecf_codigo_barras(const char *codigo, const char *rodape);
int ecf_leitura_x(const char *arquivo); /* arquivo NULL: printed */
int ecf_reducao_z(void);
int ecf_lmf(const char *arquivo, char tipo, const char *ini, const char *fim, int completa);
int ecf_espelho(const char *arquivo, char tipo, const char *ini, const char *fim);
int ecf_cotepe(const char *arquivo, int mfd, char tipo, const char *ini, const char *fim);
int ecf_evento(const char *t);          /* drawer, TEF mode: a line on the tape */
