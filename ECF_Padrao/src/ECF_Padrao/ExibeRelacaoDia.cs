/*
 * Loads the Crystal Reports file 2.rpt from the program's startup folder into a viewer, filtered
 * to ECF_ABRECUPOM records whose DataCupom is on or after a given date, and prints it on request.
 * Call carregaRelatorio before Emitir, because Emitir uses the viewer that carregaRelatorio
 * creates.
 */
using ECF_Padrao.Properties;
using System;
using System.Windows.Forms;
using CrystalDecisions.Shared;
using CrystalDecisions.CrystalReports.Engine;
using AcessoDados;
namespace ECF_Padrao
{
    public class ExibeRelacaoDia
    {
        public string dataAtual;
    
        private ReportDocument report;
        private CrystalDecisions.Windows.Forms.CrystalReportViewer crystalReportViewer2;
        public void carregaRelatorio(String dataAtual)
        {

            crystalReportViewer2 = new CrystalDecisions.Windows.Forms.CrystalReportViewer();
            crystalReportViewer2.Name = "crystalReportViewer1";
            // The date text goes between # delimiters as a Crystal date literal, so it must be in
            // a form Crystal can parse.
            crystalReportViewer2.SelectionFormula = "{ECF_ABRECUPOM.DataCupom}>=#" + dataAtual + "#";
            crystalReportViewer2.ShowCloseButton = false;
            crystalReportViewer2.ShowGotoPageButton = false;
            crystalReportViewer2.ShowGroupTreeButton = false;
            crystalReportViewer2.ShowPrintButton = false;
            crystalReportViewer2.ShowRefreshButton = false;
            crystalReportViewer2.ViewTimeSelectionFormula = "";



            // Load errors are shown in a message box and not rethrown, so the viewer can be left
            // without a report source.
            try
            {
                report = new ReportDocument();
                string name = @"\2.rpt";
                report.Load(Application.StartupPath.ToString() + name);
                crystalReportViewer2.Refresh();
                crystalReportViewer2.ReportSource = report;
            }

            catch (CrystalReportsException e)
            {
                MessageBox.Show("Não foi possivel gerar o relatório!" + Environment.NewLine + "Erro: " + e.Message);
            }
            catch (Exception e)
            {
                MessageBox.Show("Não foi possivel gerar o relatório." + Environment.NewLine + "Erro: " + e.Message);

            }
  
        }
        public void Emitir()
        {
            // This throws a NullReferenceException if carregaRelatorio has not run, because the
            // viewer is still null.
            crystalReportViewer2.PrintReport();
        }
    }
}
