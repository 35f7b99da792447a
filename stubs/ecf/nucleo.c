/* Stand-in for the fiscal printers (ECF) of BemaFI32.dll, DarumaFrameWork.dll, Elgin.dll,
   InterfaceEpson.dll and CONVECF.DLL: the shared core (see nucleo.h). A document on the tape starts
   with a line of 48 '-' and a line "dd/mm/yyyy hh:mm:ss ... COO:nnnnnn"; the MFD mirror is read
   back from the tape by those lines. */
#define _GNU_SOURCE
#include "nucleo.h"
#include <ctype.h>
#include <dlfcn.h>
#include <stdarg.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <time.h>

#define SEPARADOR "------------------------------------------------"

Ecf E;
static FILE *destino;                   /* a reading written to a file instead of the tape */

static const char *pasta(void)          /* the folder of this .so (bin/) */
{
    static char p[1024];
    Dl_info d;
    char *b;
    if (!p[0] && dladdr((void *)pasta, &d)) {
        snprintf(p, sizeof p, "%s", d.dli_fname);
        if ((b = strrchr(p, '/'))) *b = 0; else strcpy(p, ".");
    }
    return p;
}

static const char *arquivo(const char *tipo)    /* bin/ecf-<marca>-<tipo> */
{
    static char nome[1100];
    int n = snprintf(nome, sizeof nome, "%s/ecf-", pasta()), i;
    for (i = 0; MARCA[i]; i++) nome[n++] = tolower((unsigned char)MARCA[i]);
    snprintf(nome + n, sizeof nome - n, "-%s", tipo);
    return nome;
}

const char *pasta_arquivos(void)
{
    static char p[1100];
    snprintf(p, sizeof p, "%s/nAssinado", pasta());
    mkdir(p, 0777);
    return p;
}

const char *caminho_local(const char *c)
{
    static char p[1100];
    int i;
    snprintf(p, sizeof p, "%s", c);
    for (i = 0; p[i]; i++) if (p[i] == '\\') p[i] = '/';
    return p;
}

void agora(const char *fmt, char *dst)
{
    time_t t = time(NULL);
    strftime(dst, 32, fmt, localtime(&t));
}

void carrega(int comando)
{
    FILE *f = fopen(arquivo("estado.dat"), "rb");
    if (!f || fread(&E, sizeof E, 1, f) != 1 || E.tamanho != sizeof E) {
        memset(&E, 0, sizeof E);        /* a new printer */
        E.tamanho = sizeof E;
        E.caixa = E.usuario = E.cro = 1;
        agora("%d%m%Y%H%M%S", E.sb);
        snprintf(E.serie, sizeof E.serie, "%.2s", MARCA);
        agora("%y%m%d%H%M%S", E.serie + 2);
        grava(0);
    }
    if (f) fclose(f);
    if (comando) E.st1 = E.st2 = 0;
}

int grava(int r)
{
    FILE *f = fopen(arquivo("estado.dat"), "wb");
    if (f) { fwrite(&E, sizeof E, 1, f); fclose(f); }
    return r;
}

static int recusa(int st2)
{
    E.st2 |= st2;
    return RECUSADO;
}

void poe(char *dst, int pos, int tam, cent v)
{
    char b[32];
    int n = snprintf(b, sizeof b, "%0*lld", tam, v);
    memcpy(dst + pos, b + n - tam, tam);
}

void sai(char *buf, const char *v, int tam)
{
    int i, n = strlen(v), cap = strlen(buf);
    if (cap && tam > cap) tam = cap;
    for (i = 0; i < tam; i++) buf[i] = i < n ? v[i] : ' ';
    buf[tam] = 0;
}

