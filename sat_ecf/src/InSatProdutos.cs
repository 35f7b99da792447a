using System;
using System.Data;
using System.Xml;

namespace sat_ecf
{
    class InSatProdutos
    {
        /// <summary>
        /// Returns a DataSet with one "ProdutosSat" table, one row per "det" element of the signed
        /// CF-e, with the product, ICMS, PIS and COFINS values LerImpostoSatXML reads. Values not
        /// found stay "". Load or parse errors throw.
        /// </summary>
        public DataSet GeraDsSAT(string caminhoXml)
        {
            DataSet ds = new DataSet();
            DataTable dt = new DataTable("ProdutosSat");
            XmlDocument xmlDoc = new XmlDocument();

            // Column, then the "group/tag" paths that fill it: the group is the tag's parent (prod,
            // PISST, COFINSST) or grandparent (ICMS, PIS, COFINS).
            string[,] campos = {
                { "cProd", "prod/cProd" }, { "xProd", "prod/xProd" }, { "CFOP", "prod/CFOP" }, { "qCom", "prod/qCom" },
                { "vItem", "prod/vItem" }, { "NCM", "prod/NCM" }, { "VLDESCONTO", "prod/vDesc" },
                { "CSTICMS", "ICMS/CST ICMS/CSOSN" }, { "pICMS", "ICMS/pICMS" }, { "VLICMS", "ICMS/vICMS" },
                { "CSTPIS", "PIS/CST" }, { "VLPIS", "PIS/vPIS" }, { "pPIS", "PIS/pPIS" }, { "VLPISST", "PISST/vPIS" },
                { "CSTCOFINS", "COFINS/CST" }, { "VLCOFINS", "COFINS/vCOFINS" }, { "pCOFINS", "COFINS/pCOFINS" },
                { "VLCOFINSST", "COFINSST/vCOFINS" }, { "vBCPIS", "PIS/vBC" }, { "vBCCOFINS", "COFINS/vBC" } };

            for (int c = 0; c < campos.GetLength(0); c++)
            {
                dt.Columns.Add(campos[c, 0]).DefaultValue = "";
            }
            ds.Tables.Add(dt);
            xmlDoc.Load(caminhoXml);

            foreach (XmlElement det in xmlDoc.GetElementsByTagName("det"))
            {
                DataRow drItem = dt.NewRow();
                dt.Rows.Add(drItem);
                foreach (XmlNode no in det.GetElementsByTagName("*"))
                {
                    string pai = " " + no.ParentNode.Name + "/" + no.Name + " ";
                    string avo = " " + no.ParentNode.ParentNode.Name + "/" + no.Name + " ";
                    for (int c = 0; c < campos.GetLength(0); c++)
                    {
                        string caminhos = " " + campos[c, 1] + " ";
                        if (caminhos.Contains(pai) || caminhos.Contains(avo))
                            drItem[campos[c, 0]] = no.InnerText;
                    }
                }
            }
            return ds;
        }
    }
}
