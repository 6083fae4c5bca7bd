/*
 * A WinForms user control lays out a title, a seven-column details list and a two-button row in a
 * one-column table, and collects installation entries from an engine worker. The constructor
 * builds the controls, stores the worker and then calls LoadData. FillInstallations asks the
 * worker for one text block, splits it into lines and turns each line into a pair added to
 * m_installations.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using App.Popup;
using Common;

namespace Talvotra.Ape.Editor.Zoo
{
    public partial class PythonControl : UserControl
    {
        private System.ComponentModel.IContainer components;
        private TableLayoutPanel tableLayoutPanel;
        private Label titleLabel;
        private Panel buttonsPanel;
        private Button secondButton;
        private Button firstButton;
        private ListView listView;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private ColumnHeader columnHeader4;
        private ColumnHeader columnHeader5;
        private ColumnHeader columnHeader6;
        private ColumnHeader columnHeader7;

        /// <summary>
        /// FillInstallations appends to this list without clearing it, so calling it twice would
        /// duplicate entries.
        /// </summary>
        private List<StringPair> m_installations = new List<StringPair>();
        private List<EngineRecord> m_modules = new List<EngineRecord>();
        private IZooEngineWorker m_zooEngineWorker;

        public PythonControl(IZooEngineWorker zooEngineWorker)
        {
            InitializeComponent();
            this.m_zooEngineWorker = zooEngineWorker;

            // Runs after the worker field is assigned.
            LoadData();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ListViewItem sampleItem = new ListViewItem(new string[] {
                StringTable.DecodeAt3098Len6(),
                StringTable.DecodeAt8224Len6(),
                StringTable.DecodeAt8164Len6(),
                StringTable.DecodeAt1772Len6(),
                ""}, -1);
            this.tableLayoutPanel = new TableLayoutPanel();
            this.titleLabel = new Label();
            this.buttonsPanel = new Panel();
            this.secondButton = new Button();
            this.firstButton = new Button();
            this.listView = new ListView();
            this.columnHeader1 = new ColumnHeader();
            this.columnHeader2 = new ColumnHeader();
            this.columnHeader3 = new ColumnHeader();
            this.columnHeader4 = new ColumnHeader();
            this.columnHeader5 = new ColumnHeader();
            this.columnHeader6 = new ColumnHeader();
            this.columnHeader7 = new ColumnHeader();
            this.tableLayoutPanel.SuspendLayout();
            this.buttonsPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel
            // 
            this.tableLayoutPanel.ColumnCount = 1;
            this.tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel.Controls.Add(this.titleLabel, 0, 0);
            this.tableLayoutPanel.Controls.Add(this.buttonsPanel, 0, 2);
            this.tableLayoutPanel.Controls.Add(this.listView, 0, 1);
            this.tableLayoutPanel.Dock = DockStyle.Fill;
            this.tableLayoutPanel.Location = new Point(0, 0);
            this.tableLayoutPanel.Name = StringTable.DecodeAt7860Len34();
            this.tableLayoutPanel.RowCount = 6;
            this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            this.tableLayoutPanel.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel.Size = new Size(820, 710);
            this.tableLayoutPanel.TabIndex = 0;
            // 
            // titleLabel
            // 
            this.titleLabel.AutoSize = true;
            this.titleLabel.Location = new Point(3, 0);
            this.titleLabel.Name = StringTable.ReadSegment7494Len12();
            this.titleLabel.Size = new Size(112, 15);
            this.titleLabel.TabIndex = 1;
            this.titleLabel.Text = StringTable.DecodeAt7380Len40();
            // 
            // buttonsPanel
            // 
            this.buttonsPanel.Controls.Add(this.secondButton);
            this.buttonsPanel.Controls.Add(this.firstButton);
            this.buttonsPanel.Dock = DockStyle.Fill;
            this.buttonsPanel.Location = new Point(3, 338);
            this.buttonsPanel.Name = StringTable.DecodeAt6956Len12();
            this.buttonsPanel.Size = new Size(814, 24);
            this.buttonsPanel.TabIndex = 2;
            // 
            // secondButton
            // 
            this.secondButton.Location = new Point(90, 0);
            this.secondButton.Name = StringTable.DecodeAt6848Len14();
            this.secondButton.Size = new Size(75, 23);
            this.secondButton.TabIndex = 1;
            this.secondButton.Text = StringTable.DecodeAt106Len18();
            this.secondButton.UseVisualStyleBackColor = true;
            // 
            // firstButton
            // 
            this.firstButton.Location = new Point(0, 0);
            this.firstButton.Name = StringTable.DecodeAt19016Len14();
            this.firstButton.Size = new Size(75, 23);
            this.firstButton.TabIndex = 0;
            this.firstButton.Text = StringTable.DecodeAt6308Len20();
            this.firstButton.UseVisualStyleBackColor = true;
            // 
            // listView
            // 
            this.listView.Columns.AddRange(new ColumnHeader[] {
                this.columnHeader1,
                this.columnHeader2,
                this.columnHeader3,
                this.columnHeader4,
                this.columnHeader5,
                this.columnHeader6,
                this.columnHeader7});
            this.listView.Dock = DockStyle.Fill;
            this.listView.FullRowSelect = true;
            this.listView.GridLines = true;
            this.listView.Items.AddRange(new ListViewItem[] { sampleItem });
            this.listView.Location = new Point(3, 23);
            this.listView.MultiSelect = false;
            this.listView.Name = StringTable.DecodeAt6002Len30();
            this.listView.ShowGroups = false;
            this.listView.Size = new Size(814, 309);
            this.listView.TabIndex = 3;
            this.listView.UseCompatibleStateImageBehavior = false;
            this.listView.View = View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = StringTable.DecodeAt510Len8();
            this.columnHeader1.Width = 133;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = StringTable.DecodeAt24260Len18();
            this.columnHeader2.Width = 203;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = StringTable.DecodeAt5304Len18();
            this.columnHeader3.Width = 155;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = StringTable.DecodeAt5166Len18();
            this.columnHeader4.Width = 81;
            // 
            // columnHeader5
            // 
            this.columnHeader5.Text = StringTable.DecodeAt4968Len16();
            this.columnHeader5.Width = 69;
            // 
            // columnHeader6
            // 
            this.columnHeader6.Text = StringTable.DecodeAt17220Len16();
            this.columnHeader6.Width = 65;
            // 
            // columnHeader7
            // 
            this.columnHeader7.Text = StringTable.DecodeAt4544Len28();
            this.columnHeader7.Width = 102;
            // 
            // PythonControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel);
            this.Name = StringTable.DecodeAt4266Len26();
            this.Size = new Size(820, 710);
            this.tableLayoutPanel.ResumeLayout(false);
            this.tableLayoutPanel.PerformLayout();
            this.buttonsPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private void FillInstallations()
        {
            string installationsInfo = this.m_zooEngineWorker.GetPythonInstallations();
            foreach (var installationInfo in installationsInfo.Split('\n'))
            {
                // The count of 2 splits only at the first '|', so "a|b|c" gives First "a" and
                // Second "b|c".
                var fields = installationInfo.Split(new char[] { '|' }, 2,
                    StringSplitOptions.RemoveEmptyEntries);
                // A line with no '|' gives one field and is skipped.
                if (fields.Length == 2)
                {
                    m_installations.Add(new StringPair()
                    {
                        First = fields[0],
                        Second = fields[1]
                    });
                }
            }
        }
    }
}
