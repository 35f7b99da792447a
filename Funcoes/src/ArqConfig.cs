/*
 * Keeps a settings table in an encrypted XML file next to the executable, and builds that file
 * from the DESENVOLVEDOR database row when it does not exist yet. If the file exists, it is
 * decrypted to a temporary file and loaded as a DataSet. When GT or Serie is non-empty, that
 * column is overwritten in every row and the table is encrypted back. If the file is absent, the
 * values go to the database first, then the row with CODIGO 1 is read and saved encrypted, so
 * later calls take the file branch. Errors are ignored, and whatever table was built so far is
 * returned.
 */
using System;
using System.Windows.Forms;

using AcessoDados;
using System.IO;
using System.Drawing.Printing;
using Funcoes;
using System.Data;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Funcoes
{
    public class ArqConfig
    {
        /// <summary>
        /// An empty GT or Serie leaves that column unchanged. A null argument throws on Length
        /// inside the try, which is caught, so the table is returned as loaded up to that point.
        /// </summary>
        public static DataTable Empresa(string GT, string Serie)
        {
            string Arq_config = Application.StartupPath + @"\sistema.conf";
            DataTable Tabela = new DataTable();
            string Arq_temp = Application.StartupPath + @"\sistema.temp";

            try
            {
                if (System.IO.File.Exists(Arq_config))
                {
                    // Clears any leftover plaintext file before decrypting; File.Delete does
                    // nothing when the file is missing.
                    System.IO.File.Delete(Arq_temp);
                    Criptografa.DescriptografarArquivo(Arq_config, Arq_temp);

                    if (System.IO.File.Exists(Arq_temp))
                    {
                        DataSet DS_Emp = new DataSet();
                        // Only the first table of the decrypted XML is used; an empty DataSet
                        // leaves Tabela empty.
                        DS_Emp.ReadXml(Arq_temp);

                        if (DS_Emp.Tables.Count > 0)
                        {
                            Tabela = DS_Emp.Tables[0];
                        }

                        // The plaintext copy is removed as soon as the DataSet holds the data,
                        // before any rows are changed.
                        System.IO.File.Delete(Arq_temp);

                        // With no rows, nothing is written back, so the encrypted file stays as it
                        // was.
                        if (Tabela.Rows.Count > 0)
                        {
                            if (GT.Length > 0)
                            {
                                foreach (DataRow Reg in Tabela.Rows)
                                {
                                    Reg["GT"] = GT;
                                }
                            }
                            if (Serie.Length > 0)
                            {
                                foreach (DataRow Reg in Tabela.Rows)
                                {
                                    Reg["SERIE"] = Serie;
                                }
                            }
                            // WriteSchema stores the column definitions with the data, so the next
                            // ReadXml rebuilds the same columns, including GT and SERIE.
                            Tabela.WriteXml(Arq_temp, XmlWriteMode.WriteSchema);
                            Criptografa.CriptografarArquivo(Arq_temp, Arq_config);
                            System.IO.File.Delete(Arq_temp);
                        }
                    }
                }
                else
                {
                    // Without a config file the database is the source; GT and SERIE are stored
                    // there first so the SELECT below already returns them.
                    ConexaoDB db = new AcessoDados.ConexaoDB(AcessoDados.TipoDB.Desenvolvedor);

                    if (GT.Length > 0)
                    {
                        // Doubling single quotes keeps a value such as O'X inside the SQL string
                        // literal.
                        db.Exec_SQL("UPDATE DESENVOLVEDOR SET DESENVOLVEDOR.GT = '" + GT.Replace("'", "''") + "'");
                        db.Exec_SQL("UPDATE DESENVOLVEDOR SET DESENVOLVEDOR.GT = '" + GT.Replace("'", "''") + "'");
                    }
                    if (Serie.Length > 0)
                    {
                        db.Exec_SQL("UPDATE DESENVOLVEDOR SET DESENVOLVEDOR.SERIE = '" + Serie.Replace("'", "''") + "'");
                        db.Exec_SQL("UPDATE DESENVOLVEDOR SET DESENVOLVEDOR.SERIE = '" + Serie.Replace("'", "''") + "'");
                    }
                    System.IO.File.Delete(Arq_temp);
                    // Only the row with CODIGO 1 is read, and that table becomes the content of
                    // the new encrypted file.
                    Tabela = db.Get_DS("SELECT " +
                            "DESENVOLVEDOR.CNPJ, " +
                            "DESENVOLVEDOR.IE, " +
                            "DESENVOLVEDOR.IM, " +
                            "DESENVOLVEDOR.DENOMINACAO, " +
                            "DESENVOLVEDOR.APLICACAO, " +
                            "DESENVOLVEDOR.VERSAO, " +
                            "DESENVOLVEDOR.MD5, " +
                            "DESENVOLVEDOR.VERSAOER, " +
                            "DESENVOLVEDOR.GT, " +
                            "DESENVOLVEDOR.SERIE, " +
            "DESENVOLVEDOR.cNacionalECF " +
                            "FROM DESENVOLVEDOR WHERE (((DESENVOLVEDOR.CODIGO)=1))").Tables[0];
                    Tabela.WriteXml(Arq_temp, XmlWriteMode.WriteSchema);
                    Criptografa.CriptografarArquivo(Arq_temp, Arq_config);
                }
            }
            catch { }

            // Runs even after a failure, so a plaintext file left by a failed step is still
            // removed.
            try
            {
                System.IO.File.Delete(Arq_temp);
            }
            catch { }
            return Tabela;
        }
    }
}
