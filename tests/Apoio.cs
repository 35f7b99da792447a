using System;
using System.IO;
using System.Linq;
using System.Reflection;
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

    /// <summary>sat_ecf's own pass over the PDVs' pending sales and cancellations, once.</summary>
    public static class Sat
    {
        /// <summary>The SIEM rows sat_ecf's Load needs: company, AC signature, two PDVs, XML copy folder.</summary>
        public static void Configurar()
        {
            string copia = Path.Combine(Path.GetTempPath(), "sat-copia");
            Directory.CreateDirectory(copia);
            Banco.Sql("DELETE FROM Cd_Empresa;\nDELETE FROM CONFIG_SAT;\nDELETE FROM CD_CONFIG_DEFINE WHERE CAMPO = '174';\nDELETE FROM CD_Configura;\n" +
                "INSERT INTO Cd_Empresa (CNPJ, IE, IM, VersaoDB) VALUES ('11.222.333/0001-81', '111.111.111.111', '1234', '20200101');\n" +
                "INSERT INTO CONFIG_SAT (CNPJ, SIGNAC) VALUES ('16.716.114/0001-72', 'ASSINATURA-AC-DE-TESTE');\n" +
                "INSERT INTO CD_CONFIG_DEFINE (CAMPO, RESULTADO) VALUES ('174', '2');\n" +
                "INSERT INTO CD_Configura (CAMINHOSAT) VALUES ('" + copia + "')", "DBSiem.ini");
        }

        /// <summary>
        /// Opens the Gerenciador window (its Load reads the settings; SIEM's are set here when missing),
        /// runs one tick of its timer and closes it. The sale's items need MERCADORIA.codSIEM ->
        /// TABELA_IMPOSTO and its payments FORMAPAGAMENTO.codPagSAT in the PDV database, or the window
        /// asks about them in message boxes.
        /// </summary>
        public static void EnviarPendentes()
        {
            if (Convert.ToInt32(Banco.Sql("SELECT COUNT(*) FROM CONFIG_SAT", "DBSiem.ini")) == 0) Configurar();
            using (var g = new sat_ecf.Gerenciador())
            {
                g.Show();
                Executar(g, "Tempo_Tick", null, EventArgs.Empty);
                g.Close();
            }
        }

        /// <summary>Calls a private method of the window, as its events do.</summary>
        public static object Executar(object alvo, string metodo, params object[] args) =>
            alvo.GetType().GetMethod(metodo, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(alvo, args);
    }
}
