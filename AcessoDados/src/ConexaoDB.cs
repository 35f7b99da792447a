/*
 * Runs SQL through OLE DB against a database whose connection string is the first line of an .ini
 * file beside the executable, chosen by TipoDB; when that file is missing, a Servidor dialog is
 * shown first. When DBLocal.ini exists and does not mention Microsoft.Jet, BaseDados becomes 2 and
 * Get_DS, Exec_SQL and Exec_MAX pass every statement through Renomeia before running it. Get_DS
 * keeps its connection, command and adapter in fields so that a later Set_DS can write edits back
 * through that same adapter. Exec_SQL and Exec_MAX use their own short-lived objects. Query
 * failures are written to the Windows Application event log and become empty, null, zero or
 * message-string results instead of exceptions.
 */
using System;
using System.IO;
using System.Data.OleDb;
using System.Data;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using MySql.Data.MySqlClient;


namespace AcessoDados
{
    public class ConexaoDB
    {

        /// <summary>
        /// Every Get_DS replaces these three. Set_DS writes through whatever adapter the latest
        /// Get_DS left here, then disposes all three.
        /// </summary>
        OleDbConnection ConexaoDS;
        OleDbCommand ComandoDS;
        OleDbDataAdapter AdaptadorDS;
        /// <summary>
        /// 1 means the SQL is sent unchanged and 2 means Renomeia rewrites it. The TipoDB
        /// constructor sets this through LeTipoBancoDados. The parameterless constructor leaves it
        /// at 0, which also skips rewriting.
        /// </summary>
        public int BaseDados = 0;

        /// <summary>
        /// Leaves strConexao empty and BaseDados at 0, so the connection string has to be assigned
        /// from outside before any query runs.
        /// </summary>
        public ConexaoDB()
        {
        }

        /// <summary>
        /// Writes the message as an Error entry with event id 101 and category 1 under the source
        /// Application. Each query method calls this from its catch blocks, passing the method name
        /// and the SQL text.
        /// </summary>
        public void logEvento(string Erro)
        {
            using (EventLog eventLog = new EventLog("Application"))
            {
                eventLog.Source = "Application";                
                eventLog.WriteEntry(Erro, EventLogEntryType.Error, 101, 1);
            }
        }


        /// <summary>
        /// Returns currentAppName after registering it as an Application-log source if it is
        /// absent. If the existence check or the creation throws, it falls back to the name
        /// Application.
        /// </summary>
        private string CreateEventSource(string currentAppName)
        {

            string LoggingSource = currentAppName;
            try
            {
                bool SourceExists;
                SourceExists = EventLog.SourceExists(LoggingSource);
                if (SourceExists == false)
                {
                    EventLog.CreateEventSource(LoggingSource, "Application");
                }
            }
            catch
            {
                LoggingSource = "Application";
            }
            return LoggingSource;
        }

        public string strConexao = "";


