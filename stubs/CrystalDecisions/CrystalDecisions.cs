// Stand-in for Crystal Reports (CrystalDecisions.Shared, .CrystalReports.Engine, .Windows.Forms),
// which has no Mono version: only the members ExibeMovimentoDia and ExibeRelacaoDia use. Load checks
// that the report file exists; the viewer shows the report file name and its selection formula as
// text, and PrintReport prints that text on the default printer.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;

namespace CrystalDecisions.Shared
{
    public class ConnectionInfo
    {
        public string ServerName { get; set; }
        public string DatabaseName { get; set; }
        public string UserID { get; set; }
        public string Password { get; set; }
    }

    public class TableLogOnInfo
    {
        public ConnectionInfo ConnectionInfo { get; set; } = new ConnectionInfo();
    }
}

namespace CrystalDecisions.CrystalReports.Engine
{
    public class CrystalReportsException : Exception
    {
        public CrystalReportsException(string mensagem) : base(mensagem) { }
    }

    public class Table
    {
        public TableLogOnInfo LogOnInfo { get; private set; } = new TableLogOnInfo();

        public void ApplyLogOnInfo(TableLogOnInfo info)
        {
            LogOnInfo = info;
        }
    }

    public class Tables : List<Table> { }

    public class Database
    {
        /// <summary>
        /// This list is always empty here, whereas a loaded Crystal ReportDocument lists the
        /// report's tables, so loops that apply logon info to them do nothing.
        /// </summary>
        public Tables Tables { get; } = new Tables();
    }

    public class DataDefinition
    {
        public string RecordSelectionFormula { get; set; } = "";
    }

    public class ReportDocument
    {
        public string FileName { get; private set; } = "";
        public Database Database { get; } = new Database();
        public DataDefinition DataDefinition { get; } = new DataDefinition();

        public void Load(string arquivo)
        {
            if (!File.Exists(arquivo))
                throw new CrystalReportsException("Load report failed: " + arquivo);
            FileName = arquivo;
        }
    }
}

namespace CrystalDecisions.Windows.Forms
{
    public class CrystalReportViewer : Control
    {
        private readonly TextBox texto = new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Both };
        private object reportSource;

        public CrystalReportViewer()
        {
            Controls.Add(texto);
        }

        /// <summary>
        /// These settings are only stored and change nothing here, whereas in the Crystal viewer
        /// the Show* flags show or hide toolbar buttons.
        /// </summary>
        public int ActiveViewIndex { get; set; }
        public BorderStyle BorderStyle { get; set; }
        public bool ShowCloseButton { get; set; }
        public bool ShowGotoPageButton { get; set; }
        public bool ShowGroupTreeButton { get; set; }
        public bool ShowRefreshButton { get; set; }
        public bool ShowZoomButton { get; set; }
        public bool ShowPrintButton { get; set; }
        public string SelectionFormula { get; set; } = "";
        /// <summary>
        /// This formula is stored but never applied here.
        /// </summary>
        public string ViewTimeSelectionFormula { get; set; } = "";

        public object ReportSource
        {
            get { return reportSource; }
            set
            {
                reportSource = value;
                ReportDocument doc = value as ReportDocument;
                string formula = SelectionFormula.Length > 0 ? SelectionFormula : doc?.DataDefinition.RecordSelectionFormula;
                Text = texto.Text = doc == null ? "" : doc.FileName + Environment.NewLine + formula;
            }
        }

        public void PrintReport()
        {
            PrintDocument pd = new PrintDocument();
            pd.PrintPage += (s, e) => e.Graphics.DrawString(texto.Text, new Font("Courier New", 8), Brushes.Black, new PointF(0, 0));
            pd.Print();
        }
    }
}
