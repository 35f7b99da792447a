/*
 * Checks a CPF by recomputing its two check digits and comparing them with the last two digits.
 */
namespace Funcoes
{
    /// <summary>Dígitos verificadores do CPF (módulo 11, pesos 10..2 e 11..2).</summary>
    public class ValidaCPF
    {
        public bool ValidarCpf(string cpf)
        {
            cpf = (cpf ?? "").Trim().Replace(".", "").Replace("-", "");
            if (cpf.Length != 11) return false;
            foreach (char c in cpf) if (!char.IsDigit(c)) return false;
            if (cpf == new string(cpf[0], 11)) return false;
            return cpf[9] - '0' == Digito(cpf, 9) && cpf[10] - '0' == Digito(cpf, 10);
        }

        private static int Digito(string cpf, int tamanho)
        {
            int soma = 0;
            // Example, 52998224725: the first sum is 295, remainder 9, so the digit is 2. With
            // that 2 included, the second sum is 347, remainder 6, digit 5, so both digits match.
            for (int i = 0; i < tamanho; i++) soma += (cpf[i] - '0') * (tamanho + 1 - i);
            int resto = soma % 11;
            return resto < 2 ? 0 : 11 - resto;
        }
    }
}