        /// <summary>
        /// Reads BaseDados first, then maps Tipo to its .ini file in the startup folder; for
        /// example, TipoDB.PDV3 maps to DBPdv3.ini.
        /// </summary>
        public ConexaoDB(TipoDB Tipo)
        {

            LeTipoBancoDados();

            string linha = "";
            string nomeArq = "";
            if(Tipo == TipoDB.Local) nomeArq = Application.StartupPath + "\\DBLocal.ini";
            if(Tipo == TipoDB.Rede) nomeArq = Application.StartupPath + "\\DBRede.ini";
            if(Tipo == TipoDB.SIEM) nomeArq = Application.StartupPath + "\\DBSiem.ini";
            if(Tipo == TipoDB.PDV1) nomeArq = Application.StartupPath + "\\DBPdv1.ini";
            if(Tipo == TipoDB.PDV2) nomeArq = Application.StartupPath + "\\DBPdv2.ini";
            if(Tipo == TipoDB.PDV3) nomeArq = Application.StartupPath + "\\DBPdv3.ini";
            if(Tipo == TipoDB.PDV4) nomeArq = Application.StartupPath + "\\DBPdv4.ini";
            if(Tipo == TipoDB.PDV5) nomeArq = Application.StartupPath + "\\DBPdv5.ini";
            if(Tipo == TipoDB.PDV6) nomeArq = Application.StartupPath + "\\DBPdv6.ini";
            if(Tipo == TipoDB.PDV7) nomeArq = Application.StartupPath + "\\DBPdv7.ini";
            if(Tipo == TipoDB.PDV8) nomeArq = Application.StartupPath + "\\DBPdv8.ini";
            if(Tipo == TipoDB.PDV9) nomeArq = Application.StartupPath + "\\DBPdv9.ini";
            if(Tipo == TipoDB.PDV10) nomeArq = Application.StartupPath + "\\DBPdv10.ini";

            StreamReader sr;

            // A missing file opens the Servidor dialog modally with the path and type. Reading
            // resumes only after the dialog closes, so the file has to exist by then or the
            // StreamReader below throws out of the constructor.
            if (!File.Exists(nomeArq))
            {

                Servidor frmServidor = new Servidor(nomeArq, Tipo);
                frmServidor.ShowDialog();
                frmServidor.Dispose();

            }

            sr = new StreamReader(nomeArq);
            try
            {
                // Only the first line is used. A read error is swallowed, which leaves linha
                // empty.
                linha = sr.ReadLine();
            }
            catch
            {
            }
            finally
            {
                sr.Close();
                sr.Dispose();
            }

            // An empty or missing first line keeps strConexao as the empty string.
            if (!String.IsNullOrEmpty(linha))
            {
                strConexao = linha;
            }

        }

        public DataSet Get_DS(String strSelecao)
        {
            // The rewrite happens once, before the connection is built, so every retry sends the
            // same rewritten text.
            if (BaseDados == 2) strSelecao = Renomeia(strSelecao);
            
            ConexaoDS = new OleDbConnection(strConexao);
            ComandoDS = ConexaoDS.CreateCommand();
            ComandoDS.CommandTimeout = 60;
             DataSet Ret = new DataSet();

            int I = 0;
            while (I < 4)
            {
                I++;
                try
                {
                    ComandoDS.CommandText = strSelecao;
                    // Fill opens and closes the connection itself when it finds it closed. The
                    // adapter stays in AdaptadorDS for a later Set_DS.
                    AdaptadorDS = new OleDbDataAdapter(ComandoDS);                  
                    AdaptadorDS.Fill(Ret);
                    I = 9;
                }
                catch (OleDbException Erro)
                {
                    if (Erro.ErrorCode == -2147467259)
                    {
                        logEvento("Erro de conexão exclusiva ao executar Get_DS " + strSelecao + " erro: " + Erro.Message.ToString());
                         System.Threading.Thread.Sleep(1000);
                    }
                    else
                    {
                        I = 9;
                        logEvento("Erro de OleDB ao executar Get_DS " + strSelecao + " erro: " + Erro.Message.ToString());
                    }
                }
                catch (Exception Err1)
                {
                    I = 9;
                    logEvento("Erro geral ao executar Get_DS " + strSelecao + " erro: " + Err1.Message.ToString());
                    MessageBox.Show(Err1.Message.ToString() + Err1.InnerException);                                        
                }
                finally
                {
                    // Closes the connection if an attempt left it open, before the next retry or
                    // the return.
                    if (ConexaoDS.State == ConnectionState.Open) ConexaoDS.Close();
                }
            }
            return Ret;
        }

