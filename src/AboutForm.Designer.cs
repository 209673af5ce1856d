namespace PlayInternetAudiobook
{
    partial class AboutForm
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Label lblName;
        private System.Windows.Forms.Label lblMail;
        private System.Windows.Forms.Label lblMicroblog;
        private System.Windows.Forms.Button btnOk;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.lblName = new System.Windows.Forms.Label();
            this.lblMail = new System.Windows.Forms.Label();
            this.lblMicroblog = new System.Windows.Forms.Label();
            this.btnOk = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblName
            // 
            this.lblName.AutoSize = true;
            this.lblName.Location = new System.Drawing.Point(20, 20);
            this.lblName.Name = "lblName";
            this.lblName.TabIndex = 0;
            this.lblName.Text = "网络有声小说播放器";
            // 
            // lblMail
            // 
            this.lblMail.AutoSize = true;
            this.lblMail.Location = new System.Drawing.Point(20, 50);
            this.lblMail.Name = "lblMail";
            this.lblMail.TabIndex = 1;
            this.lblMail.Text = "邮箱: author@mail.example";
            // 
            // lblMicroblog
            // 
            this.lblMicroblog.AutoSize = true;
            this.lblMicroblog.Location = new System.Drawing.Point(20, 75);
            this.lblMicroblog.Name = "lblMicroblog";
            this.lblMicroblog.TabIndex = 2;
            this.lblMicroblog.Text = "微博: http://microblog.example/author";
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(125, 110);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 3;
            this.btnOk.Text = "确定";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // AboutForm
            // 
            this.AcceptButton = this.btnOk;
            this.ClientSize = new System.Drawing.Size(324, 150);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.lblMail);
            this.Controls.Add(this.lblMicroblog);
            this.Controls.Add(this.btnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "关于程序";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
