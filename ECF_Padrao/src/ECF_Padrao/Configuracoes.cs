using AcessoDados;
using System;
using System.Data;
using System.Windows.Forms;

namespace ECF_Padrao
{
    /// <summary>
    /// Holds the settings read from CONFIG_DADOS, one field per CODIGO. The field initializers are
    /// the defaults that stand when a row is absent.
    /// </summary>
    public class Configuracoes
    {
        /// <summary>
        /// COMBO COM OS MODELOS DE ECFs DISPONIVEIS
        /// </summary>
        public long config_1 = 8;
        /// <summary>
        /// 0 - USA PORTA COM
        /// </summary>
        public long config_2 = 0;
        /// <summary>
        /// 0
        /// </summary>
        public long config_3 = 0;
        /// <summary>
        /// COMBO COM OS TIPOS DE PORTAS COM BASEADOS WINDOWS E LINUX
        /// </summary>
        public long config_4 = 2;
        /// <summary>
        /// 0
        /// </summary>
        public long config_5 = 0;
        /// <summary>
        /// 0
        /// </summary>
        public long config_6 = 0;
        /// <summary>
        /// 0
        /// </summary>
        public long config_7 = 0;
        /// <summary>
        /// 0
        /// </summary>
        public long config_8 = 0;
        /// <summary>
        /// CHECK ECF INATIVO
        /// </summary>
        public long config_9 = 1;
        /// <summary>
        /// 0
        /// </summary>
        public long config_10 = 0;
        /// <summary>
        /// 0
        /// </summary>
        public long config_11 = 0;
        /// <summary>
        /// CAMPO QUE DEFINE O IDENTIFICADOR DO NUMERO DE CAIXA (IDT) ÚNICO DE CADA CAIXA
        /// </summary>
        public string config_12 = "";
        /// <summary>
        /// CAMPO QUE DEFINE O NUMERO DO EBP PARA O ECF
        /// </summary>
        public string config_13 = "";
        /// <summary>
        /// CAMPO QUE DEFINE O NUMERO DE SERIE PARA ECF
        /// </summary>
        public string config_14 = "";
        /// <summary>
        /// 0
        /// </summary>
        public long config_15 = 0;
        /// <summary>
        /// CHEKC QUE DEFINE SE SERÁ COM OU SEM ECF, ESSA CONFIGURAÇÃO E O CAIXA DE CONFIGURAÇÃO SE COMUNICAM COM O BANCO
        /// </summary>
        public long config_16 = 0;
        /// <summary>
        /// 1
        /// </summary>
        public long config_17 = 1;
        /// <summary>
        /// COMBO COM TODAS AS PORTAS SERIAIS DO SISTEMA WINDOWS
        /// </summary>
        public long config_18 = 0;
        /// <summary>
        /// COMBO COM BAUDRATE PARA COMUNICAÇÃO COM O ECF NA PORTA SERIAL
        /// </summary>
        public long config_19 = 0;
        /// <summary>
        /// 0
        /// </summary>
        public long config_20 = 0;
        /// <summary>
        /// 0
        /// </summary>
        public long config_21 = 0;
        /// <summary>
        /// CAMPO QUE DEFINE TEXTO DO COMPROVANTE DE BOLETOS QUE É GERADO NO ECF
        /// </summary>
        public string config_22 = "";
        /// <summary>
        /// 0
        /// </summary>
        public long config_23 = 0;
        /// <summary>
        /// 0
        /// </summary>
        public long config_24 = 0;
        /// <summary>
        /// 0
        /// </summary>
        public int config_25 = 0;
        /// <summary>
        /// 0
        /// </summary>
        public int config_26 = 0;
        /// <summary>
        /// 0
        /// </summary>
        public int config_27 = 0;
        /// <summary>
        /// 0
        /// </summary>
        public int config_28 = 0;
        /// <summary>
        /// 0
        /// </summary>
        public long config_29 = 0;
        /// <summary>
        /// 0
        /// </summary>
        public int config_30 = 0;
        /// <summary>
        /// CAMPO QUE DEFINE O CAMINHO DA DLL DO ECF SELECIONADO
        /// </summary>
        public string config_31 = "";
        /// <summary>
        /// COMBO PARA RECUPERAR O CHECK DE CUPOM NÃO FISCAL DO ECF
        /// </summary>
        public string config_32 = "";
        /// <summary>
        /// 0
        /// </summary>
        public long config_33 = 0;
        /// <summary>
        /// 1
        /// </summary>
        public long config_34 = 1;
        /// <summary>
        /// CAMPO QUE DEFINE O TEXTO DO COMPROVANTE DE ACIMA DE 20 REAIS
        /// </summary>
        public string config_35 = "";
        /// <summary>
        /// CAMPO QUE DEFINE O TEXTO DO COMPROVANTE DE ACIMA DE ABAIXO DE 20 REAIS
        /// </summary>
        public string config_36 = "";
        /// <summary>
        /// CAMPO  QUE DEFINE DOCUMENTO PADRÃO PARA CUPOM NÃO FICAL
        /// </summary>
        public string config_37 = "";
        /// <summary>
        /// CAMPO QUE DEFINE O TIPO DE DOCUMENTO A SER ENVIADO PARA O ECF
        /// </summary>
        public string config_38 = "";
        /// <summary>
        /// CAMPO QUE DEFINE A EXPRESSÃO MONETARIA PARA O ECF
        /// </summary>
        public string config_39 = "";
        /// <summary>
        /// CAMPO DA CONTA FIXA EM MODO MANUAL
        /// </summary>
        public string config_40 = "";
        /// <summary>
        /// CAMPO QUE DEFINE O ENDEREÇO DO CLIENTE PARA ENVIO PARA O ECF
        /// </summary>
        public string config_41 = "";
        /// <summary>
        /// CAMPO QUE DEFINE O NOME DO CLIENTE PARA ENVIAR O ECF
        /// </summary>
        public string config_42 = "";
        /// <summary>
        /// CAMPO QUE DEFINE O CPF OU CNPJ DO CLIENTE PARA OBTER AS NOTAS PAULISTA E FAZER A IMPRESSÃO NO ECF
        /// </summary>
        public string config_43 = "";
        /// <summary>
        /// CHECK QUE DEFINE SE E PARA IMPRIMIR O CUPOM VINCULADO PELO ECF
        /// </summary>
        public long config_44 = 0;
        /// <summary>
        /// CHECK DE IMPRIMIR CONTA FIXA
        /// </summary>
        public long config_45 = 0;
        /// <summary>
        /// CHECK PARA IMPRIMIR COMPROVANTE DE VENDA
        /// </summary>
        public long config_46 = 0;
        /// <summary>
        /// 0
        /// </summary>
        public long config_47 = 0;
        /// <summary>
        /// 0
        /// </summary>
        public long config_48 = 0;
        /// <summary>
        /// CAMPO QUE DEFINE TEXTO QUE É IMPRESSO NA CONTA FIXA (RODAPÉ
        /// </summary>
        public string config_49 = "";
        /// <summary>
        /// CAMPO QUE DEFINE O TEXTO QUE É IMPRESSO NA CONTA FIXA (CORPO)
        /// </summary>
        public string config_50 = "";
        /// <summary>
        /// 0
        /// </summary>
        public string config_51 = "";
        /// <summary>
        /// 0
        /// </summary>
        public string config_52 = "";
        /// <summary>
        /// ULTIMO DOCUMENTO OU CODIGO DE PAGAMENTO EMITIDO PELO SISTEMA COM A DLL DO ECF SELECIONADO PASSO A LISTAR ESSE CODIGO EM ESPECIFICO
        /// </summary>
        public int config_53 = 0;
        /// <summary>
        /// 1
        /// </summary>
        public int config_66 = 1;
        /// <summary>
        /// BANCOS DE CONVENIOS QUE PASSO A LISTAR DIRETAMENTE NO ECF DE ACORDO COM AS CONFIGURAÇÕES DE ENCONTRADOS NO BANCO DE DADOS
        /// </summary>
        public string config_67 = "";
        /// <summary>
        /// 0
        /// </summary>
        public string config_68 = "";
        /// <summary>
        /// 0
        /// </summary>
        public long config_69 = 0;
        /// <summary>
        /// CAMPO ECF QUE DEFINE NÚMERO DE SERIE DE FABRICAÇÃO DO ECF
        /// </summary>
        public long config_70 = 0;
        /// <summary>
        /// CHECK PARA NÃO IMPRIMIR COMPROVANTE DE MENSAGEM (SERASA/CDL)
        /// </summary>
        public long config_71 = 0;
        /// <summary>
        /// CAMPO PARA DEFINIR NÚMERO DO EBP PARA A IMPRESSORA 30CO
        /// </summary>
        public long config_72 = 0;
        /// <summary>
        /// 0
        /// </summary>
        public long config_73 = 0;
        /// <summary>
        /// 0
        /// </summary>
        public int config_74 = 0;
        /// <summary>
        /// 0
        /// </summary>
        public long config_75 = 0;
        /// <summary>
        /// 0
        /// </summary>
        public int config_76 = 0;
        /// <summary>
        /// 0
        /// </summary>
        public int config_77 = 0;
        /// <summary>
        /// 0
        /// </summary>
        public long config_78 = 0;
        /// <summary>
        /// 0
        /// </summary>
        public long config_79 = 0;
        /// <summary>
        /// 0
        /// </summary>
        public string config_80 = "";
        /// <summary>
        /// 0
        /// </summary>
        public string config_81 = "";
        /// <summary>
        /// 0
        /// </summary>
        public string config_82 = "";
        /// <summary>
        /// CHECK PARA IMPRIMIR COMPROVANTE DE RECEBIVEIS
        /// </summary>
        public long config_83 = 0;
        /// <summary>
        /// 0
        /// </summary>
        public long config_84 = 0;
        /// <summary>
        /// 0
        /// </summary>
        public long config_85 = 0;
        /// <summary>
        /// 0
        /// </summary>
        public long config_86 = 0;
        /// <summary>
        /// 0
        /// </summary>
        public long config_87 = 0;
        /// <summary>
        /// 0
        /// </summary>
        public long config_88 = 0;
        /// <summary>
        /// CAMPO QUE DEFINE TEXTO DO COMPROVANTE DE RECEBIVEIS
        /// </summary>
        public string config_89 = "";
        /// <summary>
        /// 0
        /// </summary>
        public long config_90 = 0;
        /// <summary>
        /// 0
        /// </summary>
        public long config_91 = 0;
        /// <summary>
        /// 0
        /// </summary>
        public string config_92 = "";
        /// <summary>
        /// 0
        /// </summary>
        public string config_93 = "";
        /// <summary>
        /// 0
        /// </summary>
        public long config_94 = 0;
        /// <summary>
        /// 0
        /// </summary>
        public long config_95 = 0;
        /// <summary>
        /// 0
        /// </summary>
        public string config_96 = "";
        /// <summary>
        /// CHECK QUE DEFINE SE EXIBE O COMPROVANTE COMO E CARTÃO
        /// </summary>
        public long config_97 = 0;
        /// <summary>
        /// CAMPO QUE DEFINE O TEXTO DO COMPROVANTE FIXO (BALCÃO)
        /// </summary>
        public long config_98 = 0;
        /// <summary>
        /// 0
        /// </summary>
        public long config_99 = 0;
        /// <summary>
        /// 0
        /// </summary>
        public long config_100 = 0;
        /// <summary>
        /// 0
        /// </summary>
        public long config_101 = 0;
        /// <summary>
        /// 0
        /// </summary>
        public long config_102 = 0;
        /// <summary>
        /// 0
        /// </summary>
        public long config_103 = 0;
        /// <summary>
        /// 0
        /// </summary>
        public long config_104 = 0;
        /// <summary>
        /// 0
        /// </summary>
        public decimal config_105 = 0;
        /// <summary>
        /// 0
        /// </summary>
        public long config_106 = 0;

