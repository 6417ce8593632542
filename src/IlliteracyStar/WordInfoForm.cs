/*
 * Small window showing one character large, with its pinyin readings and stroke count below.
 * Setting ChineseWord fills both labels from the first character through ChineseChar. A user close
 * only hides the window, so the same instance can be shown again.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.International.Converters.PinYinConverter;

namespace IlliteracyStar
{
    public class WordInfoForm : Form
    {
        #region private data

        private Label lblWord = new Label();
        private Label lblInfo = new Label();
        #endregion

        #region interface
        public WordInfoForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // lblWord
            // 
            this.lblWord.Dock = DockStyle.Top;
            this.lblWord.Height = 120;
            this.lblWord.Font = new Font("微软雅黑", 80.0f, GraphicsUnit.Pixel);
            this.lblWord.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // lblInfo
            // 
            this.lblInfo.Dock = DockStyle.Fill;
            this.lblInfo.Font = new Font("微软雅黑", 18.0f, GraphicsUnit.Pixel);
            this.lblInfo.TextAlign = ContentAlignment.TopCenter;
            // 
            // WordInfoForm
            // 
            this.ClientSize = new Size(300, 220);
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.lblWord);
            this.Text = "汉字信息";
            this.FormClosing += new FormClosingEventHandler(this.WordInfoForm_FormClosing);
            this.ResumeLayout(false);
        }

        public string ChineseWord
        {
            get { return lblWord.Text; }
            set
            {
                lblWord.Text = value;
                lblInfo.Text = string.Empty;
                try
                {
                    // Only value[0] is looked up; a character that ChineseChar rejects with
                    // NotSupportedException leaves the info label empty, as it was cleared above.
                    ChineseChar chFormat = new ChineseChar(value[0]);
                    string strPinyin = string.Empty;
                    for (int i = 0; i < chFormat.PinyinCount; i++)
                    {
                        // Readings are lowercased and joined by spaces, e.g. HAO3 and HAO4 give
                        // "hao3 hao4" after TrimEnd.
                        strPinyin += chFormat.Pinyins[i].ToLower() + " ";
                    }
                    lblInfo.Text = string.Format("拼音：{0}\r\n笔画：{1}", strPinyin.TrimEnd(), chFormat.StrokeNumber);
                }
                catch (NotSupportedException)
                {

                }
            }
        }
        #endregion

        #region form event
        private void WordInfoForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // DisplayControl shows this same window again on the next double-click
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }
        #endregion
    }
}
