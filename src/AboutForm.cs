/*
 * Shows the About dialog: after the designer builds its controls, the name label gets the product
 * version appended, and OK closes it.
 */
using System;
using System.Windows.Forms;

namespace PlayInternetAudiobook
{
    public partial class AboutForm : Form
    {
        public AboutForm()
        {
            InitializeComponent();
            lblName.Text = "网络有声小说播放器 v" + Application.ProductVersion;
        }

        /// <summary>
        /// 关闭
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
