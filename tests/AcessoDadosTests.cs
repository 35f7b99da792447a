/*
 * xUnit tests that drive the data-access layer against a live database through the ConexaoDB and
 * ConexaoMySql wrappers. The constructor empties the shared tables, and every test then writes
 * rows, reads them back and checks each method's return value. One test sends Access/Jet-style SQL
 * (TOP, True/No, #date# literals, the * wildcard) and checks that the results match. Another test
 * checks that failures come back as values rather than exceptions. The last test removes
 * DBRede.ini, answers the Servidor form, and checks that the file is written again.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using AcessoDados;
using Xunit;

namespace Tests
{
    public class AcessoDadosTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test. It clears the
        /// rows that earlier tests inserted, which keeps the counts, MAX results and "no row"
        /// checks reliable.
        /// </summary>
        public AcessoDadosTests()
        {
            Banco.Sql("DELETE FROM CONFIG_DADOS;\nDELETE FROM CLIENTE;\nDELETE FROM ECF_FECHACUPOM;\nDELETE FROM CLIENTE_CREDITO");
        }

        [Fact]
        public void ConexaoDB_le_grava_e_consulta_pelo_papel()
        {
            var db = new ConexaoDB(TipoDB.Cadastro);
            // Pins the Cadastro role to base number 2.
            Assert.Equal(2, db.BaseDados);
            Assert.Equal("OK", db.Exec_SQL("INSERT INTO CONFIG_DADOS (CODIGO, DEFINICAO) VALUES (10, '1');"));
            Assert.Equal("OK", db.Exec_SQL("INSERT INTO CONFIG_DADOS (CODIGO, DEFINICAO) VALUES (11, 'texto');"));
            Assert.Equal(1, db.Configuracao_int(10));
            Assert.Equal("texto", db.Configuracao_string(11));
            // An unknown configuration code gives an empty string, not null or an exception.
            Assert.Equal("", db.Configuracao_string(99));

            // CODIGO = 0 matches no row, so this returns an empty table with CLIENTE's schema,
            // ready for a new row to be saved with Set_DS.
            DataTable tab = db.Get_DS("SELECT * FROM CLIENTE WHERE CODIGO = 0;").Tables[0];
            DataRow dr = tab.NewRow();
            dr["CODIGO"] = 7;
            // The backslash checks that the text is stored and read back unchanged.
            dr["NOME"] = @"Maria\Souza";
            dr["CPF"] = "52998224725";
            tab.Rows.Add(dr);
            Assert.Equal("Salvo com sucesso", db.Set_DS(tab));

            // Reading through a Local-role connection shows it sees the row saved through the
            // Cadastro connection.
            Assert.Equal(@"Maria\Souza", new ConexaoDB(TipoDB.Local).Exec_MAX_String("SELECT NOME FROM CLIENTE WHERE (((CLIENTE.CODIGO)=7));"));
            // The backslashes in this literal must not act as escapes; the next assert expects the
            // exact path back.
            db.Exec_SQL(@"UPDATE CLIENTE SET CPF = 'C:\CFE\1.xml' WHERE CODIGO = 7");
            Assert.Equal(@"C:\CFE\1.xml", db.Exec_MAX_String("SELECT CPF FROM CLIENTE WHERE CODIGO = 7"));
            Assert.Equal(7, db.Exec_MAX_Int("SELECT Max(CLIENTE.CODIGO) AS MaxDeCODIGO FROM CLIENTE;"));
            Assert.Equal(1, db.Get_DV("SELECT * FROM CLIENTE", "CODIGO = 7", "CODIGO").Count);
        }

        [Fact]
        public void SQL_do_Jet_e_adaptada_para_o_MariaDB()
        {
            var db = new ConexaoDB(TipoDB.Local);
            db.Exec_SQL("INSERT INTO ECF_FECHACUPOM (NUMEROCUPOM, SERIE, SAT, BLOCK_ENVIO) VALUES ('1', 'CFe-SAT', True, False);");
            for (int i = 2; i <= 7; i++)
                db.Exec_SQL("INSERT INTO ECF_FECHACUPOM (NUMEROCUPOM, SERIE, SAT, BLOCK_ENVIO) VALUES ('" + i + "', 'CFe-SAT', False, False);");
            // Only cupom 1 has SAT True, so rows 2 to 7 match. TOP 5 with DESC keeps 7, 6, 5, 4
            // and 3, which gives 5 rows with "7" first.
            DataTable tab = db.Get_DS("SELECT TOP 5 ECF_FECHACUPOM.NUMEROCUPOM FROM ECF_FECHACUPOM WHERE (((ECF_FECHACUPOM.SERIE)='CFe-SAT') AND ((ECF_FECHACUPOM.SAT)=No) AND ((ECF_FECHACUPOM.BLOCK_ENVIO)=No)) ORDER BY ECF_FECHACUPOM.NUMEROCUPOM DESC;").Tables[0];
            Assert.Equal(5, tab.Rows.Count);
            Assert.Equal("7", tab.Rows[0][0].ToString());
            // the LIKE wildcard * becomes % in the pattern only, not in SELECT *
            Assert.Equal("1", db.Get_DS("SELECT * FROM ECF_FECHACUPOM WHERE NUMEROCUPOM LIKE '*1*';").Tables[0].Rows[0]["NUMEROCUPOM"].ToString());

            // Banco.Sql runs native SQL with NOW(). The 2001 row worth 100 must be left out by
            // every date filter below, so each sum must equal 12.5.
            Banco.Sql("INSERT INTO CLIENTE_CREDITO (CLIENTE, DATAHORAECF, VALOR) VALUES (3, NOW(), 12.5);\nINSERT INTO CLIENTE_CREDITO (CLIENTE, DATAHORAECF, VALOR) VALUES (3, '2001-01-01', 100)");
            DateTime hoje = DateTime.Now;
            // This is a Jet date literal for today at midnight, so today's credit passes the >=
            // test.
            string padded = "#" + hoje.ToString("MM/dd/yyyy") + "#";
            Assert.Equal(12.5, db.Exec_MAX_Double("SELECT Sum(CLIENTE_CREDITO.VALOR) AS SomaDeVALOR FROM CLIENTE_CREDITO WHERE (((CLIENTE_CREDITO.DATAHORAECF)>=" + padded + ") AND ((CLIENTE_CREDITO.CLIENTE)=3));"));
            // The range runs from day 1 of the current month to its last day at 23:59:59. For a
            // 30-day month the upper bound is #m/30/yyyy 23:59:59#.
            Assert.Equal(12.5, db.Exec_MAX_Double("SELECT Sum(CLIENTE_CREDITO.VALOR) AS SomaDeVALOR FROM CLIENTE_CREDITO WHERE (((CLIENTE_CREDITO.DATAHORAECF) >=#" + hoje.Month + "/1/" + hoje.Year + "# And (CLIENTE_CREDITO.DATAHORAECF)<=#" + hoje.Month + "/" + DateTime.DaysInMonth(hoje.Year, hoje.Month) + "/" + hoje.Year + " 23:59:59#) AND ((CLIENTE_CREDITO.CLIENTE)=3));"));
            // the time of a date-and-time literal is kept whole
            Assert.Equal(12.5, db.Exec_MAX_Double("SELECT Sum(CLIENTE_CREDITO.VALOR) AS SomaDeVALOR FROM CLIENTE_CREDITO WHERE (((CLIENTE_CREDITO.DATAHORAECF)>=#01/01/2001 10:00:00#) AND ((CLIENTE_CREDITO.CLIENTE)=3));"));
        }

        [Fact]
        public void Erros_voltam_como_mensagem_ou_valor_vazio()
        {
            var db = new ConexaoDB(TipoDB.Local);
            // A failed statement returns some text other than "OK" instead of throwing.
            Assert.NotEqual("OK", db.Exec_SQL("INSERT INTO TABELA_QUE_NAO_EXISTE (X) VALUES (1)"));
            // When no row matches, the result is null, while the numeric variants fall back to 0.
            Assert.Null(db.Exec_MAX_String("SELECT NOME FROM CLIENTE WHERE CODIGO = -5"));
            Assert.Equal(0, db.Exec_MAX_Int("SELECT X FROM TABELA_QUE_NAO_EXISTE"));
            Assert.Empty(db.Get_DS("SELECT X FROM TABELA_QUE_NAO_EXISTE").Tables);
            Assert.Null(db.Get_DV("SELECT X FROM TABELA_QUE_NAO_EXISTE", "", ""));
        }

        [Fact]
        public void ConexaoMySql_fala_direto_com_o_servidor()
        {
            // ConexaoMySql exposes the same calls as ConexaoDB, and the same results are expected.
            var db = new ConexaoMySql(TipoDB.Local);
            Assert.Equal("OK", db.Exec_SQL("INSERT INTO CONFIG_DADOS (CODIGO, DEFINICAO) VALUES (34, '3')"));
            Assert.Equal(3, db.Configuracao_int(34));
            DataTable tab = db.Get_DS("SELECT * FROM CLIENTE WHERE CODIGO = 0").Tables[0];
            DataRow dr = tab.NewRow();
            dr["CODIGO"] = 8;
            dr["NOME"] = "José";
            tab.Rows.Add(dr);
            Assert.Equal("Salvo com sucesso", db.Set_DS(tab));
            Assert.Equal("José", db.Exec_MAX_String("SELECT NOME FROM CLIENTE WHERE CODIGO = 8"));
            // A NULL scalar is read as 0.
            Assert.Equal(0, db.Exec_MAX_Double("SELECT NULL"));
            Assert.Equal("", db.Configuracao_string(35));      // no row
        }

        [Fact]
        public void Servidor_grava_o_ini_que_falta()
        {
            string ini = Path.Combine(Banco.Pasta, "DBRede.ini");
            string conexao = File.ReadAllText(ini);
            // With the file gone, the PostgreSQL connection below has to go through the Servidor
            // form.
            File.Delete(ini);
            try
            {
                // Registers how the Servidor form is answered: it fills in the saved connection
                // text and presses the save button.
                Janela.Responder<Servidor>(f => { f.txtConexao.Text = conexao.Trim(); f.btnGravar.PerformClick(); });
                var db = new ConexaoDB(TipoDB.PostgreSQL);
                Assert.Equal(conexao, File.ReadAllText(ini));
                Assert.Equal("OK", db.Exec_SQL("DELETE FROM POSTO_TOTAIS"));
            }
            finally
            {
                // Puts the original file back even if an assert fails, so later tests can still
                // connect.
                File.WriteAllText(ini, conexao);
            }
        }
    }
}