        /// <summary>
        /// Wraps table 0 of Get_DS's result in a view, with filtro as the row-filter expression,
        /// ordem as the sort, and current rows only. If Get_DS returned no table, or the filter or
        /// sort is invalid, the error is logged and null is returned.
        /// </summary>
        public DataView Get_DV(string strSelecao, string filtro, string ordem)
        {
            try
            {
                DataView Ret = new DataView(Get_DS(strSelecao).Tables[0], filtro, ordem, DataViewRowState.CurrentRows);
                return Ret;

            }
            catch (System.Exception Err1)
            {
                logEvento("Erro geral ao executar Get_DV " + strSelecao + " erro " + Err1.Message.ToString());
                return null;
            }
        }
        
        /// <summary>
        /// Pushes Tab's added, changed and deleted rows back through the adapter from the latest
        /// Get_DS; the command builder derives the INSERT, UPDATE and DELETE commands from that
        /// adapter's SELECT. Returns the success text or the exception message. The finally
        /// disposes the adapter, command and connection, so each Set_DS needs a fresh Get_DS before
        /// it.
        /// </summary>
        public string Set_DS(DataTable Tab)
        {
            String Ret = "Comando set não executado";
            try
            {
                OleDbCommandBuilder CodOleDB = new OleDbCommandBuilder(AdaptadorDS);
                AdaptadorDS.Update(Tab);
                Ret = "Salvo com sucesso";
            }
            catch (OleDbException Erro)
            {
                Ret = Erro.Message;
                
                if (Erro.ErrorCode == -2147467259)
                {
                    logEvento("Erro de conexão exclusiva ao executar Set_DS " + Erro.Message.ToString());
                }
                else
                {
                    logEvento("Erro de OleDB ao executar Set_DS " + Erro.Message.ToString());
                }                
            }
            catch (Exception Err1)
            {
                Ret = Err1.Message;
                logEvento("Erro geral ao executar Set_DS " + Err1.Message.ToString());
            }
            finally
            {
                if (ConexaoDS.State == ConnectionState.Open) ConexaoDS.Close();
                AdaptadorDS.Dispose();
                ComandoDS.Dispose();
                ConexaoDS.Dispose();
            }
            return Ret;
        }
        /// <summary>
        /// Runs a statement that returns no rows on its own connection with a 30-second timeout,
        /// and returns OK or the exception message. The loop allows up to four checks for an open
        /// connection, pausing 500 ms between them, and runs the command once on the first open
        /// state. An exception from Open or from the command ends the whole call through the catch,
        /// with no further attempt.
        /// </summary>
        public string Exec_SQL(string strSelecao)
        {
            if (BaseDados == 2) strSelecao = Renomeia(strSelecao);
            
            string Ret = "Comando exec não executado";
            OleDbConnection ConexaoExec = new OleDbConnection(strConexao);
            OleDbCommand ComandoExec = ConexaoExec.CreateCommand();
            ComandoExec.CommandTimeout = 30; // 30 segundos
            try
            {
                ComandoExec.CommandText = strSelecao;
                int I = 0;
                while (I < 4)
                {
                    I++;
                    if (ConexaoExec.State != ConnectionState.Open) ConexaoExec.Open();
                    if (ConexaoExec.State == ConnectionState.Open)
                    {
                        I = 9;
                        ComandoExec.ExecuteNonQuery();
                        Ret = "OK";                            
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(500);
                    }
                }
                
            }
            catch (OleDbException Erro)
            {
                // Both branches log; the ErrorCode test only changes the wording of the log line.
                if (Erro.ErrorCode == -2147467259)
                {
                    logEvento("Erro de conexão exclusiva ao executar Exec " + strSelecao + " erro: " + Erro.Message.ToString());
                }
                else
                {
                    logEvento("Erro de OleDB ao executar Exec " + strSelecao + " erro: " + Erro.Message.ToString());
                }
                Ret = Erro.Message;
            }
            catch (Exception Err1)
            {
                logEvento("Erro geral ao executar Exec " + strSelecao + " erro: " + Err1.Message.ToString());
                Ret = Err1.Message;
            }
            finally
            {
                if (ConexaoExec.State == ConnectionState.Open) ConexaoExec.Close();
            }
            ComandoExec.Dispose();
            ConexaoExec.Dispose();
            return Ret;
        }

