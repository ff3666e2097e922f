namespace ValriRen.NVR.UI.PTZ
{
    partial class FormPTZControl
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
            this.label3 = new System.Windows.Forms.Label();
            this.pictureBox_10 = new System.Windows.Forms.PictureBox();
            this.pictureBox_9 = new System.Windows.Forms.PictureBox();
            this.pictureBox_8 = new System.Windows.Forms.PictureBox();
            this.pictureBox_7 = new System.Windows.Forms.PictureBox();
            this.pictureBox_6 = new System.Windows.Forms.PictureBox();
            this.pictureBox_5 = new System.Windows.Forms.PictureBox();
            this.pictureBox_4 = new System.Windows.Forms.PictureBox();
            this.pictureBox_3 = new System.Windows.Forms.PictureBox();
            this.pictureBox_2 = new System.Windows.Forms.PictureBox();
            this.pictureBox_1 = new System.Windows.Forms.PictureBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.pictureBox_ZoomPlus = new System.Windows.Forms.PictureBox();
            this.pictureBox_ZoomMinus = new System.Windows.Forms.PictureBox();
            this.pictureBox_FocusPlus = new System.Windows.Forms.PictureBox();
            this.pictureBox_FocusMinus = new System.Windows.Forms.PictureBox();
            this.pictureBox_SW = new System.Windows.Forms.PictureBox();
            this.pictureBox_S = new System.Windows.Forms.PictureBox();
            this.pictureBox_SE = new System.Windows.Forms.PictureBox();
            this.pictureBox_NE = new System.Windows.Forms.PictureBox();
            this.pictureBox_W = new System.Windows.Forms.PictureBox();
            this.pictureBox_N = new System.Windows.Forms.PictureBox();
            this.pictureBox_NW = new System.Windows.Forms.PictureBox();
            this.pictureBox_E = new System.Windows.Forms.PictureBox();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.buttonEditPresetName = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.comboBoxSpeed = new System.Windows.Forms.ComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_10)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_9)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_8)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_7)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_6)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_ZoomPlus)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_ZoomMinus)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_FocusPlus)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_FocusMinus)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_SW)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_S)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_SE)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_NE)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_W)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_N)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_NW)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_E)).BeginInit();
            this.SuspendLayout();
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(7, 25);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(57, 13);
            this.label3.TabIndex = 68;
            this.label3.Text = "PRESETS";
            // 
            // pictureBox_10
            // 
            this.pictureBox_10.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pictureBox_10.Location = new System.Drawing.Point(122, 95);
            this.pictureBox_10.Name = "pictureBox_10";
            this.pictureBox_10.Size = new System.Drawing.Size(21, 21);
            this.pictureBox_10.TabIndex = 62;
            this.pictureBox_10.TabStop = false;
            // 
            // pictureBox_9
            // 
            this.pictureBox_9.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pictureBox_9.Location = new System.Drawing.Point(95, 95);
            this.pictureBox_9.Name = "pictureBox_9";
            this.pictureBox_9.Size = new System.Drawing.Size(21, 21);
            this.pictureBox_9.TabIndex = 61;
            this.pictureBox_9.TabStop = false;
            // 
            // pictureBox_8
            // 
            this.pictureBox_8.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pictureBox_8.Location = new System.Drawing.Point(66, 95);
            this.pictureBox_8.Name = "pictureBox_8";
            this.pictureBox_8.Size = new System.Drawing.Size(21, 21);
            this.pictureBox_8.TabIndex = 60;
            this.pictureBox_8.TabStop = false;
            // 
            // pictureBox_7
            // 
            this.pictureBox_7.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pictureBox_7.Location = new System.Drawing.Point(39, 95);
            this.pictureBox_7.Name = "pictureBox_7";
            this.pictureBox_7.Size = new System.Drawing.Size(21, 21);
            this.pictureBox_7.TabIndex = 59;
            this.pictureBox_7.TabStop = false;
            // 
            // pictureBox_6
            // 
            this.pictureBox_6.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pictureBox_6.Location = new System.Drawing.Point(11, 95);
            this.pictureBox_6.Name = "pictureBox_6";
            this.pictureBox_6.Size = new System.Drawing.Size(21, 21);
            this.pictureBox_6.TabIndex = 58;
            this.pictureBox_6.TabStop = false;
            // 
            // pictureBox_5
            // 
            this.pictureBox_5.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pictureBox_5.Location = new System.Drawing.Point(123, 68);
            this.pictureBox_5.Name = "pictureBox_5";
            this.pictureBox_5.Size = new System.Drawing.Size(21, 21);
            this.pictureBox_5.TabIndex = 57;
            this.pictureBox_5.TabStop = false;
            // 
            // pictureBox_4
            // 
            this.pictureBox_4.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pictureBox_4.Location = new System.Drawing.Point(95, 68);
            this.pictureBox_4.Name = "pictureBox_4";
            this.pictureBox_4.Size = new System.Drawing.Size(21, 21);
            this.pictureBox_4.TabIndex = 56;
            this.pictureBox_4.TabStop = false;
            // 
            // pictureBox_3
            // 
            this.pictureBox_3.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pictureBox_3.Location = new System.Drawing.Point(67, 68);
            this.pictureBox_3.Name = "pictureBox_3";
            this.pictureBox_3.Size = new System.Drawing.Size(21, 21);
            this.pictureBox_3.TabIndex = 55;
            this.pictureBox_3.TabStop = false;
            // 
            // pictureBox_2
            // 
            this.pictureBox_2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pictureBox_2.Location = new System.Drawing.Point(39, 68);
            this.pictureBox_2.Name = "pictureBox_2";
            this.pictureBox_2.Size = new System.Drawing.Size(21, 21);
            this.pictureBox_2.TabIndex = 54;
            this.pictureBox_2.TabStop = false;
            // 
            // pictureBox_1
            // 
            this.pictureBox_1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pictureBox_1.Location = new System.Drawing.Point(11, 68);
            this.pictureBox_1.Name = "pictureBox_1";
            this.pictureBox_1.Size = new System.Drawing.Size(21, 21);
            this.pictureBox_1.TabIndex = 53;
            this.pictureBox_1.TabStop = false;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(58, 128);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(39, 13);
            this.label2.TabIndex = 52;
            this.label2.Text = "ZOOM";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(56, 158);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(43, 13);
            this.label1.TabIndex = 51;
            this.label1.Text = "FOCUS";
            // 
            // pictureBox_ZoomPlus
            // 
            this.pictureBox_ZoomPlus.Location = new System.Drawing.Point(110, 122);
            this.pictureBox_ZoomPlus.Name = "pictureBox_ZoomPlus";
            this.pictureBox_ZoomPlus.Size = new System.Drawing.Size(34, 24);
            this.pictureBox_ZoomPlus.TabIndex = 50;
            this.pictureBox_ZoomPlus.TabStop = false;
            // 
            // pictureBox_ZoomMinus
            // 
            this.pictureBox_ZoomMinus.Location = new System.Drawing.Point(11, 122);
            this.pictureBox_ZoomMinus.Name = "pictureBox_ZoomMinus";
            this.pictureBox_ZoomMinus.Size = new System.Drawing.Size(34, 24);
            this.pictureBox_ZoomMinus.TabIndex = 49;
            this.pictureBox_ZoomMinus.TabStop = false;
            // 
            // pictureBox_FocusPlus
            // 
            this.pictureBox_FocusPlus.Location = new System.Drawing.Point(111, 152);
            this.pictureBox_FocusPlus.Name = "pictureBox_FocusPlus";
            this.pictureBox_FocusPlus.Size = new System.Drawing.Size(34, 24);
            this.pictureBox_FocusPlus.TabIndex = 48;
            this.pictureBox_FocusPlus.TabStop = false;
            // 
            // pictureBox_FocusMinus
            // 
            this.pictureBox_FocusMinus.Location = new System.Drawing.Point(11, 152);
            this.pictureBox_FocusMinus.Name = "pictureBox_FocusMinus";
            this.pictureBox_FocusMinus.Size = new System.Drawing.Size(34, 24);
            this.pictureBox_FocusMinus.TabIndex = 47;
            this.pictureBox_FocusMinus.TabStop = false;
            // 
            // pictureBox_SW
            // 
            this.pictureBox_SW.Location = new System.Drawing.Point(11, 288);
            this.pictureBox_SW.Name = "pictureBox_SW";
            this.pictureBox_SW.Size = new System.Drawing.Size(40, 33);
            this.pictureBox_SW.TabIndex = 39;
            this.pictureBox_SW.TabStop = false;
            // 
            // pictureBox_S
            // 
            this.pictureBox_S.Location = new System.Drawing.Point(57, 288);
            this.pictureBox_S.Name = "pictureBox_S";
            this.pictureBox_S.Size = new System.Drawing.Size(40, 33);
            this.pictureBox_S.TabIndex = 40;
            this.pictureBox_S.TabStop = false;
            // 
            // pictureBox_SE
            // 
            this.pictureBox_SE.Location = new System.Drawing.Point(105, 288);
            this.pictureBox_SE.Name = "pictureBox_SE";
            this.pictureBox_SE.Size = new System.Drawing.Size(40, 33);
            this.pictureBox_SE.TabIndex = 41;
            this.pictureBox_SE.TabStop = false;
            // 
            // pictureBox_NE
            // 
            this.pictureBox_NE.Location = new System.Drawing.Point(105, 208);
            this.pictureBox_NE.Name = "pictureBox_NE";
            this.pictureBox_NE.Size = new System.Drawing.Size(40, 33);
            this.pictureBox_NE.TabIndex = 46;
            this.pictureBox_NE.TabStop = false;
            // 
            // pictureBox_W
            // 
            this.pictureBox_W.Location = new System.Drawing.Point(11, 248);
            this.pictureBox_W.Name = "pictureBox_W";
            this.pictureBox_W.Size = new System.Drawing.Size(40, 33);
            this.pictureBox_W.TabIndex = 42;
            this.pictureBox_W.TabStop = false;
            // 
            // pictureBox_N
            // 
            this.pictureBox_N.Location = new System.Drawing.Point(57, 208);
            this.pictureBox_N.Name = "pictureBox_N";
            this.pictureBox_N.Size = new System.Drawing.Size(40, 33);
            this.pictureBox_N.TabIndex = 45;
            this.pictureBox_N.TabStop = false;
            // 
            // pictureBox_NW
            // 
            this.pictureBox_NW.Location = new System.Drawing.Point(11, 208);
            this.pictureBox_NW.Name = "pictureBox_NW";
            this.pictureBox_NW.Size = new System.Drawing.Size(40, 33);
            this.pictureBox_NW.TabIndex = 44;
            this.pictureBox_NW.TabStop = false;
            // 
            // pictureBox_E
            // 
            this.pictureBox_E.Location = new System.Drawing.Point(105, 248);
            this.pictureBox_E.Name = "pictureBox_E";
            this.pictureBox_E.Size = new System.Drawing.Size(40, 33);
            this.pictureBox_E.TabIndex = 43;
            this.pictureBox_E.TabStop = false;
            // 
            // comboBox1
            // 
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Location = new System.Drawing.Point(10, 41);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(135, 21);
            this.comboBox1.TabIndex = 69;
            // 
            // buttonEditPresetName
            // 
            this.buttonEditPresetName.Location = new System.Drawing.Point(96, 3);
            this.buttonEditPresetName.Name = "buttonEditPresetName";
            this.buttonEditPresetName.Size = new System.Drawing.Size(49, 23);
            this.buttonEditPresetName.TabIndex = 70;
            this.buttonEditPresetName.Text = "Setup...";
            this.buttonEditPresetName.UseVisualStyleBackColor = true;
            this.buttonEditPresetName.Click += new System.EventHandler(this.buttonEditPresetName_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(17, 185);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(43, 13);
            this.label4.TabIndex = 72;
            this.label4.Text = "SPEED";
            // 
            // comboBoxSpeed
            // 
            this.comboBoxSpeed.FormattingEnabled = true;
            this.comboBoxSpeed.Location = new System.Drawing.Point(66, 182);
            this.comboBoxSpeed.Name = "comboBoxSpeed";
            this.comboBoxSpeed.Size = new System.Drawing.Size(77, 21);
            this.comboBoxSpeed.TabIndex = 73;
            // 
            // FormPTZControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(154, 326);
            this.Controls.Add(this.comboBoxSpeed);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.buttonEditPresetName);
            this.Controls.Add(this.comboBox1);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.pictureBox_10);
            this.Controls.Add(this.pictureBox_9);
            this.Controls.Add(this.pictureBox_8);
            this.Controls.Add(this.pictureBox_7);
            this.Controls.Add(this.pictureBox_6);
            this.Controls.Add(this.pictureBox_5);
            this.Controls.Add(this.pictureBox_4);
            this.Controls.Add(this.pictureBox_3);
            this.Controls.Add(this.pictureBox_2);
            this.Controls.Add(this.pictureBox_1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pictureBox_ZoomPlus);
            this.Controls.Add(this.pictureBox_ZoomMinus);
            this.Controls.Add(this.pictureBox_FocusPlus);
            this.Controls.Add(this.pictureBox_FocusMinus);
            this.Controls.Add(this.pictureBox_SW);
            this.Controls.Add(this.pictureBox_S);
            this.Controls.Add(this.pictureBox_SE);
            this.Controls.Add(this.pictureBox_NE);
            this.Controls.Add(this.pictureBox_W);
            this.Controls.Add(this.pictureBox_N);
            this.Controls.Add(this.pictureBox_NW);
            this.Controls.Add(this.pictureBox_E);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "FormPTZControl";
            this.Text = "PTZ Control";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_10)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_9)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_8)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_7)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_6)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_ZoomPlus)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_ZoomMinus)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_FocusPlus)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_FocusMinus)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_SW)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_S)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_SE)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_NE)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_W)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_N)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_NW)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_E)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.PictureBox pictureBox_10;
        private System.Windows.Forms.PictureBox pictureBox_9;
        private System.Windows.Forms.PictureBox pictureBox_8;
        private System.Windows.Forms.PictureBox pictureBox_7;
        private System.Windows.Forms.PictureBox pictureBox_6;
        private System.Windows.Forms.PictureBox pictureBox_5;
        private System.Windows.Forms.PictureBox pictureBox_4;
        private System.Windows.Forms.PictureBox pictureBox_3;
        private System.Windows.Forms.PictureBox pictureBox_2;
        private System.Windows.Forms.PictureBox pictureBox_1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.PictureBox pictureBox_ZoomPlus;
        private System.Windows.Forms.PictureBox pictureBox_ZoomMinus;
        private System.Windows.Forms.PictureBox pictureBox_FocusPlus;
        private System.Windows.Forms.PictureBox pictureBox_FocusMinus;
        private System.Windows.Forms.PictureBox pictureBox_SW;
        private System.Windows.Forms.PictureBox pictureBox_S;
        private System.Windows.Forms.PictureBox pictureBox_SE;
        private System.Windows.Forms.PictureBox pictureBox_NE;
        private System.Windows.Forms.PictureBox pictureBox_W;
        private System.Windows.Forms.PictureBox pictureBox_N;
        private System.Windows.Forms.PictureBox pictureBox_NW;
        private System.Windows.Forms.PictureBox pictureBox_E;
        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.Button buttonEditPresetName;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox comboBoxSpeed;
    }
}