cent valor(const char *s, int casas)
{
    const char *p, *u = NULL;
    cent i = 0, f = 0;
    int nf = 0;
    for (p = s; *p; p++) if (*p == ',' || *p == '.') u = p;
    for (p = s; *p; p++) {
        if (isdigit((unsigned char)*p)) {
            if (u && p > u) { if (nf < casas) f = f * 10 + *p - '0', nf++; }
            else i = i * 10 + *p - '0';
        } else if (*p != ',' && *p != '.' && *p != ' ') return -1;
    }
    for (; nf < casas; nf++) f *= 10;
    for (; casas > 0; casas--) i *= 10;
    return i + f;
}

static const char *moeda(cent v)
{
    static char b[8][32];
    static int i;
    char *p = b[i++ & 7];
    snprintf(p, 32, "%s%lld,%02lld", v < 0 ? "-" : "", llabs(v) / 100, llabs(v) % 100);
    return p;
}

static void imprime(const char *fmt, ...)
{
    va_list a;
    FILE *f = destino ? destino : fopen(arquivo("bobina.txt"), "a");
    if (!f) return;
    va_start(a, fmt);
    vfprintf(f, fmt, a);
    va_end(a);
    fputc('\n', f);
    if (!destino) fclose(f);
}

static void imprime_texto(const char *t)      /* one tape line for each line of t */
{
    while (*t) {
        int n = strcspn(t, "\n"), m = n;
        if (m && t[m - 1] == '\r') m--;
        imprime("%.*s", m, t);
        t += n + (t[n] != 0);
    }
}

static void linha(const char *rotulo, cent v)
{
    imprime("%-30s%18s", rotulo, moeda(v));
}

static const char *rotulo(const int *aliq, int t)
{
    static char b[4][32];
    static int i;
    char *p = b[i++ & 3];
    if (t >= 16) return t == TRIB_F ? "F  SUBSTITUICAO" : t == TRIB_I ? "I  ISENTO" : "N  NAO INCIDENCIA";
    snprintf(p, 32, "T%02d %02d,%02d%%", t + 1, aliq[t] / 100, aliq[t] % 100);
    return p;
}

static void cabecalho(const char *titulo)
{
    char dh[32];
    agora("%d/%m/%Y %H:%M:%S", dh);
    imprime(SEPARADOR);
    imprime("%s%19sCOO:%06ld", dh, "", E.coo);
    imprime("%-20s%28s", MARCA, E.serie);
    imprime("CNPJ:%-20s IE:%s", E.cnpj, E.ie);
    imprime("%*s", 24 + (int)strlen(titulo) / 2, titulo);
}

int z_pendente(void)
{
    char hoje[32];
    agora("%Y%m%d", hoje);
    return E.mov[0] && strcmp(E.mov, hoje) < 0;
}

static int abre_movimento(void)
{
    char hoje[32];
    agora("%Y%m%d", hoje);
    if (E.mov[0]) return z_pendente() ? recusa(ST2_NAO_EXECUTADO) : OK;
    if (!strcmp(E.ultimo_z, hoje)) return recusa(ST2_NAO_EXECUTADO);   /* day closed by its Z */
    strcpy(E.mov, hoje);
    E.coo_ini = E.coo + 1;
    return OK;
}

/* A new document: doc < 0 is a reading, which needs no movement day. */
static int novo_doc(int doc, const char *titulo)
{
    int r;
    if (E.doc) return recusa(ST2_NAO_EXECUTADO);
    if (doc >= 0 && (r = abre_movimento()) != OK) return r;
    E.coo++;
    E.doc = doc < 0 ? NENHUM : doc;
    cabecalho(titulo);
    return OK;
}

int ecf_abertura(cent v, const char *forma)
{
    int r;
    if (v < 0) return ERRO_PARAM;
    if (E.doc) return recusa(ST2_NAO_EXECUTADO);
    if ((r = abre_movimento()) != OK || (r = ecf_leitura_x(NULL)) != OK) return r;
    return v > 0 ? ecf_cnf(1, v, forma) : OK;
}