        /// <summary>
        /// Uses the same connection and loop pattern as Exec_SQL but returns the first column of
        /// the first row through ExecuteScalar. That is null when the query has no rows or an
        /// exception was logged, and DBNull when the cell is NULL.
        /// </summary>
        public Object Exec_MAX(string strSelecao)
        {
            if (BaseDados == 2) strSelecao = Renomeia(strSelecao);                             
            
            Object Ret = null;
            
            OleDbConnection ConexaoMax = new OleDbConnection(strConexao);
            OleDbCommand ComandoMax = ConexaoMax.CreateCommand();
            ComandoMax.CommandTimeout = 30; // 30 segundos
            try
            {
                ComandoMax.CommandText = strSelecao;

                int I = 0;
                while (I < 4)
                {
                    I++;
                    if(ConexaoMax.State != ConnectionState.Open) ConexaoMax.Open();
                    if (ConexaoMax.State == ConnectionState.Open)
                    {
                        I = 9;
                        Ret = ComandoMax.ExecuteScalar();
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(500);
                    }
                }

            }
            catch (OleDbException Erro)
            {
                if (Erro.ErrorCode == -2147467259)
                {
                    logEvento("Erro de conexão exclusiva ao executar ExecMax " + strSelecao + " erro: " + Erro.Message.ToString());
                }
                else
                {
                    logEvento("Erro de OleDB ao executar ExecMax " + strSelecao + " erro: " + Erro.Message.ToString());
                }                
            }
            catch (Exception Err1)
            {
                logEvento("Erro geral ao executar ExecMax " + strSelecao + " erro: " + Err1.Message.ToString());                
            }
            finally
            {
                if (ConexaoMax.State == ConnectionState.Open) ConexaoMax.Close();
            }
            ComandoMax.Dispose();
            ConexaoMax.Dispose();
            return Ret;
        }

        /// <summary>
        /// Gives 0 when there is no value or the conversion fails.
        /// </summary>
        public Int64 Exec_MAX_Int(string strSelecao)
        {

            Int64 Ret = 0;
            try
            {
                Object Obj = Exec_MAX(strSelecao);
                // A null result from Exec_MAX makes Obj.ToString() throw; the catch logs it and
                // Ret stays 0. DBNull gives an empty string and skips the conversion.
                // Convert.ChangeType turns a decimal 12 or the string "12" into 12L, while text
                // such as "abc" throws and is logged.
                if (!String.IsNullOrEmpty(Obj.ToString()))
                {
                    Ret = (Int64)Convert.ChangeType(Obj, typeof(System.Int64));
                }
            }
            catch (Exception Err1)
            {
                logEvento("Erro geral ao executar ExecMaxInt " + strSelecao + " erro: " + Err1.Message.ToString());                
            }

            return Ret;

        }

        /// <summary>
        /// Returns null, not an empty string, when there is no row, the cell is NULL or an error
        /// was logged. Configuracao_string maps that null to an empty string.
        /// </summary>
        public String Exec_MAX_String(string strSelecao)
        {

            String Ret = null; ;
            
            try
            {
                Object Obj = Exec_MAX(strSelecao);
                if (!String.IsNullOrEmpty(Obj.ToString()))
                {
                    Ret = (String)Convert.ChangeType(Obj, typeof(System.String));
                }
            }
            catch (Exception Err1)
            {
                logEvento("Erro geral ao executar ExecMaxString " + strSelecao + " erro: " + Err1.Message.ToString());                
            }
            return Ret;

        }