        /// <summary>
        /// Every exception from loading is swallowed. A failed connection or query leaves all
        /// defaults, and a failure midway keeps the values already read from earlier rows.
        /// </summary>
        public Configuracoes()
        {
            try
            {
                recuperaConfig();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Rows may arrive in any order. If a CODIGO appears twice, the later row overwrites the
        /// earlier value.
        /// </summary>
        private void recuperaConfig()
        {
            ConexaoDB objDB = new ConexaoDB(TipoDB.SqlServer);
            DataTable dt = objDB.Get_DS("SELECT * FROM CONFIG_DADOS;").Tables[0];
            foreach (DataRow dr in dt.Rows)
            {
                // The key is matched as text, so "01" or " 1" finds no case and that row is
                // skipped. Codes 54 to 65 and any code above 106 are also skipped.
                switch (dr["CODIGO"].ToString())
                {
                    // A failed TryParse writes 0, not the default. An empty, NULL or non-numeric
                    // DEFINICAO turns config_1 from 8 into 0. The same happens to config_4
                    // (default 2) and to config_9, config_17, config_34 and config_66 (default 1).
                    case "1":
                        // Integer parsing uses the current culture with integer style. Surrounding
                        // spaces and a sign are accepted, but decimals and thousands separators
                        // are not, so "1.0" gives 0. The numeric cases have no local catch, so a
                        // failing lookup here ends the loop and the constructor's catch keeps the
                        // remaining defaults.
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_1);
                        break;
                    case "2":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_2);
                        break;
                    case "3":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_3);
                        break;
                    case "4":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_4);
                        break;
                    case "5":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_5);
                        break;
                    case "6":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_6);
                        break;
                    case "7":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_7);
                        break;
                    case "8":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_8);
                        break;
                    case "9":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_9);
                        break;
                    case "10":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_10);
                        break;
                    case "11":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_11);
                        break;
                    // ToString on a NULL value gives "", so a NULL DEFINICAO also ends as "". The
                    // catch only covers a failing lookup, such as a missing DEFINICAO column.
                    case "12":
                        try{
                            config_12 = dr["DEFINICAO"].ToString();
                        }catch{
                            config_12 = "";
                        }
                        break;
                    case "13":
                        try{
                            config_13 = dr["DEFINICAO"].ToString();
                        }catch{
                            config_13 = "";
                        }
                        break;
                    case "14":
                        try{
                            config_14 = dr["DEFINICAO"].ToString();
                        }catch{
                            config_14 = "";
                        }
                        break;
                    case "15":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_15);
                        break;
                    case "16":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_16);
                        break;
                    case "17":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_17);
                        break;
                    case "18":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_18);
                        break;
                    case "19":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_19);
                        break;
                    case "20":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_20);
                        break;
                    case "21":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_21);
                        break;
                    case "22":
                        try{
                            config_22 = dr["DEFINICAO"].ToString();
                        }catch{
                            config_22 = "";
                        }
                        break;
                    case "23":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_23);
                        break;
                    case "24":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_24);
                        break;
                    // config_25 to config_28 are int, so values beyond 2147483647 fail to parse
                    // and become 0, while the long fields accept them.
                    case "25":
                        int.TryParse(dr["DEFINICAO"].ToString(),out config_25);
                        break;
                    case "26":
                        int.TryParse(dr["DEFINICAO"].ToString(),out config_26);
                        break;
                    case "27":
                        int.TryParse(dr["DEFINICAO"].ToString(),out config_27);
                        break;
                    case "28":
                        int.TryParse(dr["DEFINICAO"].ToString(),out config_28);
                        break;
                    case "29":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_29);
                        break;
                    case "30":
                        // config_30 is int, so an out-of-range value becomes 0 as with config_25.
                        int.TryParse(dr["DEFINICAO"].ToString(),out config_30);
                        break;
                    case "31":
                        try{
                            config_31 = dr["DEFINICAO"].ToString();
                        }catch{
                            config_31 = "";
                        }
                        break;
                    case "32":
                        try{
                            config_32 = dr["DEFINICAO"].ToString();
                        }catch{
                            config_32 = "";
                        }
                        break;
                    case "33":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_33);
                        break;
                    case "34":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_34);
                        break;
                    case "35":
                        try{
                            config_35 = dr["DEFINICAO"].ToString();
                        }catch{
                            config_35 = "";
                        }
                        break;
                    case "36":
                        try{
                            config_36 = dr["DEFINICAO"].ToString();
                        }catch{
                            config_36 = "";
                        }
                        break;
                    case "37":
                        try{
                            config_37 = dr["DEFINICAO"].ToString();
                        }catch{
                            config_37 = "";
                        }
                        break;
                    case "38":
                        try{
                            config_38 = dr["DEFINICAO"].ToString();
                        }catch{
                            config_38 = "";
                        }
                        break;
                    case "39":
                        try{
                            config_39 = dr["DEFINICAO"].ToString();
                        }catch{
                            config_39 = "";
                        }
                        break;
                    case "40":
                        try{
                            config_40 = dr["DEFINICAO"].ToString();
                        }catch{
                            config_40 = "";
                        }
                        break;
                    case "41":
                        try{
                            config_41 = dr["DEFINICAO"].ToString();
                        }catch{
                            config_41 = "";
                        }
                        break;
                    case "42":
                        try{
                            config_42 = dr["DEFINICAO"].ToString();
                        }catch{
                            config_42 = "";
                        }
                        break;
                    case "43":
                        try{
                            config_43 = dr["DEFINICAO"].ToString();
                        }catch{
                            config_43 = "";
                        }
                        break;
                    case "44":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_44);
                        break;
                    case "45":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_45);
                        break;
                    case "46":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_46);
                        break;
                    case "47":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_47);
                        break;
                    case "48":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_48);
                        break;
                    case "49":
                        try{
                            config_49 = dr["DEFINICAO"].ToString();
                        }catch{
                            config_49 = "";
                        }
                        break;
                    case "50":
                        try{
                            config_50 = dr["DEFINICAO"].ToString();
                        }catch{
                            config_50 = "";
                        }
                        break;
                    case "51":
                        try{
                            config_51 = dr["DEFINICAO"].ToString();
                        }catch{
                            config_51 = "";
                        }
                        break;
                    case "52":
                        try{
                            config_52 = dr["DEFINICAO"].ToString();
                        }catch{
                            config_52 = "";
                        }
                        break;
                    // config_53 is int, so an out-of-range value also becomes 0.
                    case "53":
                        int.TryParse(dr["DEFINICAO"].ToString(),out config_53);
                        break;
                    // config_66 defaults to 1, but a non-numeric DEFINICAO leaves it at 0.
                    case "66":
                        int.TryParse(dr["DEFINICAO"].ToString(),out config_66);
                        break;
                    case "67":
                        try{
                            config_67 = dr["DEFINICAO"].ToString();
                        }catch{
                            config_67 = "";
                        }
                        break;
                    case "68":
                        try{
                            config_68 = dr["DEFINICAO"].ToString();
                        }catch{
                            config_68 = "";
                        }
                        break;
                    case "69":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_69);
                        break;
                    case "70":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_70);
                        break;
                    case "71":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_71);
                        break;
                    case "72":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_72);
                        break;
                    case "73":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_73);
                        break;
                    case "74":
                        int.TryParse(dr["DEFINICAO"].ToString(),out config_74);
                        break;
                    case "75":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_75);
                        break;
                    case "76":
                        int.TryParse(dr["DEFINICAO"].ToString(),out config_76);
                        break;
                    case "77":
                        int.TryParse(dr["DEFINICAO"].ToString(),out config_77);
                        break;
                    case "78":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_78);
                        break;
                    case "79":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_79);
                        break;
                    case "80":
                        try{
                            config_80 = dr["DEFINICAO"].ToString();
                        }catch{
                            config_80 = "";
                        }
                        break;
                    case "81":
                        try{
                            config_81 = dr["DEFINICAO"].ToString();
                        }catch{
                            config_81 = "";
                        }
                        break;
                    case "82":
                        try{
                            config_82 = dr["DEFINICAO"].ToString();
                        }catch{
                            config_82 = "";
                        }
                        break;
                    case "83":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_83);
                        break;
                    case "84":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_84);
                        break;
                    case "85":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_85);
                        break;
                    case "86":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_86);
                        break;
                    case "87":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_87);
                        break;
                    case "88":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_88);
                        break;
                    case "89":
                        try{
                            config_89 = dr["DEFINICAO"].ToString();
                        }catch{
                            config_89 = "";
                        }
                        break;
                    case "90":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_90);
                        break;
                    case "91":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_91);
                        break;
                    case "92":
                        try{
                            config_92 = dr["DEFINICAO"].ToString();
                        }catch{
                            config_92 = "";
                        }
                        break;
                    case "93":
                        try{
                            config_93 = dr["DEFINICAO"].ToString();
                        }catch{
                            config_93 = "";
                        }
                        break;
                    case "94":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_94);
                        break;
                    case "95":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_95);
                        break;
                    case "96":
                        try{
                            config_96 = dr["DEFINICAO"].ToString();
                        }catch{
                            config_96 = "";
                        }
                        break;
                    case "97":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_97);
                        break;
                    case "98":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_98);
                        break;
                    case "99":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_99);
                        break;
                    case "100":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_100);
                        break;
                    case "101":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_101);
                        break;
                    case "102":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_102);
                        break;
                    case "103":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_103);
                        break;
                    case "104":
                        long.TryParse(dr["DEFINICAO"].ToString(),out config_104);
                        break;
                    // Decimal parsing accepts the current culture's decimal and group separators.
                    // Under a culture with comma decimals and dot grouping, "1.5" reads as 15. A
                    // failed parse gives 0.
                    case "105":
                        decimal.TryParse(dr["DEFINICAO"].ToString(), out config_105);
                        break;
                    case "106":
                        long.TryParse(dr["DEFINICAO"].ToString(), out config_106);
                        break;
                }
            }
        }
    }
}