int ecf_cnf(int suprimento, cent v, const char *forma)
{
    int r;
    if (v <= 0) return ERRO_PARAM;
    if ((r = novo_doc(NENHUM, "COMPROVANTE NAO FISCAL")) != OK) return r;
    E.gnf++;
    linha(suprimento ? "SUPRIMENTO" : "SANGRIA", v);
    if (forma && *forma) imprime("%s", forma);
    *(suprimento ? &E.suprimento : &E.sangria) += v;
    return OK;
}

int ecf_abre_cf(const char *cpf, const char *nome, const char *endereco)
{
    int r = novo_doc(CF, "CUPOM FISCAL");
    if (r != OK) return r;
    E.ccf++;
    E.fase = VENDA;
    E.nit = E.npg = E.cf_fechado = 0;
    E.cf_desc = E.cf_pago = 0;
    E.cf_coo = E.coo;
    imprime("CCF:%06ld", E.ccf);
    ecf_identifica(cpf, nome, endereco);
    imprime("ITEM CODIGO DESCRICAO");
    imprime("QTD UN VL UNIT(R$) ST VL ITEM(R$)");
    return OK;
}

static int tributo(const char *a)
{
    int i, v;
    switch (toupper((unsigned char)a[0])) {
    case 'F': return TRIB_F;
    case 'I': return TRIB_I;
    case 'N': return TRIB_N;
    case 'T': a++;
    }
    if (strlen(a) == 2 && strspn(a, "0123456789") == 2)     /* index of a programmed rate */
        return (i = atoi(a) - 1) >= 0 && i < 16 && E.aliq[i] ? i : ERRO_ALIQ;
    if (strlen(a) != 4 || strspn(a, "0123456789") != 4) return ERRO_PARAM;
    if (!(v = atoi(a))) return ERRO_ALIQ;
    for (i = 0; i < 16; i++) if (E.aliq[i] == v) return i;
    for (i = 0; i < 16; i++) if (!E.aliq[i]) return E.aliq[i] = v, i;   /* programmed on first use */
    return ERRO_ALIQ;
}

cent ecf_subtotal(void)
{
    cent s = 0;
    int i;
    for (i = 0; i < E.nit; i++) if (!E.it_canc[i]) s += E.it_valor[i];
    return s - E.cf_desc;
}

int ecf_vende(const char *cod, const char *desc, const char *aliq, cent qtd, cent preco, const char *un, cent desconto)
{
    int t;
    cent total;
    char q[48];
    if (E.doc != CF || E.fase != VENDA || E.nit >= MAXIT) return recusa(ST2_NAO_EXECUTADO);
    if (qtd <= 0 || preco <= 0 || desconto < 0) return ERRO_PARAM;
    total = (qtd * preco + 5000) / 10000;
    if (desconto > total) return ERRO_PARAM;
    if ((t = tributo(aliq)) < 0) return t;
    E.it_valor[E.nit] = total;
    E.it_trib[E.nit] = t;
    E.it_canc[E.nit++] = 0;
    E.bruta += total;
    E.gt += total;
    E.tot[t] += total;
    snprintf(q, sizeof q, "%lld,%03lld %s X %lld,%03lld", qtd / 1000, qtd % 1000, un, preco / 1000, preco % 1000);
    if (E.umalinha) imprime("%03d %s %s %s %s %s", E.nit, cod, desc, q, rotulo(E.aliq, t), moeda(total));
    else {
        imprime("%03d %s %s", E.nit, cod, desc);
        imprime("    %-26s%18s", q, moeda(total));
        imprime("    %s", rotulo(E.aliq, t));
    }
    return desconto ? ecf_desconto_item(desconto) : OK;
}

int ecf_desconto_item(cent desconto)
{
    int i = E.nit - 1;
    if (E.doc != CF || E.fase != VENDA || i < 0 || E.it_canc[i]) return recusa(ST2_NAO_EXECUTADO);
    if (desconto <= 0 || desconto > E.it_valor[i]) return ERRO_PARAM;
    E.it_valor[i] -= desconto;
    E.desc += desconto;
    E.tot[E.it_trib[i]] -= desconto;
    linha("    desconto item", -desconto);
    return OK;
}