        /// <summary>
        /// Handles results the same way as Exec_MAX_Int but returns a double: 0 for no row, a NULL
        /// cell or a failed conversion.
        /// </summary>
        public double Exec_MAX_Double(string strSelecao)
        {
             double Ret = 0;
            
            try
            {
                Object Obj = Exec_MAX(strSelecao);
                if (!String.IsNullOrEmpty(Obj.ToString()))
                {
                    Ret = (double)Convert.ChangeType(Obj, typeof(System.Double));
                }
            }
            catch (Exception Err1)
            {
                logEvento("Erro geral ao executar ExecMaxDouble " + strSelecao + " erro: " + Err1.Message.ToString());                
            }
            return Ret;
        }

        /// <summary>
        /// Converts to Single, so values beyond about seven significant digits lose precision; for
        /// example, 123456789 becomes 123456792. Errors give 0 as in the other variants.
        /// </summary>
        public float Exec_MAX_Float(string strSelecao)
        {

            float Ret = 0;
            
            try
            {
                Object Obj = Exec_MAX(strSelecao);
                if (!String.IsNullOrEmpty(Obj.ToString()))
                {
                    Ret = (float)Convert.ChangeType(Obj, typeof(System.Single));
                }
            }
            catch (Exception Err1)
            {
                logEvento("Erro geral ao executar ExecMaxFloat " + strSelecao + " erro: " + Err1.Message.ToString());                
            }
            return Ret;
        }
        /// <summary>
        /// Reads DEFINICAO for the numeric code Config from CONFIG_DADOS as an integer, giving 0
        /// when the row is absent, NULL or not convertible. Config is appended as a number, so the
        /// SQL carries only digits and possibly a minus sign.
        /// </summary>
        public Int64 Configuracao_int(Int64 Config)
        {
            Int64 Ret = 0;
            Ret = Exec_MAX_Int("SELECT DEFINICAO FROM CONFIG_DADOS WHERE CODIGO = " + Config.ToString());
            return Ret;
        }


        /// <summary>
        /// Same lookup as Configuracao_int, returned as text.
        /// </summary>
        public String Configuracao_string(Int64 Config)
        {
            String Ret = "";
            Ret = Exec_MAX_String("SELECT DEFINICAO FROM CONFIG_DADOS WHERE CODIGO = " + Config.ToString());

            if (Ret == null) Ret = "";
            return Ret;
        }

        /// <summary>
        /// Rewrites SQL text for the non-Jet local database: &amp; concatenation becomes +, boolean
        /// words become 1 and 0, semicolons are removed, * inside quoted text becomes % when the text
        /// has LIKE, and #...# dates become quoted text. The other replacements apply everywhere in
        /// the string, including inside literals and names. For example, "-1" becomes "1" wherever
        /// it appears, so "x = 5-1" turns into "x = 51".
        /// </summary>
        private String Renomeia(string sqlOriginal)
        {
            String sqlNovo = "";
            if (BaseDados == 2)
            {
                sqlNovo = sqlOriginal;

                sqlNovo = sqlNovo.Replace("&", "+");
                // -1 becomes 1 because Jet stores true as -1, while the rewritten SQL uses 1 for
                // true.
                sqlNovo = sqlNovo.Replace("-1", "1");
                sqlNovo = sqlNovo.Replace("Yes", "1");
                sqlNovo = sqlNovo.Replace("yes", "1");
                sqlNovo = sqlNovo.Replace("YES", "1");
                sqlNovo = sqlNovo.Replace("True", "1");
                sqlNovo = sqlNovo.Replace("true", "1");
                sqlNovo = sqlNovo.Replace("TRUE", "1");
                // No is replaced only directly after = or after = and one space, so a No in
                // another position, as in X<>No, is left as it is.
                sqlNovo = sqlNovo.Replace("=No", "=0");
                sqlNovo = sqlNovo.Replace("=no", "=0");
                sqlNovo = sqlNovo.Replace("=NO", "=0");
                sqlNovo = sqlNovo.Replace("= No", "= 0");
                sqlNovo = sqlNovo.Replace("False", "0");
                sqlNovo = sqlNovo.Replace("false", "0");
                sqlNovo = sqlNovo.Replace("FALSE", "0");

                // como não tem como colocar o ; no configurações iremos trocar por esse método
                sqlNovo = sqlNovo.Replace(";", "");
                // coringa * é % no ole db. Only * inside quoted text changes, so SELECT * and
                // COUNT(*) stay.
                if ((sqlNovo.Contains("Like") || sqlNovo.Contains("like")) || sqlNovo.Contains("LIKE"))
                {
                     // For example, NOME Like 'AB*' AND Y = 'x*y' becomes NOME Like 'AB%' AND Y =
                     // 'x%y', because once LIKE appears every quoted text in the statement is
                     // scanned.
                     sqlNovo = Regex.Replace(sqlNovo, "'[^']*'", m => m.Value.Replace("*", "%"));
                }

                // converter datas 
                if (sqlNovo.Contains("#")) sqlNovo = trocaData(sqlNovo);
            }
            else
            {
                sqlNovo = sqlOriginal;
            }
            return sqlNovo;
        }

