/*
 * Main window: a DisplayControl filling the client area under File (open, clear) and Display
 * (pinyin, stroke) menus. OpenTextFile reads a whole file into the control's InsertTextBlock. It
 * runs for the first command-line argument once the form is first shown, and for each file picked
 * in the open dialog. Clear and both Display items change the control's state and then call
 * DoTypeset to lay the view out again.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

namespace IlliteracyStar
{
    public class MainForm : Form
    {
        #region private data

        private DisplayControl displayControl = new DisplayControl();
        private MenuStrip menuStrip = new MenuStrip();
        private ToolStripMenuItem menuPinyin = new ToolStripMenuItem("拼音");
        private ToolStripMenuItem menuStroke = new ToolStripMenuItem("笔画");

        private string[] cmdArgs;
        #endregion

        #region interface
        public MainForm(string[] args)
        {
            cmdArgs = args;

            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // menuStrip
            // 
            ToolStripMenuItem menuFile = new ToolStripMenuItem("文件");
            menuFile.DropDownItems.Add("打开…", null, new System.EventHandler(this.menuOpen_Click));
            menuFile.DropDownItems.Add("清除", null, new System.EventHandler(this.menuClear_Click));
            ToolStripMenuItem menuDisplay = new ToolStripMenuItem("显示");
            this.menuPinyin.Checked = true;
            this.menuPinyin.Click += new System.EventHandler(this.menuDisplay_Click);
            this.menuStroke.Click += new System.EventHandler(this.menuDisplay_Click);
            menuDisplay.DropDownItems.AddRange(new ToolStripItem[] { this.menuPinyin, this.menuStroke });
            this.menuStrip.Items.AddRange(new ToolStripItem[] { menuFile, menuDisplay });
            // 
            // displayControl
            // 
            this.displayControl.Dock = DockStyle.Fill;
            // 
            // MainForm
            // 
            this.ClientSize = new Size(800, 600);
            this.Controls.Add(this.displayControl);
            this.Controls.Add(this.menuStrip);
            this.MainMenuStrip = this.menuStrip;
            this.Text = "IlliteracyStar 识字之星";
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void OpenTextFile(string strFile)
        {
            displayControl.InsertTextBlock(File.ReadAllText(strFile));
        }
        #endregion

        #region menu and form event
        private void MainForm_Shown(object sender, EventArgs e)
        {
            // Only the first argument is opened; with none the view starts empty.
            if (cmdArgs.Length > 0)
            {
                OpenTextFile(cmdArgs[0]);
            }
        }

        private void menuOpen_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Filter = "文本文件 (*.txt)|*.txt";
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    OpenTextFile(dlg.FileName);
                }
            }
        }

        private void menuClear_Click(object sender, EventArgs e)
        {
            displayControl.Clear();
            displayControl.DoTypeset(false);
        }

        private void menuDisplay_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem item = (ToolStripMenuItem)sender;
            // Both items share this handler and toggle independently, so both or neither may be
            // checked.
            item.Checked = !item.Checked;

            displayControl.DisplayPinyin = menuPinyin.Checked;
            displayControl.DisplayStroke = menuStroke.Checked;
            displayControl.DoTypeset(true);
        }
        #endregion
    }
}