int ecf_cancela_item(int n)
{
    int i = n > 0 ? n - 1 : E.nit - 1;
    if (E.doc != CF || E.fase != VENDA || n < 0 || i < 0 || i >= E.nit || E.it_canc[i]) return recusa(ST2_CANCELAMENTO);
    E.it_canc[i] = 1;
    E.canc += E.it_valor[i];
    E.tot[E.it_trib[i]] -= E.it_valor[i];
    imprime("CANCELAMENTO ITEM %03d", i + 1);
    linha("    valor cancelado", -E.it_valor[i]);
    return OK;
}

int ecf_totaliza(cent desconto)
{
    cent s = ecf_subtotal();
    if (E.doc != CF || E.fase != VENDA || s <= 0) return recusa(ST2_NAO_EXECUTADO);
    if (desconto < 0 || desconto >= s) return ERRO_PARAM;
    E.cf_desc = desconto;
    E.desc += desconto;
    E.fase = TOTALIZADO;
    linha("SUBTOTAL R$", s);
    if (desconto) linha("DESCONTO R$", -desconto);
    linha("TOTAL R$", s - desconto);
    return OK;
}

int ecf_paga(const char *forma, const char *descricao, cent v)
{
    int i;
    if (E.doc != CF || E.fase != TOTALIZADO || E.npg >= MAXPG) return recusa(ST2_NAO_EXECUTADO);
    if (v <= 0 || !forma || !*forma) return ERRO_PARAM;
    i = E.npg++;
    snprintf(E.pg_forma[i], sizeof E.pg_forma[i], "%s", forma);
    E.pg_valor[i] = v;
    E.pg_ccd[i] = 0;
    E.cf_pago += v;
    linha(descricao && *descricao ? descricao : forma, v);
    if (E.cf_pago >= ecf_subtotal()) E.fase = PAGO;
    return OK;
}

int ecf_texto_cf(const char *t)
{
    if (E.doc != CF) return recusa(ST2_NAO_EXECUTADO);
    imprime_texto(t);
    return OK;
}

int ecf_fecha_cf(const char *msg)
{
    if (E.doc != CF || E.fase != PAGO) return recusa(ST2_NAO_EXECUTADO);
    if (E.cf_pago > ecf_subtotal()) linha("TROCO R$", E.cf_pago - ecf_subtotal());
    if (msg) imprime_texto(msg);
    imprime("FIM DO CUPOM FISCAL CCF:%06ld", E.ccf);
    E.doc = NENHUM;
    E.cf_fechado = 1;
    return OK;
}

/* Cancels the open CF, or the last CF when no document came after it. */
int ecf_cancela_cf(void)
{
    int i, r;
    if (E.doc != CF) {
        if (E.cf_fechado != 1 || E.cf_coo != E.coo) return recusa(ST2_CANCELAMENTO);
        if ((r = novo_doc(NENHUM, "CUPOM FISCAL CANCELADO")) != OK) return r;
        imprime("COO do cupom cancelado: %06ld", E.cf_coo);
    }
    for (i = 0; i < E.nit; i++) if (!E.it_canc[i]) E.tot[E.it_trib[i]] -= E.it_valor[i];
    linha("CANCELAMENTO R$", ecf_subtotal());
    E.canc += ecf_subtotal() + E.cf_desc;
    E.desc -= E.cf_desc;
    imprime("CUPOM FISCAL CANCELADO");
    E.doc = NENHUM;
    E.cf_fechado = 2;
    return OK;
}

int ecf_identifica(const char *cpf, const char *nome, const char *endereco)
{
    if (E.doc != CF) return recusa(ST2_NAO_EXECUTADO);
    if (cpf && *cpf) imprime("CPF/CNPJ consumidor: %s", cpf);
    if (nome && *nome) imprime("Nome: %s", nome);
    if (endereco && *endereco) imprime("Endereco: %s", endereco);
    return OK;
}

