/*
 * Offers the same query methods as ConexaoDB over MySQL. The connection string is the first line
 * of DBLocal.ini or DBRede.ini beside the executable, and the Servidor dialog is shown when that
 * file is missing. Each call builds a new MySqlConnection and MySqlCommand into the shared fields,
 * with no retry and no SQL rewriting. Get_DS leaves its adapter in Adaptador for a later Set_DS.
 * Most errors become message boxes, console lines, returned messages, empty results or zeros
 * rather than log entries.
 */
using System;

using System.IO;
using System.Data;
using MySql.Data.MySqlClient;
using System.Windows.Forms; 


namespace AcessoDados
{
    public class ConexaoMySql
    {

        /// <summary>
        /// Every query method replaces these. Set_DS relies on the Adaptador from the latest Get_DS
        /// and disposes all three.
        /// </summary>
        MySqlConnection Conexao;
        MySqlCommand Comando;
        MySqlDataAdapter Adaptador;


        public String strConexaoMySql = "";



        /// <summary>
        /// Only TipoDB.Local and TipoDB.Rede pick a file here. The file's first line becomes
        /// strConexaoMySql when it is not empty, and a read failure is not caught.
        /// </summary>
        public ConexaoMySql(TipoDB Tipo)
        {
            string linha = "";
            string nomeArq = "";
            if (Tipo == TipoDB.Local) nomeArq = Application.StartupPath + "\\DBLocal.ini";
            if (Tipo == TipoDB.Rede) nomeArq = Application.StartupPath + "\\DBRede.ini";


            if (!File.Exists(nomeArq))
            {

                Servidor frmServidor = new Servidor(nomeArq, Tipo);
                frmServidor.ShowDialog();
                frmServidor.Dispose();

            }

            
            StreamReader sr;
            sr = new StreamReader(nomeArq);
            linha = sr.ReadLine();
            sr.Close();


            if (!String.IsNullOrEmpty(linha))
            {
                strConexaoMySql = linha;
            }



        }

        /// <summary>
        /// Returns a filled DataSet. On error it shows the message in a message box and returns an
        /// empty DataSet, so Get_DV then finds no table and returns null. Fill opens and closes the
        /// connection itself.
        /// </summary>
        public DataSet Get_DS(string strSelecao)
        {
            try
            {
                Conexao = new MySqlConnection(strConexaoMySql);
                Comando = Conexao.CreateCommand();

                Comando.CommandText = strSelecao;
                Adaptador = new MySqlDataAdapter(Comando);

                System.Data.DataSet Ret = new System.Data.DataSet();
                Adaptador.Fill(Ret);

                return Ret;
            }
            catch (MySqlException Erro)
            {
                MessageBox.Show(Erro.Message.ToString());
                System.Data.DataSet ds = new System.Data.DataSet();
                return ds;
            }
            catch (Exception Err1)
            {
                MessageBox.Show(Err1.Message.ToString());
                System.Data.DataSet ds = new System.Data.DataSet();
                return ds;
            }

        }

        /// <summary>
        /// Builds the same view as ConexaoDB.Get_DV, but any error returns null without logging.
        /// </summary>
        public DataView Get_DV(string strSelecao, string filtro, string ordem)
        {
            try
            {
                DataView Ret = new DataView(Get_DS(strSelecao).Tables[0], filtro, ordem, DataViewRowState.CurrentRows);
                return Ret;

            }
            catch 
            {
                return null;
            }
        }

        /// <summary>
        /// Needs an earlier Get_DS on this instance. On success it disposes the adapter, command
        /// and connection, so the next Set_DS needs another Get_DS; errors return the exception
        /// message.
        /// </summary>
        public string Set_DS(System.Data.DataTable Tab)
        {
            try
            {

                MySqlCommandBuilder CodOleDB = new MySqlCommandBuilder(Adaptador);
                Adaptador.Update(Tab);
                Adaptador.Dispose();
                Comando.Dispose();
                Conexao.Dispose();
                return "Salvo com sucesso";
            }
            catch (MySqlException Erro)
            {

                return Erro.Message;
            }
            catch (Exception Err1)
            {
                return Err1.Message;
            }
        }

