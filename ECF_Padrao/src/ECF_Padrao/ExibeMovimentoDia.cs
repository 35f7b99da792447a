/*
 * Loads a Crystal report file from the program folder, points it at the Access database beside the
 * executable, filters it to one day's records and shows it in a docked viewer. carregaRelatorio
 * does all of this and must be called before the viewer has anything to show. Failures appear only
 * as a message box, and the viewer keeps whatever source it had before.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CrystalDecisions.Shared;
using CrystalDecisions.CrystalReports.Engine;

namespace ECF_Padrao
{
    public class ExibeMovimentoDia : Form
    {
        public string dataAtual;

        private CrystalDecisions.Windows.Forms.CrystalReportViewer crMovimentoDia;

        private IContainer components = null;

        public ExibeMovimentoDia()
        {
            InitializeComponent();
        }

        public void carregaRelatorio(string dtAtual)
        {
            try
            {
                TableLogOnInfo logOnInfo = new TableLogOnInfo();
                ConnectionInfo connectionInfo = new ConnectionInfo();
                ReportDocument crystalReport2 = new ReportDocument();
                Tables crTables;

                string Caminho = Application.StartupPath.ToString();
                string NomeArq = "\\2.rpt";
                string RpTexto = Caminho + NomeArq;
                crystalReport2.Load(RpTexto);

                //Conexão para o Relatório//
                connectionInfo.ServerName = Application.StartupPath + "\\PAFECF.mdb";
                connectionInfo.DatabaseName = "PAFECF.mdb";
                connectionInfo.UserID = "";
                connectionInfo.Password = "";

                crTables = crystalReport2.Database.Tables;

                foreach (CrystalDecisions.CrystalReports.Engine.Table reportTable in crTables)
                {
                    // Each table's stored log-on is rewritten to use the database beside the
                    // executable with blank credentials, and ApplyLogOnInfo commits it; without
                    // this the report keeps the connection saved in the .rpt file.
                    logOnInfo = reportTable.LogOnInfo;
                    logOnInfo.ConnectionInfo = connectionInfo;
                    reportTable.ApplyLogOnInfo(logOnInfo);
                }

                // dtAtual is inserted unchanged between # marks, so it must already be text that
                // Crystal parses as a date; for dtAtual "X" the formula becomes
                // {ECF_ABRECUPOM.DataCupom}=#X#.
                crystalReport2.DataDefinition.RecordSelectionFormula = "{ECF_ABRECUPOM.DataCupom}=#" + dtAtual + "#";
                crMovimentoDia.ReportSource = crystalReport2;
            }
            catch (CrystalReportsException crEx)
            {
                MessageBox.Show("Não foi possivel gerar o relatório!" + Environment.NewLine + "Erro: " + crEx.Message);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Não foi possivel gerar o relatório." + Environment.NewLine + "Erro: " + ex.Message);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.crMovimentoDia = new CrystalDecisions.Windows.Forms.CrystalReportViewer();
            this.SuspendLayout();
            // 
            // crMovimentoDia
            // 
            this.crMovimentoDia.ActiveViewIndex = -1;
            this.crMovimentoDia.BorderStyle = BorderStyle.FixedSingle;
            this.crMovimentoDia.Dock = DockStyle.Fill;
            this.crMovimentoDia.Location = new Point(0, 0);
            this.crMovimentoDia.Name = "crMovimentoDia";
            this.crMovimentoDia.ShowCloseButton = false;
            this.crMovimentoDia.ShowGotoPageButton = false;
            this.crMovimentoDia.ShowGroupTreeButton = false;
            this.crMovimentoDia.ShowRefreshButton = false;
            this.crMovimentoDia.ShowZoomButton = false;
            this.crMovimentoDia.Size = new Size(724, 391);
            this.crMovimentoDia.TabIndex = 0;
            // 
            // ExibeMovimentoDia
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(724, 391);
            this.Controls.Add(this.crMovimentoDia);
            this.Name = "ExibeMovimentoDia";
            this.WindowState = FormWindowState.Maximized;
            this.ResumeLayout(false);
        }
    }
}