        /// <summary>
        /// Copies sql one character at a time, replacing #-wrapped date literals with quoted text.
        /// A # with another # eleven places later is read as #MM/DD/YYYY# and becomes 'YYYY-MM-DD'.
        /// Otherwise, a # with another # twenty places later is read as #MM/DD/YYYY HH:MM:SS# and
        /// becomes 'YYYY-MM-DD HH:MM:SS'. Only character positions decide this: characters 1-2 go
        /// to the middle field and 4-5 to the last field.
        /// </summary>
        String trocaData (string sql)
        {
            String sqlNovo = "";
            String dataDb="";

            try
            {

                for (int i = 0; i < sql.Length; i++)
                {

                    if (sql.Substring(i, 1) == "#" && sql.Substring(i + 11, 1) == "#")
                    {
                        // é uma data
                        dataDb = sql.Substring(i, 12);
                        // Skips the rest of the literal; the loop's i++ then moves past the
                        // closing #.
                        i += 11;
                        Console.Write("'" + dataDb.Substring(7, 4) + "-" + dataDb.Substring(1, 2) + "-" + dataDb.Substring(4, 2) + "'");
                        sqlNovo += "'" + dataDb.Substring(7, 4) + "-" + dataDb.Substring(1, 2) + "-" + dataDb.Substring(4, 2) + "'";
                    }
                    else
                        if (sql.Substring(i, 1) == "#" && sql.Substring(i + 20, 1) == "#")
                        {
                            // é uma data com hora
                            dataDb = sql.Substring(i, 21);
                            i += 20;
                            sqlNovo += "'" + dataDb.Substring(7, 4) + "-" + dataDb.Substring(1, 2) + "-" + dataDb.Substring(4, 2) + " " + dataDb.Substring(12,8) + "'";
                        }
                        else
                        {
                            sqlNovo += sql.Substring(i, 1);
                        }
                }
            }
            catch 
            {
            }

            return sqlNovo;

        }

        /// <summary>
        /// Always inspects DBLocal.ini, whatever TipoDB the instance is for, so Rede, SIEM and PDV
        /// connections are also rewritten whenever the local file is non-Jet. The file's lines are
        /// joined with no separator before the Microsoft.Jet search, and any read error falls back
        /// to 1.
        /// </summary>
        private void LeTipoBancoDados()
        {
            string linha = "";
            BaseDados = 1;

            try
            {
                if (File.Exists(Application.StartupPath + "\\DBLocal.ini"))
                {
                    BaseDados = 2; // banco é sql

                    string[] readText = File.ReadAllLines(Application.StartupPath + "\\DBLocal.ini");
                    foreach (string s in readText) linha += s.ToString();
                }
                if (linha.Contains("Microsoft.Jet")) BaseDados = 1;
            }
            catch (Exception)
            {
                BaseDados = 1;
            }
        }
    }
}