int ecf_abre_ccd(const char *forma, cent v)
{
    int i, r;
    if (forma && !*forma) forma = NULL;
    for (i = 0; i < E.npg; i++) if (!E.pg_ccd[i] && (!forma || !strcasecmp(forma, E.pg_forma[i]))) break;
    if (E.cf_fechado != 1 || i == E.npg || v > E.pg_valor[i]) return recusa(ST2_NAO_EXECUTADO);
    if (v < 0) return ERRO_PARAM;
    if ((r = novo_doc(CCD, "COMPROVANTE CREDITO OU DEBITO")) != OK) return r;
    E.gnf++;
    E.cdc++;
    E.pg_ccd[i] = 1;
    imprime("COO do cupom fiscal: %06ld", E.cf_coo);
    linha(E.pg_forma[i], v ? v : E.pg_valor[i]);
    return OK;
}

int ecf_abre_rg(const char *titulo)
{
    int r = novo_doc(RG, "RELATORIO GERENCIAL");
    if (r != OK) return r;
    E.gnf++;
    E.grg++;
    if (titulo && *titulo) imprime("%s", titulo);
    return OK;
}

int ecf_texto(int doc, const char *t)
{
    if (E.doc == NENHUM || E.doc == CF || (doc && E.doc != doc)) return recusa(ST2_NAO_EXECUTADO);
    imprime_texto(t);
    return OK;
}

int ecf_fecha(int doc)
{
    if (E.doc != doc) return recusa(ST2_NAO_EXECUTADO);
    imprime("FIM DO %s", doc == CCD ? "COMPROVANTE" : "RELATORIO");
    E.doc = NENHUM;
    return OK;
}

int ecf_codigo_barras(const char *codigo, const char *rodape)
{
    if (E.doc != RG) return recusa(ST2_NAO_EXECUTADO);
    if (!*codigo) return ERRO_PARAM;
    imprime("[CODE128 %s]", codigo);
    imprime("%s", codigo);
    if (rodape) imprime_texto(rodape);
    return OK;
}

int ecf_evento(const char *t)
{
    imprime("[%s]", t);
    return OK;
}

/* Readings: printed as a document, or written to a file. */
static int abre_leitura(const char *arq, const char *titulo)
{
    int r;
    if (!arq) {
        if ((r = novo_doc(-1, titulo)) != OK) return r;
        E.gnf++;
        return OK;
    }
    if (!(destino = fopen(arq, "w"))) return -8;
    cabecalho(titulo);
    return OK;
}

static int fecha_leitura(void)
{
    if (destino) fclose(destino);
    destino = NULL;
    return OK;
}

static void atual(Z *z)
{
    memset(z, 0, sizeof *z);
    z->coo = E.coo, z->crz = E.crz, z->cro = E.cro, z->gnf = E.gnf, z->ccf = E.ccf, z->grg = E.grg, z->cdc = E.cdc;
    z->coo_ini = E.mov[0] ? E.coo_ini : E.coo;
    strcpy(z->mov, E.mov);
    agora("%d%m%Y%H%M%S", z->emissao);
    z->gt = E.gt, z->bruta = E.bruta, z->canc = E.canc, z->desc = E.desc;
    memcpy(z->tot, E.tot, sizeof z->tot);
    memcpy(z->aliq, E.aliq, sizeof z->aliq);
}

static void corpo(const Z *z)
{
    int i;
    imprime("CONTADORES");
    imprime("CRZ:%04ld CRO:%04ld COO:%06ld CCF:%06ld", z->crz, z->cro, z->coo, z->ccf);
    imprime("GNF:%06ld GRG:%06ld CDC:%06ld COO INICIAL:%06ld", z->gnf, z->grg, z->cdc, z->coo_ini);
    imprime("TOTALIZADORES");
    linha("GRANDE TOTAL", z->gt);
    linha("VENDA BRUTA", z->bruta);
    linha("CANCELAMENTOS", z->canc);
    linha("DESCONTOS", z->desc);
    linha("VENDA LIQUIDA", z->bruta - z->canc - z->desc);
    for (i = 0; i < NTRIB; i++) if (i >= 16 || z->aliq[i]) linha(rotulo(z->aliq, i), z->tot[i]);
}

