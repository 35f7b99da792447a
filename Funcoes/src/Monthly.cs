using System;

namespace Funcoes
{
    /// <summary>Resposta do servidor de licenças lida por Funcoes.Consultar.</summary>
    public class Monthly
    {
        public DateTime serverDate { get; set; }
        public DateTime expirationDate { get; set; }
        public bool active { get; set; }
        public string Cnpj { get; set; }
    }
}
