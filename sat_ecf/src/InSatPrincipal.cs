/*
 * Reads a sale XML file and returns a DataSet with one table, PrincipalSat, holding one row per
 * ide element with its nCFe, dEmi and nserieSAT values as text; the column names match the child
 * tag names the switch looks for.
 */
using System;
using System.Data;
using System.Xml;

namespace sat_ecf
{
    class InSatPrincipal
    {

        public DataSet GeraDsSatPrincipal(string caminhoXml)
        {
            DataSet ds = new DataSet();
            DataTable dt = new DataTable("PrincipalSat");
            XmlDocument xmlDoc = new XmlDocument();

            try
            {
                //Utilizado pra escrever os dados da venda
                dt.Columns.Add("nCFe");
                dt.Columns.Add("dEmi");
                dt.Columns.Add("nserieSAT");

                ds.Tables.Add(dt);
                xmlDoc.Load(caminhoXml);
                XmlNodeList listNodes = xmlDoc.GetElementsByTagName("ide");
                // Prefix put before every nCFe value; for example an nCFe of 123456 is stored as
                // 00123456.
                string Serie = "00";
                foreach (XmlNode childrenNode in listNodes)
                {
                    DataRow drVenda = dt.NewRow();
                    // The row joins the table before its columns are filled, so any of the three
                    // children missing from an ide leaves that column null.
                    dt.Rows.Add(drVenda);
                    for (int i = 0; i < childrenNode.ChildNodes.Count; i++)
                    {
                        // Only direct children of ide are read, and any other tag falls to the
                        // default branch and is ignored.
                        switch (childrenNode.ChildNodes.Item(i).Name)
                        {
                            case "nserieSAT":
                                drVenda["nserieSAT"] = childrenNode.ChildNodes.Item(i).InnerXml;
                                break;
                            case "nCFe":
                                drVenda["nCFe"] = Serie + childrenNode.ChildNodes.Item(i).InnerXml;
                                break;
                            case "dEmi":
                                drVenda["dEmi"] = childrenNode.ChildNodes.Item(i).InnerXml;
                                break;

                            default:
                                break;
                        }
                    }
                }
                return ds;

            }
            catch (Exception erro)
            {
                throw erro;
            }

        }
    }
}