int ecf_leitura_x(const char *arq)
{
    Z z;
    int r = abre_leitura(arq, "LEITURA X");
    if (r != OK) return r;
    atual(&z);
    corpo(&z);
    linha("SUPRIMENTOS", E.suprimento);
    linha("SANGRIAS", E.sangria);
    return fecha_leitura();
}

int ultimo_z(Z *z)
{
    FILE *f = fopen(arquivo("mf.dat"), "rb");
    int ok = f && !fseek(f, -(long)sizeof *z, SEEK_END) && fread(z, sizeof *z, 1, f) == 1;
    if (f) fclose(f);
    if (!ok) {
        memset(z, 0, sizeof *z);
        strcpy(z->mov, "00000000");
        strcpy(z->emissao, "00000000000000");
    }
    return ok;
}

int ecf_reducao_z(void)
{
    Z z;
    FILE *f;
    int r;
    char hoje[32];
    agora("%Y%m%d", hoje);
    if (!E.mov[0] && !strcmp(E.ultimo_z, hoje)) return recusa(ST2_NAO_EXECUTADO);
    if ((r = novo_doc(-1, "REDUCAO Z")) != OK) return r;
    E.crz++;
    atual(&z);
    if (!z.mov[0]) strcpy(z.mov, hoje);
    imprime("MOVIMENTO DO DIA: %.2s/%.2s/%.4s", z.mov + 6, z.mov + 4, z.mov);
    corpo(&z);
    if (!(f = fopen(arquivo("mf.dat"), "ab")) || fwrite(&z, sizeof z, 1, f) != 1) return -8;
    fclose(f);
    strcpy(E.ultimo_z, z.mov);
    E.mov[0] = 0;
    E.bruta = E.canc = E.desc = E.suprimento = E.sangria = 0;
    memset(E.tot, 0, sizeof E.tot);
    return OK;
}

/* A range of counters (tipo 'C') or of dates (tipo 'D': ddmmyy, ddmmyyyy, dd/mm/yy, dd/mm/yyyy). */
static long chave(char tipo, const char *s)
{
    char b[16];
    int n = 0, d, m, y;
    for (; *s && n < 15; s++) {
        if (isdigit((unsigned char)*s)) b[n++] = *s;
        else if (tipo != 'D' || *s != '/') return -1;
    }
    b[n] = 0;
    if (!n) return -1;
    if (tipo != 'D') return atol(b);
    if ((n != 6 && n != 8) || sscanf(b, n == 6 ? "%2d%2d%2d" : "%2d%2d%4d", &d, &m, &y) != 3) return -1;
    return (n == 6 ? 2000 + y : y) * 10000L + m * 100 + d;
}

static int faixa(char tipo, const char *ini, const char *fim, long *a, long *b)
{
    *a = chave(tipo, ini);
    *b = chave(tipo, fim);
    return *a >= 0 && *b >= *a ? OK : ERRO_PARAM;
}

