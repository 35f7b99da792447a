using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MySql.Data.MySqlClient;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Raw SQL on the databases that db/start.sh made, for preparing and checking rows.</summary>
    public static class Banco
    {
        public static string Pasta => AppDomain.CurrentDomain.BaseDirectory;

        public static string Conexao(string ini = "DBLocal.ini") => File.ReadAllLines(Path.Combine(Pasta, ini))[0];

        public static object Sql(string sql, string ini = "DBLocal.ini")
        {
            using (var con = new MySqlConnection(Conexao(ini)))
            {
                con.Open();
                object ret = null;
                foreach (string s in sql.Split(new[] { ";\n" }, StringSplitOptions.RemoveEmptyEntries))
                    ret = new MySqlCommand(s, con).ExecuteScalar();
                return ret;
            }
        }
    }

    /// <summary>Answers the next modal window of type T once it is shown on this thread.</summary>
    public static class Janela
    {
        public static void Responder<T>(Action<T> resposta) where T : Form
        {
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (form == null) return;
                timer.Dispose();
                resposta(form);
            };
            timer.Start();
        }
    }
}
