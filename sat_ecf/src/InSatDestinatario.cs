/*
 * Reads a sale XML file and returns a DataSet holding one table, DestinatarioSat, with one row per
 * dest element and a single CPF column filled from that element's CPF or CNPJ child.
 */
using System;
using System.Data;
using System.Xml;

namespace sat_ecf
{
    class InSatDestinatario
    {
        public DataSet GeraDsSatDestinatario(string caminhoXml)
        {
            DataSet ds = new DataSet();
            DataTable dt = new DataTable("DestinatarioSat");
            XmlDocument xmlDoc = new XmlDocument();

            try
            {
                //Utilizado pra escrever os dados da venda
                dt.Columns.Add("CPF");

                ds.Tables.Add(dt);
                xmlDoc.Load(caminhoXml);
                XmlNodeList listNodes = xmlDoc.GetElementsByTagName("dest");
   

                foreach (XmlNode childrenNode in listNodes)
                {
                    DataRow drVenda = dt.NewRow();
                    // The row is added before its fields are set, so a dest with neither child
                    // still yields a row with CPF left null.
                    dt.Rows.Add(drVenda);
                    for (int i = 0; i < childrenNode.ChildNodes.Count; i++)
                    {
                        switch (childrenNode.ChildNodes.Item(i).Name)
                        {
                            case "CPF":
                                drVenda["CPF"] = childrenNode.ChildNodes.Item(i).InnerXml;
                                break;
                            // A CNPJ is stored in the same CPF column; if a dest has both
                            // children, whichever comes later in the XML wins.
                            case "CNPJ":
                                drVenda["CPF"] = childrenNode.ChildNodes.Item(i).InnerXml;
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
