/* Stand-in for InterfaceEpson.dll (Epson): the entry points the driver calls, over the core in
   nucleo.c. 0 is OK, any other value an error (the core's code). Amounts come as integers with
   implied decimals (dwCasasDecimais). */
#include "nucleo.h"
#include <stdlib.h>
#include <string.h>

const char *MARCA = "EPSON";

#define LE(x) { carrega(0); x; return 0; }

static int ep(int r)
{
    return grava(r) == OK ? 0 : r;
}
#define CMD(x) { carrega(1); return ep(x); }

static cent inteiro(const char *s, int casas, int alvo)    /* "0550", 2 -> alvo decimals */
{
    cent v = strpbrk(s, ",.") ? -1 : valor(s, 0);
    for (; v > 0 && casas < alvo; casas++) v *= 10;
    for (; v > 0 && casas > alvo; casas--) v /= 10;
    return v;
}

static int paga(const char *num, const char *v, int casas, const char *descricao)
{
    int r = E.doc == CF && E.fase == VENDA ? ecf_totaliza(0) : OK;     /* the first payment totals */
    return r == OK ? ecf_paga(num, descricao, inteiro(v, casas, 2)) : r;
}

int EPSON_Serial_Abrir_Porta(int velocidade, int porta) { return 0; }
int EPSON_RelatorioFiscal_Abrir_Dia(void) CMD(ecf_abertura(0, ""))
int EPSON_RelatorioFiscal_LeituraX(void) CMD(ecf_leitura_x(NULL))
int EPSON_RelatorioFiscal_RZ(const char *data, const char *hora, int verao, const char *crz) CMD(ecf_reducao_z())
int EPSON_Fiscal_Abrir_Cupom(const char *cnpj, const char *nome, const char *end1, const char *end2, int posicao) CMD(ecf_abre_cf(cnpj, nome, end1))
int EPSON_Fiscal_Vender_Item(const char *cod, const char *desc, const char *qtd, int casasqtd, const char *un, const char *preco, int casaspreco, const char *aliq, int linhas)
    CMD(ecf_vende(cod, desc, aliq, inteiro(qtd, casasqtd, 3), inteiro(preco, casaspreco, 3), un, 0))
int EPSON_Fiscal_Cancelar_Ultimo_Item(void) CMD(ecf_cancela_item(0))
int EPSON_Fiscal_Cancelar_Item(const char *item) CMD(atoi(item) > 0 ? ecf_cancela_item(atoi(item)) : ERRO_PARAM)
int EPSON_Fiscal_Desconto_Acrescimo_Item(const char *v, int casas, int desconto, int percentual)
    CMD(!desconto || percentual ? ERRO_PARAM : ecf_desconto_item(inteiro(v, casas, 2)))
int EPSON_Fiscal_Desconto_Acrescimo_Subtotal(const char *v, int casas, int desconto, int percentual)
    CMD(!desconto || percentual ? ERRO_PARAM : ecf_totaliza(inteiro(v, casas, 2)))
int EPSON_Fiscal_Pagamento(const char *num, const char *v, int casas, const char *descricao1, const char *descricao2) CMD(paga(num, v, casas, descricao1))
int EPSON_Fiscal_Imprimir_MensagemEX(const char *t) CMD(ecf_texto_cf(t))
int EPSON_Fiscal_Fechar_Cupom(int cortar, int adicional) CMD(ecf_fecha_cf(NULL))
int EPSON_Fiscal_Cancelar_Cupom(void) CMD(ecf_cancela_cf())
int EPSON_NaoFiscal_Abrir_CCD(const char *num, const char *v, int casas, const char *parcelas) CMD(ecf_abre_ccd(num, inteiro(v, casas, 2)))
int EPSON_NaoFiscal_Imprimir_Linha(const char *t) CMD(ecf_texto(0, t))
int EPSON_NaoFiscal_Fechar_CCD(int cortar) CMD(ecf_fecha(CCD))
int EPSON_NaoFiscal_Abrir_Relatorio_Gerencial(const char *num) CMD(ecf_abre_rg(""))
int EPSON_NaoFiscal_Fechar_Relatorio_Gerencial(int cortar) CMD(ecf_fecha(RG))
int EPSON_NaoFiscal_Imprimir_Codigo_Barras(int tipo, int altura, int largura, int posicao, int caracter, const char *c) CMD(ecf_codigo_barras(c, NULL))
int EPSON_Impressora_Abrir_Gaveta(void) CMD(ecf_evento("gaveta acionada"))
int EPSON_NaoFiscal_Fundo_Troco(const char *v, int casas) CMD(ecf_cnf(1, inteiro(v, casas, 2), ""))
int EPSON_NaoFiscal_Sangria(const char *v, int casas) CMD(ecf_cnf(0, inteiro(v, casas, 2), ""))

