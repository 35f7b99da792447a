/* Weight in grams read from the text file that the operator or a test writes (bin/peso.txt):
   a whole number such as 1250 for 1.25 kg; a missing or unreadable file weighs 0. */
#include <stdio.h>

static long le_peso(const char *arquivo)
{
    long gramas = 0;
    FILE *f = fopen(arquivo, "r");
    if (f == NULL) return 0;
    if (fscanf(f, "%ld", &gramas) != 1 || gramas < 0) gramas = 0;
    fclose(f);
    return gramas;
}