        /// <summary>
        /// Returns OK after the statement runs and the connection closes. A MySqlException closes
        /// the connection if it is open, writes the SQL and message to the console, and returns the
        /// message. Other exceptions reach the caller.
        /// </summary>
        public string Exec_SQL(string strSelecao)
        {
            try
            {
                Conexao = new MySqlConnection(strConexaoMySql);
                Comando = Conexao.CreateCommand();

                Comando.CommandText = strSelecao;
                if(Conexao.State != ConnectionState.Open)  Conexao.Open();
                if (Conexao.State == ConnectionState.Open)
                {
                    Comando.ExecuteNonQuery();

                    Conexao.Close();
                }
                return "OK";
            }
            catch (MySqlException Erro)
            {
                if (Conexao.State == ConnectionState.Open) Conexao.Close();
                Console.WriteLine(strSelecao + "-" + Erro.Message.ToString());
                return Erro.Message;
            }
        }

        /// <summary>
        /// Gives 0 when there is no row. Any exception, including a DBNull cell or text that will
        /// not convert, also gives 0 through the bare catch.
        /// </summary>
        public Int64 Exec_MAX_Int(string strSelecao)
        {
            try
            {
                Int64 Ret = 0;

                Conexao = new MySqlConnection(strConexaoMySql);
                Comando = Conexao.CreateCommand();

                Comando.CommandText = strSelecao;
                if (Conexao.State != ConnectionState.Open) Conexao.Open();
                if (Conexao.State == ConnectionState.Open)
                {
                    Object Temp = Comando.ExecuteScalar();
                    Conexao.Close();

                    if (Temp != null)
                        Ret = (Int64)Convert.ChangeType(Temp, typeof(System.Int64));
                }

                return Ret;
            }
            catch 
            {


                return 0;
            }

        }

        /// <summary>
        /// Unlike ConexaoDB.Exec_MAX_String, this returns an empty string rather than null for no
        /// row or any error.
        /// </summary>
        public String Exec_MAX_String(string strSelecao)
        {
            try
            {
                String Ret = "";
                Conexao = new MySqlConnection(strConexaoMySql);
                Comando = Conexao.CreateCommand();

                Comando.CommandText = strSelecao;
                if (Conexao.State != ConnectionState.Open) Conexao.Open();
                if (Conexao.State == ConnectionState.Open)
                {

                    Object Temp = Comando.ExecuteScalar();
                    Conexao.Close();

                    // No row (null) leaves Ret empty.
                    if (Temp != null) Ret = (String)Convert.ChangeType(Temp, typeof(System.String));
                }

                return Ret;
            }
            catch 
            {


                return "";
            }

        }
        /// <summary>
        /// A missing row or a NULL cell makes Convert.ChangeType throw, and the catch returns 0, as
        /// it does for text that is not a number.
        /// </summary>
        public double Exec_MAX_Double(string strSelecao)
        {
            try
            {
                double Ret = 0;

                Conexao = new MySqlConnection(strConexaoMySql);
                Comando = Conexao.CreateCommand();
                Comando.CommandText = strSelecao;
                if (Conexao.State != ConnectionState.Open) Conexao.Open();
                if (Conexao.State == ConnectionState.Open)
                {
                    Object Temp = Comando.ExecuteScalar();
                    Conexao.Close();

                    Ret = (double)Convert.ChangeType(Temp, typeof(System.Double));
                }

                return Ret;
            }
            catch 
            {


                return 0;
            }
        }

        /// <summary>
        /// Works like Exec_MAX_Double but narrows the result to float.
        /// </summary>
        public float Exec_MAX_Float(string strSelecao)
        {
            try
            {
                float Ret = 0;

                Conexao = new MySqlConnection(strConexaoMySql);
                Comando = Conexao.CreateCommand();

                Comando.CommandText = strSelecao;
                if (Conexao.State != ConnectionState.Open) Conexao.Open();
                if (Conexao.State == ConnectionState.Open)
                {

                    Object Temp = Comando.ExecuteScalar();
                    Conexao.Close();

                    Ret = (float)Convert.ChangeType(Temp, typeof(System.Single));
                }

                return Ret;
            }
            catch 
            {


                return 0;
            }
        }

        /// <summary>
        /// Same CONFIG_DADOS lookup as ConexaoDB.Configuracao_int; it gives 0 when the value is
        /// absent or not convertible.
        /// </summary>
        public Int64 Configuracao_int(Int64 Config)
        {
            Int64 Ret = 0;
            Ret = Exec_MAX_Int("SELECT DEFINICAO FROM CONFIG_DADOS WHERE CODIGO = " + Config.ToString());

            return Ret;
        }


        /// <summary>
        /// Needs no null mapping, because Exec_MAX_String here already returns an empty string when
        /// nothing is found or an error occurs.
        /// </summary>
        public String Configuracao_string(Int64 Config)
        {
            String Ret = "";
            Ret = Exec_MAX_String("SELECT DEFINICAO FROM CONFIG_DADOS WHERE CODIGO = " + Config.ToString());

            return Ret;
        }


    }
}
