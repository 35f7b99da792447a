// Stand-in for the SHIPAY payment-service client (wallet/PIX payments and their refunds). The
// service cannot be reached here: no token is stored and every refund is refused, unless a test's
// own call sets Estorno.
namespace SHIPAY
{
    public class FuncoesShipay
    {
        /// <summary>Resposta do serviço a um pedido de estorno; só um teste a muda.</summary>
        public static bool Estorno = false;

        public string RecuperTokenBD()
        {
            return "";
        }

        public bool CancelaSAT(string token, string cupom)
        {
            return Estorno;
        }
    }
}
