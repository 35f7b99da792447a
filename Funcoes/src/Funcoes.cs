/*
 * Helper routines for document validation and activation checking against the BancoPadrao
 * database. ValidaDOC strips separators from a CPF or CNPJ and picks the CPF or CNPJ validator by
 * length. Consultar posts the CNPJ, origin and token to a remote service and reads the JSON reply
 * into a Monthly object. It then writes the status marker, the dates and a check value into
 * EMPRESA. MOD_CONTADATA builds that check value from the digits of the expiration date followed
 * by the CNPJ digits.
 */
using System;
using System.Text;

using System.Net;
using Newtonsoft.Json;
using System.Runtime.InteropServices;
using AcessoDados;
using System.Windows.Forms;
using System.Data;


namespace Funcoes
{
    public class Funcoes
    {
        /// <summary>
        /// Windows Beep from kernel32, taking a frequency in hertz and a duration in milliseconds.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern bool Beep(uint frequency, uint duration);

        /// <summary>
        /// Connection to BancoPadrao used by Consultar to update EMPRESA.
        /// </summary>
        ConexaoDB Conexao = new ConexaoDB(TipoDB.BancoPadrao);

      

        /// <summary>
        /// After trimming and removing dots, hyphens and slashes, 14 or more characters go to the
        /// CNPJ validator and anything shorter to the CPF validator; a masked CNPJ reduces to 14
        /// digits and is checked as a CNPJ.
        /// </summary>
        public bool ValidaDOC(string DOC)
        {
            bool retorno = false;
            DOC = DOC.Trim();
            DOC = DOC.Replace(".", "").Replace("-", "").Replace("/", "");
            if (DOC.Length >=14)
            {
                ValidaCNPJ ValidaCPF = new ValidaCNPJ();
                retorno = ValidaCPF.ValidarCnpj(DOC);
            }
            else
            {
                 
                ValidaCPF validaCPF = new ValidaCPF();
                retorno = validaCPF.ValidarCpf(DOC);

            }
            return retorno;
        }

