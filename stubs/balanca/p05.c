/* Stand-in for the scale library P05.DLL that CapturaPeso calls (AbrePorta, PegaPeso, FechaPorta).
   Built into bin/libp05.so and found through the dllmap in Funcoes.dll.config. The scale is the
   file peso.txt beside this library (bin/peso.txt): PegaPeso answers its grams as 5 digits
   ("01250" = 1.25 kg, at most 99999) while the port is open. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <libgen.h>
#include <string.h>
#include "peso.h"

static int aberta = 0;

int AbrePorta(int Porta, int BaudRate, int DataBits, int Paridade)
{
    aberta = Porta > 0;
    return aberta;
}

int PegaPeso(int OpcaoEscrita, char *Peso, const char *Local)
{
    Dl_info info;
    char arquivo[4096];
    long gramas;
    if (!aberta || !dladdr((void *)PegaPeso, &info)) return 0;
    strncpy(arquivo, info.dli_fname, sizeof arquivo - 16);
    arquivo[sizeof arquivo - 16] = 0;
    strcat(dirname(arquivo), "/peso.txt");
    gramas = le_peso(arquivo);
    sprintf(Peso, "%05ld", gramas > 99999 ? 99999 : gramas);
    return 1;
}

int FechaPorta(void)
{
    aberta = 0;
    return 1;
}