/* COO 0, GNF 6, GRG 12, CDC 18, CRZ 24, CRO 30, CCF 42 (6 digits each) */
int EPSON_Obter_Contadores(char *d)
{
    carrega(0);
    memset(d, '0', 48);
    d[48] = 0;
    poe(d, 0, 6, E.coo), poe(d, 6, 6, E.gnf), poe(d, 12, 6, E.grg), poe(d, 18, 6, E.cdc);
    poe(d, 24, 6, E.crz), poe(d, 30, 6, E.cro), poe(d, 42, 6, E.ccf);
    return 0;
}

/* serial 0, brand 40, model 60, type 80 (20 each) */
int EPSON_Obter_Dados_Impressora(char *d)
{
    carrega(0);
    sprintf(d, "%-40.20s%-20s%-20s%-20s", E.serie, MARCA, MODELO, TIPO);
    return 0;
}

int EPSON_Obter_Dados_Usuario(char *d) LE(sprintf(d, "%-18.18s%-15.15s%-15s", E.cnpj, E.ie, ""))
int EPSON_Obter_Numero_ECF_Loja(char *d) LE(sprintf(d, "%03d%04d", E.caixa, 1))
int EPSON_Obter_Estado_Impressora(char *d) LE(sai(d, "00000000000000000000", 20))

int EPSON_Obter_Versao_SWBasicoEX(char *versao, char *data, char *hora)
{
    carrega(0);
    sprintf(versao, "%.2s.%.2s.%.2s", VERSAO, VERSAO + 2, VERSAO + 4);
    sprintf(data, "%.8s", E.sb);
    sprintf(hora, "%.6s", E.sb + 8);
    return 0;
}

int EPSON_Obter_Venda_Bruta(char *dia, char *ultima)
{
    Z z;
    carrega(0);
    ultimo_z(&z);
    memset(dia, 0, 16), poe(dia, 0, 15, E.bruta);
    memset(ultima, 0, 16), poe(ultima, 0, 15, z.bruta);
    return 0;
}

/* The last Z: emission ddmmyyyyhhmmss 0, COO 20, CRZ 26, CRO 32, GNF 38, CDC 44, GRG 56, CCF 62,
   GT 86 (18), cancelled 104 (17), discounts 121 (17), 16 slots at 257 + 5k ("T1800", or "F", "I",
   "N" for those totals) with their totals at 383 + 17k, movement ddmmyyyy 1159. */
int EPSON_Obter_Dados_Ultima_RZ(char *d)
{
    Z z;
    int i, j = 0;
    carrega(0);
    ultimo_z(&z);
    memset(d, '0', 1167);
    d[1167] = 0;
    memcpy(d, z.emissao, 14);
    poe(d, 20, 6, z.coo), poe(d, 26, 6, z.crz), poe(d, 32, 6, z.cro), poe(d, 38, 6, z.gnf), poe(d, 44, 6, z.cdc);
    poe(d, 56, 6, z.grg), poe(d, 62, 6, z.ccf), poe(d, 86, 18, z.gt), poe(d, 104, 17, z.canc), poe(d, 121, 17, z.desc);
    for (i = 0; i < NTRIB && j < 16; i++) {
        if (i < 16 && !z.aliq[i]) continue;
        if (i < 16) d[257 + 5 * j] = 'T', poe(d, 258 + 5 * j, 4, z.aliq[i]);
        else memcpy(d + 257 + 5 * j, i == TRIB_F ? "F    " : i == TRIB_I ? "I    " : "N    ", 5);
        poe(d, 383 + 17 * j++, 17, z.tot[i]);
    }
    memcpy(d + 1159, z.mov + 6, 2), memcpy(d + 1161, z.mov + 4, 2), memcpy(d + 1163, z.mov, 4);
    return 0;
}
