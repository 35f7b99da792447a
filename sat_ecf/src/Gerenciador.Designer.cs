using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AcessoDados;
using System.Net.Mail;
using Newtonsoft.Json;
using System.Net.NetworkInformation;

namespace sat_ecf
{
    public partial class Gerenciador : Form
    {
        #region Atributos Privados

        private delegate void CleanupDeadClientDelegate(int clientNumber);

        //Cria um delegate para atualizar o TextBox de fora da thread
        //string str é o texto que será enviado ao TextBox e Color é o cor que será utilizada para escrever
        //black (zero) é a default color
        //red (um) é os erros
        //blue (dois) é exibido quando o servidor envia algo para o cliente
        //green (três) é exibido quando o cliente envia algo para o servidor
        //purple (quatro) é exibido quando o servidor fecha a conexão ou não tem um cliente que corresponda a determinada solicitacao
        private delegate void OnCommunicationsDelegate(String str, INK color);
        /// <summary>
        /// Numeric values match the colour codes listed in the delegate comment above, zero being
        /// the default black.
        /// </summary>
        public enum INK
        {
            CLR_BLACK = 0,
            CLR_RED = 1,
            CLR_BLUE = 2,
            CLR_GREEN = 3,
            CLR_PURPLE = 4
        }

        //Cria um delegate para ser chamado sempre que tivermos informações de um novo cliente
        //First int é o número do cliente cujas informações serão atualizadas
        private delegate void PostUserCredentialsDelegate(Int32 clientNumber, byte[] message);

        //Cria um delegate para atualizar as informações ná ListView
        //First int é o número do cliente cujas informações serão atualizadas
        private delegate void SetNewConnectionDataDelegate(Int32 clientNumber);

        //enum de status SAT
        private enum SatatusSAT
        {
            /// <summary>
            /// Values start at 1, so a zero or default value matches no named status.
            /// </summary>
            Autorizado = 1,
            Cancelado = 2,
            Aberto = 3,
            Erro = 4
        }

        private delegate void UpdateThePingTimeFromThreadDelegate(Int32 clientNumber, long elapsedTimeInMilliseconds);
        #endregion