        /// <summary>
        /// Returns true only when the service reports the document as active. Nothing is requested
        /// when senhaDB is neither empty nor the active marker. A failed request, any exception or
        /// an inactive reply returns false.
        /// </summary>
        public bool Consultar(string CNPJ, string token, string Sistema, string senhaDB, DateTime expira)
        {
            
            try
            {
                string strRequest = "";
                string json;
                string lb_senha = "";
               
                
               
               
                if (senhaDB == "" || senhaDB=="<SENHA_ATIVA>")
                {
                    strRequest = "https://api.licencas.example/release/monthly";
                    json = "";
                
                    // The JSON is built by concatenating the arguments and sent as ASCII bytes;
                    // the reply is decoded with the system default encoding before it is
                    // deserialised.
                    json = "{\"document\":\"" + CNPJ + "\",\"origin\":\"" + Sistema + "\",\"token\":\"" + token + "\"}";
                
                    WebClient http = new WebClient();
                
                    http.Encoding = Encoding.UTF8;
                    http.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                    byte[] ByteArray = Encoding.ASCII.GetBytes(json.ToString());
                    byte[] Dados_retorno = null;
                    try
                    {
                        Dados_retorno = http.UploadData(strRequest, "POST", ByteArray);
                    }
                    catch (Exception)
                    {
                       
                        return false;
                    }
                    string Result = "";
                    Result = Encoding.Default.GetString(Dados_retorno);

                    Monthly monthlyAux = JsonConvert.DeserializeObject<Monthly>(Result);

                    // Only serverDate, expirationDate and active are copied from the reply; Cnpj
                    // is taken from the argument.
                    Monthly monthly = new Monthly();
                    monthly.serverDate = monthlyAux.serverDate;
                    monthly.expirationDate = monthlyAux.expirationDate;
                    monthly.active = monthlyAux.active;
                    monthly.Cnpj = CNPJ;


                    
                    if (monthly.active == true)
                    {
                        
                        lb_senha = "<SENHA_ATIVA>";
                    }
                    else
                    {
                        
                        // An expiration date equal to the default DateTime means none came back;
                        // the status marker is then left unset, and the update below still runs.
                        if (monthly.expirationDate != Convert.ToDateTime("01/01/0001"))
                        {
                        

                            lb_senha = "<SENHA_EXPIRADA>";
                                                
                            int vlDiferenca = 0;
                            // Days since expiration: 3 days past returns false here without
                            // updating EMPRESA, while 10 days past, or a date still ahead
                            // (negative), goes on to the update and then returns false.
                            vlDiferenca = DateTime.Now.Date.Subtract(monthly.expirationDate).Days;
                            if (vlDiferenca >= 0 & vlDiferenca <= 8)
                            {
                                return false;
                            }
                            
                        }

                    }

                    String retornoCalculo = "";
                    // Check value stored in Confere, derived from the expiration date as a short
                    // date string, whose form depends on the current culture.
                    retornoCalculo = MOD_CONTADATA(monthly.expirationDate.ToShortDateString(), CNPJ);

                    try
                    {
                       
                        // The same update runs twice, each time with exceptions ignored; it has no
                        // WHERE clause, so every EMPRESA row receives the values.
                        Conexao.Exec_SQL("UPDATE EMPRESA SET SENHA = '" + lb_senha + "', DataServidor = '" + monthly.serverDate.ToShortDateString() + "', DataExpiracao = '" + monthly.expirationDate.ToShortDateString() + "', Confere = '" + retornoCalculo.Replace("'", "''") + "'");
                    }
                    catch
                    {

                    }
                    try {

                        Conexao.Exec_SQL("UPDATE EMPRESA SET SENHA = '" + lb_senha + "', DataServidor = '" + monthly.serverDate.ToShortDateString() + "', DataExpiracao = '" + monthly.expirationDate.ToShortDateString() + "', Confere = '" + retornoCalculo.Replace("'", "''") + "'");
                    }
                    catch
                    {
                    }

                    if (monthly.active)
                        return true;
                    else
                        return false;


                }
                else
                {
                    return false;
                }


            }
            catch (Exception)
            {
                return false;
            }

        }
        /// <summary>
        /// Weights the digits of data from right to left by 2, 3 and so on up to 9, then 9 for the
        /// rest, sums the products and appends the sum to the CNPJ with separators removed.
        /// Non-digit characters count as 0. For data 123 and nCPJ 12.345: 3×2 + 2×3 + 1×4 = 16,
        /// giving 1234516.
        /// </summary>
        public string MOD_CONTADATA(string data, string nCPJ)
        {


            string retorno1 = "";
            retorno1 = data.Replace("/", "").Replace("-", "");

            int FATOR = 2;
            int I = 0;
            int AUX1 = 0;
            int Maximo = 0;
            string texto1 = "";

            I = retorno1.Length;
            while (I > 0)
            {
                AUX1 = 0;
                int.TryParse(retorno1.Substring(I - 1, 1), out AUX1);
                AUX1 = AUX1 * FATOR;
                Maximo = Maximo + AUX1;

                switch (FATOR)
                {
                    case 2:
                        FATOR = 3;
                        break;
                    case 3:
                        FATOR = 4;
                        break;
                    case 4:
                        FATOR = 5;
                        break;
                    case 5:
                        FATOR = 6;
                        break;
                    case 6:
                        FATOR = 7;
                        break;
                    case 7:
                        FATOR = 8;
                        break;
                    case 8:
                        FATOR = 9;
                        break;
                }

                I--;
            }

            texto1 = "";
            texto1 = soNumero(nCPJ) + Convert.ToString(Maximo);
            return texto1;


        }

        /// <summary>
        /// Removes dots, slashes and hyphens only; any other non-digit characters are kept.
        /// </summary>
        private string soNumero(string valor)
        {
            string retorno = "";
            retorno = valor.Replace(".", "").Replace("/", "").Replace("-", "");
            return retorno;

        }
    }
}