int ecf_lmf(const char *arq, char tipo, const char *ini, const char *fim, int completa)
{
    long a, b, k;
    int r, n = 0;
    Z z, s;
    FILE *f;
    if ((r = faixa(tipo, ini, fim, &a, &b)) != OK) return r;
    if ((r = abre_leitura(arq, completa ? "LEITURA MEMORIA FISCAL COMPLETA" : "LEITURA MEMORIA FISCAL SIMPLIFICADA")) != OK) return r;
    imprime("%s %s a %s", tipo == 'D' ? "PERIODO" : "CRZ", ini, fim);
    memset(&s, 0, sizeof s);
    for (f = fopen(arquivo("mf.dat"), "rb"); f && fread(&z, sizeof z, 1, f) == 1;) {
        k = tipo == 'D' ? atol(z.mov) : z.crz;
        if (k < a || k > b) continue;
        n++;
        s.bruta += z.bruta, s.canc += z.canc, s.desc += z.desc;
        if (!completa) continue;
        imprime("REDUCAO Z  MOVIMENTO %.2s/%.2s/%.4s", z.mov + 6, z.mov + 4, z.mov);
        corpo(&z);
    }
    if (f) fclose(f);
    imprime("REDUCOES NO PERIODO: %d", n);
    linha("VENDA BRUTA NO PERIODO", s.bruta);
    linha("CANCELAMENTOS NO PERIODO", s.canc);
    linha("DESCONTOS NO PERIODO", s.desc);
    return fecha_leitura();
}

/* Copies from the tape the documents whose COO (tipo 'C') or date (tipo 'D') is in [a, b]. */
static void copia_docs(FILE *out, char tipo, long a, long b, const char *prefixo)
{
    FILE *in = fopen(arquivo("bobina.txt"), "r");
    char l[2048];
    int dentro = 0, sep = 0, d, m, y, h, mi, s;
    long coo;
    while (in && fgets(l, sizeof l, in)) {
        if (!strncmp(l, SEPARADOR "\n", sizeof SEPARADOR)) { sep = 1; continue; }
        if (sep && sscanf(l, "%d/%d/%d %d:%d:%d COO:%ld", &d, &m, &y, &h, &mi, &s, &coo) == 7) {
            long k = tipo == 'D' ? y * 10000L + m * 100 + d : coo;
            dentro = k >= a && k <= b;
        }
        if (dentro && sep) fprintf(out, "%s" SEPARADOR "\n", prefixo);
        if (dentro) fprintf(out, "%s%s", prefixo, l);
        sep = 0;
    }
    if (in) fclose(in);
}

int ecf_espelho(const char *arq, char tipo, const char *ini, const char *fim)
{
    long a, b;
    int r = faixa(tipo, ini, fim, &a, &b);
    if (r != OK) return r;
    if ((r = abre_leitura(arq, "ESPELHO DA MFD")) != OK) return r;
    imprime("%s %s a %s", tipo == 'D' ? "PERIODO" : "COO", ini, fim);
    copia_docs(destino, tipo, a, b, "");
    return fecha_leitura();
}

/* The PAF file of the fiscal memory (E12 a Z, E13 a rate) or of the MFD (E21 a tape line). */
int ecf_cotepe(const char *arq, int mfd, char tipo, const char *ini, const char *fim)
{
    long a, b, k;
    int i, r = faixa(tipo, ini, fim, &a, &b);
    Z z;
    FILE *f, *o;
    if (r != OK) return r;
    if (!(o = fopen(arq, "w"))) return -8;
    fprintf(o, "E01|%s|%s|%s|%s|%s|%s|%s\n", E.serie, MARCA, E.cnpj, mfd ? "MFD" : "MF", tipo == 'D' ? "DATA" : "CONTADOR", ini, fim);
    if (mfd) copia_docs(o, tipo, a, b, "E21|");
    for (f = mfd ? NULL : fopen(arquivo("mf.dat"), "rb"); f && fread(&z, sizeof z, 1, f) == 1;) {
        k = tipo == 'D' ? atol(z.mov) : z.crz;
        if (k < a || k > b) continue;
        fprintf(o, "E12|%04ld|%06ld|%04ld|%s|%s|%lld|%lld|%lld|%lld\n", z.crz, z.coo, z.cro, z.mov, z.emissao, z.gt, z.bruta, z.canc, z.desc);
        for (i = 0; i < NTRIB; i++) if (i >= 16 || z.aliq[i]) fprintf(o, "E13|%04ld|%s|%lld\n", z.crz, rotulo(z.aliq, i), z.tot[i]);
    }
    if (f) fclose(f);
    fclose(o);
    return OK;
}
