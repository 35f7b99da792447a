// Stand-in for System.Data.OleDb, which Mono does not implement. Only the members ConexaoDB uses,
// compiled into AcessoDados so they take the place of System.Data's types, and handing every call
// on to MySql.Data: the .ini holds a MySQL connection string. Like the Jet and SQL Server
// providers it replaces, it accepts "SELECT TOP n" and unpadded #m/d/yyyy# date literals, and a
// backslash in the SQL text is an ordinary character (MySql.Data escapes those of the parameters).
using System.Data.Common;
using System.Text.RegularExpressions;
using MySql.Data.MySqlClient;

namespace System.Data.OleDb
{
    public class OleDbConnection : IDisposable
    {
        internal readonly MySqlConnection Conexao;

        public OleDbConnection(string connectionString)
        {
            Conexao = new MySqlConnection(connectionString);
        }

        public ConnectionState State => Conexao.State;

        public OleDbCommand CreateCommand() => new OleDbCommand(Conexao.CreateCommand());

        public void Open() => OleDbException.Run(() => Conexao.Open());

        public void Close() => Conexao.Close();

        public void Dispose() => Conexao.Dispose();
    }

    public class OleDbCommand : IDisposable
    {
        internal readonly MySqlCommand Comando;

        internal OleDbCommand(MySqlCommand comando)
        {
            Comando = comando;
        }

        public int CommandTimeout
        {
            get => Comando.CommandTimeout;
            set => Comando.CommandTimeout = value;
        }

        public string CommandText
        {
            get => Comando.CommandText;
            set => Comando.CommandText = Adapta(value);
        }

        public int ExecuteNonQuery() => OleDbException.Run(() => Comando.ExecuteNonQuery());

        public object ExecuteScalar() => OleDbException.Run(() => Comando.ExecuteScalar());

        public void Dispose() => Comando.Dispose();

        /// <summary>
        /// "SELECT TOP n ..." becomes "SELECT ... LIMIT n", and #m/d/yyyy# or #m/d/yyyy h:mm:ss#
        /// becomes 'yyyy-mm-dd' or 'yyyy-mm-dd h:mm:ss'; a backslash stays a backslash.
        /// </summary>
        internal static string Adapta(string sql)
        {
            if (sql == null) return null;
            sql = sql.Replace("\\", "\\\\");
            Match top = Regex.Match(sql, @"^\s*SELECT\s+TOP\s+(\d+)\s+", RegexOptions.IgnoreCase);
            if (top.Success)
                sql = "SELECT " + sql.Substring(top.Length).TrimEnd().TrimEnd(';') + " LIMIT " + top.Groups[1].Value;
            return Regex.Replace(sql, @"#(\d{1,2})/(\d{1,2})/(\d{4})( \d{1,2}:\d{2}:\d{2})?#",
                m => "'" + m.Groups[3].Value + "-" + m.Groups[1].Value.PadLeft(2, '0') + "-" + m.Groups[2].Value.PadLeft(2, '0') + m.Groups[4].Value + "'");
        }
    }

    public class OleDbDataAdapter : IDisposable
    {
        internal readonly MySqlDataAdapter Adaptador;

        public OleDbDataAdapter(OleDbCommand selectCommand)
        {
            Adaptador = new MySqlDataAdapter(selectCommand.Comando);
        }

        public int Fill(DataSet dataSet) => OleDbException.Run(() => Adaptador.Fill(dataSet));

        public int Update(DataTable dataTable) => OleDbException.Run(() => Adaptador.Update(dataTable));

        public void Dispose() => Adaptador.Dispose();
    }

    public class OleDbCommandBuilder
    {
        public OleDbCommandBuilder(OleDbDataAdapter adapter)
        {
            new MySqlCommandBuilder(adapter.Adaptador);
        }
    }

    public class OleDbException : DbException
    {
        // The codes OleDb gives: E_FAIL when the server cannot be reached, DB_E_ERRORSINCOMMAND
        // for an error in the statement.
        private const int E_FAIL = -2147467259;
        private const int DB_E_ERRORSINCOMMAND = -2147217900;

        private OleDbException(MySqlException erro)
            : base(erro.Message, erro.Number == (int)MySqlErrorCode.UnableToConnectToHost || erro.Number == 0 ? E_FAIL : DB_E_ERRORSINCOMMAND)
        {
        }

        internal static T Run<T>(Func<T> acao)
        {
            try
            {
                return acao();
            }
            catch (MySqlException erro)
            {
                throw new OleDbException(erro);
            }
        }

        internal static void Run(Action acao) => Run(() => { acao(); return 0; });
    }
}