        #region InitializeComponent
        /// <summary>
        /// Only rbPDV1 is visible and checked at start, and rbPDV2 to rbPDV5 stay hidden. Tempo is
        /// enabled here, so Tempo_Tick fires every 2000 ms from load onward.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            textBox2 = new TextBox();
            button1 = new Button();
            button2 = new Button();
            Tempo = new Timer(components);
            label1 = new Label();
            label2 = new Label();
            dgVendas = new DataGridView();
            label4 = new Label();
            btnEnviaXMLEmail = new Button();
            btnExportarXML = new Button();
            DataInicial = new DateTimePicker();
            DataFinal = new DateTimePicker();
            label5 = new Label();
            btnLocalizar = new Button();
            lblAutorizadas = new Label();
            lblCanceladas = new Label();
            DirectoryDialog = new FolderBrowserDialog();
            openFileDialog1 = new OpenFileDialog();
            groupBox1 = new GroupBox();
            rbPDV5 = new RadioButton();
            rbPDV4 = new RadioButton();
            rbPDV3 = new RadioButton();
            rbPDV2 = new RadioButton();
            rbPDV1 = new RadioButton();
            lblDesbloquear = new Label();
            checkBox1 = new CheckBox();
            webBrowser1 = new WebBrowser();
            button3 = new Button();
            CommunicationsDisplay = new WebBrowser();
            listView1 = new ListView();
            ClientIP = new ColumnHeader();
            Computer = new ColumnHeader();
            Version = new ColumnHeader();
            ConnectionID = new ColumnHeader();
            ClientName = new ColumnHeader();
            PingTime = new ColumnHeader();
            comboBox1 = new ComboBox();
            label3 = new Label();
            ((System.ComponentModel.ISupportInitialize)dgVendas).BeginInit();
            groupBox1.SuspendLayout();
            SuspendLayout();
            // 
            // textBox2
            // 
            textBox2.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            textBox2.Location = new Point(12, 264);
            textBox2.Multiline = true;
            textBox2.Name = "textBox2";
            textBox2.Size = new Size(539, 146);
            textBox2.TabIndex = 1;
            // 
            // button1
            // 
            button1.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            button1.Location = new Point(560, 322);
            button1.Name = "button1";
            button1.Size = new Size(122, 41);
            button1.TabIndex = 2;
            button1.Text = "SAT";
            button1.UseVisualStyleBackColor = true;
            button1.Click += new EventHandler(button1_Click);
            // 
            // button2
            // 
            button2.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            button2.Location = new Point(560, 369);
            button2.Name = "button2";
            button2.Size = new Size(122, 41);
            button2.TabIndex = 3;
            button2.Text = "Status Operação";
            button2.UseVisualStyleBackColor = true;
            button2.Click += new EventHandler(button2_Click);
            // 
            // Tempo
            // 
            Tempo.Enabled = true;
            Tempo.Interval = 2000;
            Tempo.Tick += new EventHandler(Tempo_Tick);
            // 
            // label1
            // 
            label1.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            label1.AutoSize = true;
            label1.Location = new Point(12, 246);
            label1.Name = "label1";
            label1.Size = new Size(25, 13);
            label1.TabIndex = 4;
            label1.Text = "Log";
            // 
            // label2
            // 
            label2.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            label2.AutoSize = true;
            label2.Location = new Point(557, 306);
            label2.Name = "label2";
            label2.Size = new Size(48, 13);
            label2.TabIndex = 5;
            label2.Text = "Consulta";
            // 
            // dgVendas
            // 
            dgVendas.AllowUserToAddRows = false;
            dgVendas.AllowUserToDeleteRows = false;
            dgVendas.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            dgVendas.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgVendas.EditMode = DataGridViewEditMode.EditProgrammatically;
            dgVendas.Location = new Point(12, 43);
            dgVendas.Name = "dgVendas";
            dgVendas.ReadOnly = true;
            dgVendas.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dgVendas.Size = new Size(539, 168);
            dgVendas.TabIndex = 6;
            dgVendas.CellDoubleClick += new DataGridViewCellEventHandler(dgVendas_CellDoubleClick);
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new Point(12, 18);
            label4.Name = "label4";
            label4.Size = new Size(105, 13);
            label4.TabIndex = 8;
            label4.Text = "Periodo das Vendas:";
            // 
            // btnEnviaXMLEmail
            // 
            btnEnviaXMLEmail.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            btnEnviaXMLEmail.Location = new Point(557, 43);
            btnEnviaXMLEmail.Name = "btnEnviaXMLEmail";
            btnEnviaXMLEmail.Size = new Size(121, 41);
            btnEnviaXMLEmail.TabIndex = 11;
            btnEnviaXMLEmail.Text = "Envio E-mail";
            btnEnviaXMLEmail.UseVisualStyleBackColor = true;
            btnEnviaXMLEmail.Click += new EventHandler(btnEnviaXMLEmail_Click);
            // 
            // btnExportarXML
            // 
            btnExportarXML.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            btnExportarXML.Location = new Point(557, 90);
            btnExportarXML.Name = "btnExportarXML";
            btnExportarXML.Size = new Size(121, 41);
            btnExportarXML.TabIndex = 12;
            btnExportarXML.Text = "Exportar XML";
            btnExportarXML.UseVisualStyleBackColor = true;
            btnExportarXML.Click += new EventHandler(btnExportarXML_Click);
            // 
            // DataInicial
            // 
            DataInicial.Format = DateTimePickerFormat.Short;
            DataInicial.Location = new Point(156, 12);
            DataInicial.Name = "DataInicial";
            DataInicial.Size = new Size(95, 20);
            DataInicial.TabIndex = 13;
            // 
            // DataFinal
            // 
            DataFinal.Format = DateTimePickerFormat.Short;
            DataFinal.Location = new Point(313, 12);
            DataFinal.Name = "DataFinal";
            DataFinal.Size = new Size(95, 20);
            DataFinal.TabIndex = 14;
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new Point(276, 18);
            label5.Name = "label5";
            label5.Size = new Size(13, 13);
            label5.TabIndex = 15;
            label5.Text = "a";
            // 
            // btnLocalizar
            // 
            btnLocalizar.Location = new Point(446, 12);
            btnLocalizar.Name = "btnLocalizar";
            btnLocalizar.Size = new Size(105, 21);
            btnLocalizar.TabIndex = 16;
            btnLocalizar.Text = "Localizar";
            btnLocalizar.UseVisualStyleBackColor = true;
            btnLocalizar.Click += new EventHandler(btnLocalizar_Click);
            // 
            // lblAutorizadas
            // 
            lblAutorizadas.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            lblAutorizadas.BackColor = Color.FromArgb(((Int32)(((Byte)(128)))), ((Int32)(((Byte)(255)))), ((Int32)(((Byte)(128)))));
            lblAutorizadas.BorderStyle = BorderStyle.FixedSingle;
            lblAutorizadas.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((Byte)(0)));
            lblAutorizadas.Location = new Point(12, 217);
            lblAutorizadas.Name = "lblAutorizadas";
            lblAutorizadas.Size = new Size(150, 24);
            lblAutorizadas.TabIndex = 17;
            lblAutorizadas.Text = "Autorizadas : ";
            lblAutorizadas.TextAlign = ContentAlignment.MiddleCenter;
            lblAutorizadas.Click += new EventHandler(lblAutorizadas_Click);
            // 
            // lblCanceladas
            // 
            lblCanceladas.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            lblCanceladas.BackColor = Color.FromArgb(((Int32)(((Byte)(255)))), ((Int32)(((Byte)(255)))), ((Int32)(((Byte)(128)))));
            lblCanceladas.BorderStyle = BorderStyle.FixedSingle;
            lblCanceladas.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((Byte)(0)));
            lblCanceladas.Location = new Point(179, 217);
            lblCanceladas.Name = "lblCanceladas";
            lblCanceladas.Size = new Size(150, 24);
            lblCanceladas.TabIndex = 20;
            lblCanceladas.Text = "Canceladas : ";
            lblCanceladas.TextAlign = ContentAlignment.MiddleCenter;
            lblCanceladas.Click += new EventHandler(lblCanceladas_Click);
            // 
            // openFileDialog1
            // 
            openFileDialog1.FileName = "openFileDialog1";
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(rbPDV5);
            groupBox1.Controls.Add(rbPDV4);
            groupBox1.Controls.Add(rbPDV3);
            groupBox1.Controls.Add(rbPDV2);
            groupBox1.Controls.Add(rbPDV1);
            groupBox1.Location = new Point(778, 189);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(118, 70);
            groupBox1.TabIndex = 27;
            groupBox1.TabStop = false;
            groupBox1.Text = "PDV";
            groupBox1.Enter += new EventHandler(groupBox1_Enter);
            // 
            // rbPDV5
            // 
            rbPDV5.AutoSize = true;
            rbPDV5.Location = new Point(43, 42);
            rbPDV5.Name = "rbPDV5";
            rbPDV5.Size = new Size(31, 17);
            rbPDV5.TabIndex = 4;
            rbPDV5.TabStop = true;
            rbPDV5.Text = "5";
            rbPDV5.UseVisualStyleBackColor = true;
            rbPDV5.CheckedChanged += new EventHandler(rbPDV1_CheckedChanged);
            rbPDV5.Visible = false;
            // 
            // rbPDV4
            // 
            rbPDV4.AutoSize = true;
            rbPDV4.Location = new Point(6, 42);
            rbPDV4.Name = "rbPDV4";
            rbPDV4.Size = new Size(31, 17);
            rbPDV4.TabIndex = 3;
            rbPDV4.TabStop = true;
            rbPDV4.Text = "4";
            rbPDV4.UseVisualStyleBackColor = true;
            rbPDV4.CheckedChanged += new EventHandler(rbPDV1_CheckedChanged);
            rbPDV4.Visible = false;
            // 
            // rbPDV3
            // 
            rbPDV3.AutoSize = true;
            rbPDV3.Location = new Point(80, 19);
            rbPDV3.Name = "rbPDV3";
            rbPDV3.Size = new Size(31, 17);
            rbPDV3.TabIndex = 2;
            rbPDV3.TabStop = true;
            rbPDV3.Text = "3";
            rbPDV3.UseVisualStyleBackColor = true;
            rbPDV3.CheckedChanged += new EventHandler(rbPDV1_CheckedChanged);
            rbPDV3.Visible = false;
            // 
            // rbPDV2
            // 
            rbPDV2.AutoSize = true;
            rbPDV2.Location = new Point(43, 19);
            rbPDV2.Name = "rbPDV2";
            rbPDV2.Size = new Size(31, 17);
            rbPDV2.TabIndex = 1;
            rbPDV2.TabStop = true;
            rbPDV2.Text = "2";
            rbPDV2.UseVisualStyleBackColor = true;
            rbPDV2.CheckedChanged += new EventHandler(rbPDV1_CheckedChanged);
            rbPDV2.Visible = false;
            // 
            // rbPDV1
            // 
            rbPDV1.AutoSize = true;
            rbPDV1.Checked = true;
            rbPDV1.Location = new Point(6, 19);
            rbPDV1.Name = "rbPDV1";
            rbPDV1.Size = new Size(31, 17);
            rbPDV1.TabIndex = 0;
            rbPDV1.TabStop = true;
            rbPDV1.Text = "1";
            rbPDV1.UseVisualStyleBackColor = true;
            rbPDV1.CheckedChanged += new EventHandler(rbPDV1_CheckedChanged);
            // 
            // lblDesbloquear
            // 
            lblDesbloquear.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            lblDesbloquear.BackColor = Color.Tomato;
            lblDesbloquear.BorderStyle = BorderStyle.FixedSingle;
            lblDesbloquear.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((Byte)(0)));
            lblDesbloquear.Location = new Point(401, 217);
            lblDesbloquear.Name = "lblDesbloquear";
            lblDesbloquear.Size = new Size(150, 24);
            lblDesbloquear.TabIndex = 29;
            lblDesbloquear.Text = "Desbloquear CFe";
            lblDesbloquear.TextAlign = ContentAlignment.MiddleCenter;
            lblDesbloquear.Click += new EventHandler(lblDesbloquear_Click);
            // 
            // checkBox1
            // 
            checkBox1.AutoSize = true;
            checkBox1.Location = new Point(560, 216);
            checkBox1.Name = "checkBox1";
            checkBox1.Size = new Size(120, 17);
            checkBox1.TabIndex = 30;
            checkBox1.Text = "Mostrar Bloqueados";
            checkBox1.UseVisualStyleBackColor = true;
            checkBox1.Click += new EventHandler(checkBox1_Click);
            // 
            // webBrowser1
            // 
            webBrowser1.Location = new Point(557, 239);
            webBrowser1.MinimumSize = new Size(20, 20);
            webBrowser1.Name = "webBrowser1";
            webBrowser1.Size = new Size(121, 63);
            webBrowser1.TabIndex = 31;
            webBrowser1.Visible = false;
            // 
            // button3
            // 
            button3.Location = new Point(557, 11);
            button3.Name = "button3";
            button3.Size = new Size(121, 23);
            button3.TabIndex = 32;
            button3.Text = "chaveLiberacao";
            button3.UseVisualStyleBackColor = true;
            button3.Visible = false;
            button3.Click += new EventHandler(button3_Click);
            // 
            // CommunicationsDisplay
            // 
            CommunicationsDisplay.Location = new Point(12, 341);
            CommunicationsDisplay.MinimumSize = new Size(20, 20);
            CommunicationsDisplay.Name = "CommunicationsDisplay";
            CommunicationsDisplay.Size = new Size(539, 69);
            CommunicationsDisplay.TabIndex = 40;
            // 
            // listView1
            // 
            listView1.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            listView1.Columns.AddRange(new ColumnHeader[] { ClientIP, Computer, Version, ConnectionID, ClientName, PingTime });
            listView1.Location = new Point(716, 143);
            listView1.Name = "listView1";
            listView1.ShowItemToolTips = true;
            listView1.Size = new Size(893, 139);
            listView1.TabIndex = 68;
            listView1.UseCompatibleStateImageBehavior = false;
            listView1.View = View.Details;
            // 
            // ClientIP
            // 
            ClientIP.Text = "Client IP";
            ClientIP.Width = 136;

            // 
            // Computer
            // 
            Computer.Text = "Computer";
            Computer.Width = 120;

            // 
            // Version
            // 
            Version.Text = "Version";
            Version.Width = 179;

            // 
            // ConnectionID
            // 
            ConnectionID.Text = "ClientID";
            ConnectionID.Width = 70;

            // 
            // ClientName
            // 
            ClientName.Text = "Name";
            ClientName.Width = 127;

            //
            //PingTime
            //
            PingTime.Text = "Ping Time";
            PingTime.Width = 164;

            // 
            // comboBox1
            // 
            comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBox1.FormattingEnabled = true;
            comboBox1.Location = new Point(602, 160);
            comboBox1.Name = "comboBox1";
            comboBox1.Size = new Size(76, 21);
            comboBox1.TabIndex = 69;
            comboBox1.SelectedIndexChanged += new EventHandler(comboBox1_SelectedIndexChanged);
            comboBox1.SelectedValueChanged += new EventHandler(comboBox1_SelectedValueChanged);
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new Point(567, 163);
            label3.Name = "label3";
            label3.Size = new Size(29, 13);
            label3.TabIndex = 70;
            label3.Text = "PDV";
            // 
            // Gerenciador
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(694, 424);
            Controls.Add(label3);
            Controls.Add(groupBox1);
            Controls.Add(comboBox1);
            Controls.Add(textBox2);
            Controls.Add(CommunicationsDisplay);
            Controls.Add(listView1);
            Controls.Add(button3);
            Controls.Add(webBrowser1);
            Controls.Add(checkBox1);
            Controls.Add(lblDesbloquear);
            Controls.Add(lblCanceladas);
            Controls.Add(lblAutorizadas);
            Controls.Add(btnLocalizar);
            Controls.Add(label5);
            Controls.Add(DataFinal);
            Controls.Add(DataInicial);
            Controls.Add(btnExportarXML);
            Controls.Add(btnEnviaXMLEmail);
            Controls.Add(label4);
            Controls.Add(dgVendas);
            Controls.Add(label2);
            Controls.Add(label1);
            Controls.Add(button2);
            Controls.Add(button1);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Name = "Gerenciador";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Gerenciador S@T";
            Load += new EventHandler(Form1_Load);
            ((System.ComponentModel.ISupportInitialize)dgVendas).EndInit();
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();

        }
        #endregion
    }
}
