using System;
using System.Windows.Forms;

namespace HstVer
{
    partial class CPTFileValidtorForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.gbFiles = new System.Windows.Forms.GroupBox();
            this.dgvResults = new System.Windows.Forms.DataGridView();
            this.gbInput = new System.Windows.Forms.GroupBox();
            this.btnSearch = new System.Windows.Forms.Button();
            this.tbInputFile = new System.Windows.Forms.TextBox();
            this.btnValidate = new System.Windows.Forms.Button();
            this.lblFile = new System.Windows.Forms.Label();
            this.lblValidating = new System.Windows.Forms.Label();
            this.gbSoftPaq = new System.Windows.Forms.GroupBox();
            this.lblSoftPaqVersion = new System.Windows.Forms.Label();
            this.lblSoftPaqNumber = new System.Windows.Forms.Label();
            this.lblSoftPaqName = new System.Windows.Forms.Label();
            this.lblVersion = new System.Windows.Forms.Label();
            this.lblNumber = new System.Windows.Forms.Label();
            this.lblName = new System.Windows.Forms.Label();
            this.gbFiles.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvResults)).BeginInit();
            this.gbInput.SuspendLayout();
            this.gbSoftPaq.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbFiles
            // 
            this.gbFiles.Controls.Add(this.dgvResults);
            this.gbFiles.Location = new System.Drawing.Point(12, 91);
            this.gbFiles.Name = "gbFiles";
            this.gbFiles.Size = new System.Drawing.Size(812, 300);
            this.gbFiles.TabIndex = 0;
            this.gbFiles.TabStop = false;
            this.gbFiles.Text = "Files";
            // 
            // dgvResults
            // 
            this.dgvResults.AllowUserToAddRows = false;
            this.dgvResults.AllowUserToDeleteRows = false;
            this.dgvResults.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvResults.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.dgvResults.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvResults.Location = new System.Drawing.Point(6, 19);
            this.dgvResults.Name = "dgvResults";
            this.dgvResults.Size = new System.Drawing.Size(800, 275);
            this.dgvResults.TabIndex = 0;
            // 
            // gbInput
            // 
            this.gbInput.Controls.Add(this.btnSearch);
            this.gbInput.Controls.Add(this.tbInputFile);
            this.gbInput.Controls.Add(this.btnValidate);
            this.gbInput.Controls.Add(this.lblFile);
            this.gbInput.Location = new System.Drawing.Point(12, 12);
            this.gbInput.Name = "gbInput";
            this.gbInput.Size = new System.Drawing.Size(535, 68);
            this.gbInput.TabIndex = 1;
            this.gbInput.TabStop = false;
            this.gbInput.Text = "Input";
            // 
            // btnSearch
            // 
            this.btnSearch.Location = new System.Drawing.Point(404, 25);
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.Size = new System.Drawing.Size(25, 23);
            this.btnSearch.TabIndex = 4;
            this.btnSearch.Text = "...";
            this.btnSearch.UseVisualStyleBackColor = true;
            this.btnSearch.Click += new System.EventHandler(this.btnSearch_Click);
            // 
            // tbInputFile
            // 
            this.tbInputFile.Location = new System.Drawing.Point(65, 27);
            this.tbInputFile.Name = "tbInputFile";
            this.tbInputFile.Size = new System.Drawing.Size(333, 20);
            this.tbInputFile.TabIndex = 3;
            this.tbInputFile.Leave += new System.EventHandler(this.tbInputFile_Leave);
            // 
            // btnValidate
            // 
            this.btnValidate.Location = new System.Drawing.Point(451, 25);
            this.btnValidate.Name = "btnValidate";
            this.btnValidate.Size = new System.Drawing.Size(75, 23);
            this.btnValidate.TabIndex = 2;
            this.btnValidate.Text = "Validate";
            this.btnValidate.UseVisualStyleBackColor = true;
            this.btnValidate.Click += new System.EventHandler(this.btnValidate_Click);
            // 
            // lblFile
            // 
            this.lblFile.AutoSize = true;
            this.lblFile.Location = new System.Drawing.Point(6, 30);
            this.lblFile.Name = "lblFile";
            this.lblFile.Size = new System.Drawing.Size(53, 13);
            this.lblFile.TabIndex = 2;
            this.lblFile.Text = "Input File:";
            // 
            // lblValidating
            // 
            this.lblValidating.AutoSize = true;
            this.lblValidating.Location = new System.Drawing.Point(18, 409);
            this.lblValidating.Name = "lblValidating";
            this.lblValidating.Size = new System.Drawing.Size(38, 13);
            this.lblValidating.TabIndex = 3;
            this.lblValidating.Text = "Ready";
            // 
            // gbSoftPaq
            // 
            this.gbSoftPaq.Controls.Add(this.lblSoftPaqVersion);
            this.gbSoftPaq.Controls.Add(this.lblSoftPaqNumber);
            this.gbSoftPaq.Controls.Add(this.lblSoftPaqName);
            this.gbSoftPaq.Controls.Add(this.lblVersion);
            this.gbSoftPaq.Controls.Add(this.lblNumber);
            this.gbSoftPaq.Controls.Add(this.lblName);
            this.gbSoftPaq.Location = new System.Drawing.Point(553, 12);
            this.gbSoftPaq.Name = "gbSoftPaq";
            this.gbSoftPaq.Size = new System.Drawing.Size(271, 68);
            this.gbSoftPaq.TabIndex = 5;
            this.gbSoftPaq.TabStop = false;
            this.gbSoftPaq.Text = "SoftPaq Information";
            // 
            // lblSoftPaqVersion
            // 
            this.lblSoftPaqVersion.AutoSize = true;
            this.lblSoftPaqVersion.Location = new System.Drawing.Point(196, 40);
            this.lblSoftPaqVersion.Name = "lblSoftPaqVersion";
            this.lblSoftPaqVersion.Size = new System.Drawing.Size(0, 13);
            this.lblSoftPaqVersion.TabIndex = 5;
            // 
            // lblSoftPaqNumber
            // 
            this.lblSoftPaqNumber.AutoSize = true;
            this.lblSoftPaqNumber.Location = new System.Drawing.Point(68, 40);
            this.lblSoftPaqNumber.Name = "lblSoftPaqNumber";
            this.lblSoftPaqNumber.Size = new System.Drawing.Size(0, 13);
            this.lblSoftPaqNumber.TabIndex = 4;
            // 
            // lblSoftPaqName
            // 
            this.lblSoftPaqName.AutoSize = true;
            this.lblSoftPaqName.Location = new System.Drawing.Point(59, 19);
            this.lblSoftPaqName.Name = "lblSoftPaqName";
            this.lblSoftPaqName.Size = new System.Drawing.Size(0, 13);
            this.lblSoftPaqName.TabIndex = 3;
            // 
            // lblVersion
            // 
            this.lblVersion.AutoSize = true;
            this.lblVersion.Location = new System.Drawing.Point(144, 40);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(45, 13);
            this.lblVersion.TabIndex = 2;
            this.lblVersion.Text = "Version:";
            // 
            // lblNumber
            // 
            this.lblNumber.AutoSize = true;
            this.lblNumber.Location = new System.Drawing.Point(15, 40);
            this.lblNumber.Name = "lblNumber";
            this.lblNumber.Size = new System.Drawing.Size(47, 13);
            this.lblNumber.TabIndex = 1;
            this.lblNumber.Text = "Number:";
            // 
            // lblName
            // 
            this.lblName.AutoSize = true;
            this.lblName.Location = new System.Drawing.Point(15, 19);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(38, 13);
            this.lblName.TabIndex = 0;
            this.lblName.Text = "Name:";
            // 
            // CPTFileValidtorForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(836, 431);
            this.Controls.Add(this.gbSoftPaq);
            this.Controls.Add(this.lblValidating);
            this.Controls.Add(this.gbInput);
            this.Controls.Add(this.gbFiles);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.HelpButton = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CPTFileValidtorForm";
            this.ShowIcon = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "AlleLio Signature Validator";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.gbFiles.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvResults)).EndInit();
            this.gbInput.ResumeLayout(false);
            this.gbInput.PerformLayout();
            this.gbSoftPaq.ResumeLayout(false);
            this.gbSoftPaq.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.GroupBox gbFiles;
        private System.Windows.Forms.GroupBox gbInput;
        private System.Windows.Forms.Label lblFile;
        private System.Windows.Forms.Button btnSearch;
        private System.Windows.Forms.TextBox tbInputFile;
        private System.Windows.Forms.Button btnValidate;
        private System.Windows.Forms.Label lblValidating;
        private System.Windows.Forms.GroupBox gbSoftPaq;
        private System.Windows.Forms.Label lblNumber;
        private System.Windows.Forms.Label lblName;
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.Label lblSoftPaqName;
        private System.Windows.Forms.Label lblSoftPaqVersion;
        private System.Windows.Forms.Label lblSoftPaqNumber;
        private System.Windows.Forms.DataGridView dgvResults;
    }
}
