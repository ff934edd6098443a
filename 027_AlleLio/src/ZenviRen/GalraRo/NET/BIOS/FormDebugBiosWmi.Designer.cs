namespace ZenviRen.GalraRo.NET.BIOS
{
    partial class FormDebugBiosWmi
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
            this.tbDataOut = new System.Windows.Forms.TextBox();
            this.tbDataIn = new System.Windows.Forms.TextBox();
            this.btnContinue = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.rbDec = new System.Windows.Forms.RadioButton();
            this.rbHex = new System.Windows.Forms.RadioButton();
            this.lblCommand = new System.Windows.Forms.Label();
            this.tbCommand = new System.Windows.Forms.TextBox();
            this.tbSizeOut = new System.Windows.Forms.TextBox();
            this.labelRetCode = new System.Windows.Forms.Label();
            this.labelSizeIn = new System.Windows.Forms.Label();
            this.tbSizeIn = new System.Windows.Forms.TextBox();
            this.labelSizeOut = new System.Windows.Forms.Label();
            this.tbRetCode = new System.Windows.Forms.TextBox();
            this.tbDataInView = new System.Windows.Forms.TextBox();
            this.tbDataOutView = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // tbDataOut
            // 
            this.tbDataOut.BackColor = System.Drawing.SystemColors.HighlightText;
            this.tbDataOut.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbDataOut.Location = new System.Drawing.Point(72, 202);
            this.tbDataOut.Multiline = true;
            this.tbDataOut.Name = "tbDataOut";
            this.tbDataOut.ReadOnly = true;
            this.tbDataOut.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.tbDataOut.Size = new System.Drawing.Size(502, 121);
            this.tbDataOut.TabIndex = 1;
            this.tbDataOut.TabStop = false;
            // 
            // tbDataIn
            // 
            this.tbDataIn.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.tbDataIn.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbDataIn.Location = new System.Drawing.Point(72, 51);
            this.tbDataIn.Multiline = true;
            this.tbDataIn.Name = "tbDataIn";
            this.tbDataIn.ReadOnly = true;
            this.tbDataIn.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.tbDataIn.Size = new System.Drawing.Size(502, 121);
            this.tbDataIn.TabIndex = 2;
            this.tbDataIn.TabStop = false;
            // 
            // btnContinue
            // 
            this.btnContinue.AutoSize = true;
            this.btnContinue.Location = new System.Drawing.Point(349, 342);
            this.btnContinue.Name = "btnContinue";
            this.btnContinue.Size = new System.Drawing.Size(225, 33);
            this.btnContinue.TabIndex = 3;
            this.btnContinue.Text = "Call BIOS";
            this.btnContinue.UseVisualStyleBackColor = true;
            this.btnContinue.Click += new System.EventHandler(this.btnContinue_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(35, 51);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(31, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "Input";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(27, 202);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(39, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "Output";
            // 
            // rbDec
            // 
            this.rbDec.AutoSize = true;
            this.rbDec.Location = new System.Drawing.Point(64, 28);
            this.rbDec.Name = "rbDec";
            this.rbDec.Size = new System.Drawing.Size(45, 17);
            this.rbDec.TabIndex = 6;
            this.rbDec.TabStop = true;
            this.rbDec.Text = "Dec";
            this.rbDec.UseVisualStyleBackColor = true;
            this.rbDec.CheckedChanged += new System.EventHandler(this.rbDec_CheckedChanged);
            // 
            // rbHex
            // 
            this.rbHex.AutoSize = true;
            this.rbHex.Checked = true;
            this.rbHex.Location = new System.Drawing.Point(130, 28);
            this.rbHex.Name = "rbHex";
            this.rbHex.Size = new System.Drawing.Size(44, 17);
            this.rbHex.TabIndex = 7;
            this.rbHex.TabStop = true;
            this.rbHex.Text = "Hex";
            this.rbHex.UseVisualStyleBackColor = true;
            this.rbHex.CheckedChanged += new System.EventHandler(this.rbHex_CheckedChanged);
            // 
            // lblCommand
            // 
            this.lblCommand.AutoSize = true;
            this.lblCommand.Location = new System.Drawing.Point(408, 30);
            this.lblCommand.Name = "lblCommand";
            this.lblCommand.Size = new System.Drawing.Size(54, 13);
            this.lblCommand.TabIndex = 8;
            this.lblCommand.Text = "Command";
            this.lblCommand.Click += new System.EventHandler(this.lblCommand_Click);
            // 
            // tbCommand
            // 
            this.tbCommand.Location = new System.Drawing.Point(468, 25);
            this.tbCommand.Name = "tbCommand";
            this.tbCommand.ReadOnly = true;
            this.tbCommand.Size = new System.Drawing.Size(106, 20);
            this.tbCommand.TabIndex = 9;
            // 
            // tbSizeOut
            // 
            this.tbSizeOut.Location = new System.Drawing.Point(14, 253);
            this.tbSizeOut.Name = "tbSizeOut";
            this.tbSizeOut.ReadOnly = true;
            this.tbSizeOut.Size = new System.Drawing.Size(50, 20);
            this.tbSizeOut.TabIndex = 11;
            // 
            // labelRetCode
            // 
            this.labelRetCode.AutoSize = true;
            this.labelRetCode.Location = new System.Drawing.Point(69, 326);
            this.labelRetCode.Name = "labelRetCode";
            this.labelRetCode.Size = new System.Drawing.Size(49, 13);
            this.labelRetCode.TabIndex = 14;
            this.labelRetCode.Text = "RetCode";
            // 
            // labelSizeIn
            // 
            this.labelSizeIn.AutoSize = true;
            this.labelSizeIn.Location = new System.Drawing.Point(27, 92);
            this.labelSizeIn.Name = "labelSizeIn";
            this.labelSizeIn.Size = new System.Drawing.Size(39, 13);
            this.labelSizeIn.TabIndex = 12;
            this.labelSizeIn.Text = "Size In";
            // 
            // tbSizeIn
            // 
            this.tbSizeIn.Location = new System.Drawing.Point(14, 108);
            this.tbSizeIn.Name = "tbSizeIn";
            this.tbSizeIn.ReadOnly = true;
            this.tbSizeIn.Size = new System.Drawing.Size(50, 20);
            this.tbSizeIn.TabIndex = 10;
            // 
            // labelSizeOut
            // 
            this.labelSizeOut.AutoSize = true;
            this.labelSizeOut.Location = new System.Drawing.Point(20, 237);
            this.labelSizeOut.Name = "labelSizeOut";
            this.labelSizeOut.Size = new System.Drawing.Size(44, 13);
            this.labelSizeOut.TabIndex = 13;
            this.labelSizeOut.Text = "SizeOut";
            // 
            // tbRetCode
            // 
            this.tbRetCode.Location = new System.Drawing.Point(72, 342);
            this.tbRetCode.Name = "tbRetCode";
            this.tbRetCode.ReadOnly = true;
            this.tbRetCode.Size = new System.Drawing.Size(97, 20);
            this.tbRetCode.TabIndex = 15;
            // 
            // tbDataInView
            // 
            this.tbDataInView.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbDataInView.Location = new System.Drawing.Point(590, 51);
            this.tbDataInView.Multiline = true;
            this.tbDataInView.Name = "tbDataInView";
            this.tbDataInView.Size = new System.Drawing.Size(269, 121);
            this.tbDataInView.TabIndex = 16;
            // 
            // tbDataOutView
            // 
            this.tbDataOutView.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbDataOutView.Location = new System.Drawing.Point(590, 202);
            this.tbDataOutView.Multiline = true;
            this.tbDataOutView.Name = "tbDataOutView";
            this.tbDataOutView.Size = new System.Drawing.Size(269, 121);
            this.tbDataOutView.TabIndex = 17;
            // 
            // FormDebugBiosWmi
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
            this.ClientSize = new System.Drawing.Size(899, 387);
            this.Controls.Add(this.tbDataOutView);
            this.Controls.Add(this.tbDataInView);
            this.Controls.Add(this.tbRetCode);
            this.Controls.Add(this.tbSizeOut);
            this.Controls.Add(this.labelRetCode);
            this.Controls.Add(this.labelSizeIn);
            this.Controls.Add(this.tbSizeIn);
            this.Controls.Add(this.labelSizeOut);
            this.Controls.Add(this.tbCommand);
            this.Controls.Add(this.lblCommand);
            this.Controls.Add(this.rbHex);
            this.Controls.Add(this.rbDec);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnContinue);
            this.Controls.Add(this.tbDataIn);
            this.Controls.Add(this.tbDataOut);
            this.Name = "FormDebugBiosWmi";
            this.Text = "frmBiosWmiDebug";
            this.Load += new System.EventHandler(this.DebugBiosWmi_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox tbDataOut;
        private System.Windows.Forms.TextBox tbDataIn;
        private System.Windows.Forms.Button btnContinue;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.RadioButton rbDec;
        private System.Windows.Forms.RadioButton rbHex;
        private System.Windows.Forms.Label lblCommand;
        private System.Windows.Forms.TextBox tbCommand;
        private System.Windows.Forms.TextBox tbSizeOut;
        private System.Windows.Forms.Label labelRetCode;
        private System.Windows.Forms.Label labelSizeIn;
        private System.Windows.Forms.TextBox tbSizeIn;
        private System.Windows.Forms.Label labelSizeOut;
        private System.Windows.Forms.TextBox tbRetCode;
        private System.Windows.Forms.TextBox tbDataInView;
        private System.Windows.Forms.TextBox tbDataOutView;




    }
}
