/*
 * Checks a CNPJ by recomputing both check digits from the digits before them and comparing them
 * with the last two digits.
 */
namespace Funcoes
{
    /// <summary>Dígitos verificadores do CNPJ (módulo 11, pesos 2..9 da direita para a esquerda).</summary>
    public class ValidaCNPJ
    {
        public bool ValidarCnpj(string cnpj)
        {
            cnpj = (cnpj ?? "").Trim().Replace(".", "").Replace("-", "").Replace("/", "");
            if (cnpj.Length != 14) return false;
            foreach (char c in cnpj) if (!char.IsDigit(c)) return false;
            if (cnpj == new string(cnpj[0], 14)) return false;
            return cnpj[12] - '0' == Digito(cnpj, 12) && cnpj[13] - '0' == Digito(cnpj, 13);
        }

        private static int Digito(string cnpj, int tamanho)
        {
            int soma = 0, peso = 2;
            // Example, 11222333000181: the first twelve digits, weighted 5,4,3,2,9,8,7,6,5,4,3,2,
            // sum to 102, and 102 % 11 = 3, so the digit is 11 - 3 = 8. With that 8 included, the
            // second sum is 120, its remainder 10, and the digit 1.
            for (int i = tamanho - 1; i >= 0; i--)
            {
                soma += (cnpj[i] - '0') * peso;
                peso = peso == 9 ? 2 : peso + 1;
            }
            int resto = soma % 11;
            return resto < 2 ? 0 : 11 - resto;
        }
    }
}
