/* Stand-in for a continuous-output serial scale (read by BalancaContinuo.Pesar and by Mensagem's own
   port in CapturaPeso.PesaDireto). Usage: balanca LINK [PESO]. Opens a pseudo-terminal pair, makes
   LINK a symbolic link to its device (the run sets PAF_COMn=LINK for the SerialPort stand-in) and
   every 100 ms sends 15 equal frames STX "<mcu>" weight-in-kg "kg" ETX in one write, the weight
   read from the file PESO (default: peso.txt beside this program, i.e. bin/peso.txt) in grams.
   Runs until it is killed. */
#define _GNU_SOURCE
#include <fcntl.h>
#include <libgen.h>
#include <stdlib.h>
#include <string.h>
#include <termios.h>
#include <unistd.h>
#include "peso.h"

int main(int argc, char **argv)
{
    char arquivo[4096], quadro[64], rajada[1024];
    struct termios t;
    int mestre, escravo, i, n;
    if (argc < 2) { fprintf(stderr, "uso: balanca LINK [PESO]\n"); return 2; }
    if (argc > 2) snprintf(arquivo, sizeof arquivo, "%s", argv[2]);
    else
    {
        n = readlink("/proc/self/exe", arquivo, sizeof arquivo - 16);
        arquivo[n < 0 ? 0 : n] = 0;
        strcat(dirname(arquivo), "/peso.txt");
    }
    mestre = posix_openpt(O_RDWR | O_NOCTTY);
    if (mestre < 0 || grantpt(mestre) || unlockpt(mestre)) { perror("pty"); return 1; }
    /* its own slave end stays open so the pair lives between the clients' opens */
    escravo = open(ptsname(mestre), O_RDWR | O_NOCTTY);
    tcgetattr(escravo, &t);
    cfmakeraw(&t);
    tcsetattr(escravo, TCSANOW, &t);
    unlink(argv[1]);
    if (symlink(ptsname(mestre), argv[1])) { perror(argv[1]); return 1; }
    fcntl(mestre, F_SETFL, O_NONBLOCK);
    for (;;)
    {
        long g = le_peso(arquivo);
        n = snprintf(quadro, sizeof quadro, "\002<mcu>%ld.%03ldkg\003", g / 1000, g % 1000);
        for (i = 0; i < 15; i++) memcpy(rajada + i * n, quadro, n);
        if (write(mestre, rajada, 15 * n) < 0) { /* nobody reads and the queue is full */ }
        usleep(100000);
    }
}
