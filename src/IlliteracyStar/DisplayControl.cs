/*
 * A scrollable WinForms control that splits pasted text into paragraphs, typesets them through an
 * IllParagraphList and paints each line with optional pinyin and stroke-count bands above it. Text
 * enters through AddParagraph or InsertTextBlock. A DoTypeset call measures and stacks the
 * paragraphs and sets the scroll extent, and OnPaint then draws the list at the current scroll
 * offset. On a double-click the same margin and scroll arithmetic runs in reverse to find the
 * character under the mouse, which is shown in a separate word form. DisplayStroke and
 * DisplayPinyin are read at typeset and paint time, so changing them needs a DoTypeset(true) to
 * update line heights.
 */
using System;
using System.Windows.Forms;
using System.Balloon;
using System.Drawing;
using System.Drawing.Text;

namespace IlliteracyStar
{
    public class DisplayControl : ScrollableControl
    {
        #region private and public fields

        // Required designer variable.
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // DisplayControl
            // 
            this.MouseLeave += new System.EventHandler(this.DisplayControl_MouseLeave);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.DisplayControl_MouseMove);
            this.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.DisplayControl_MouseDoubleClick);
            this.MouseHover += new System.EventHandler(this.DisplayControl_MouseHover);
            this.ResumeLayout(false);

        }
        public bool DisplayStroke
        {
            get;
            set;
        }

        public bool DisplayPinyin
        {
            get;
            set;
        }

        /// <summary>
        /// Layout width in pixels: lines wrap at this width, and it also becomes the horizontal
        /// scroll extent.
        /// </summary>
        private float typesetWidth = 700;

        /// <summary>
        /// Top and bottom margins are added to the typeset height for the scroll extent; the top
        /// and left margins offset drawing and are subtracted again in hit testing.
        /// </summary>
        private int topSpace = 20;
        private int bottomSpace = 20;
        private int leftSpace = 30;

        private IllParagraphList paraList = new IllParagraphList();

        /// <summary>
        /// Main text font of 32 pixels, and a 10-pixel font used for pinyin and stroke counts;
        /// Dispose releases both.
        /// </summary>
        private Font textFont = new Font("微软雅黑", 32.0f, GraphicsUnit.Pixel);
        private Font pybhFont = new Font("Gungsuh", 10.0f, GraphicsUnit.Pixel);
        #endregion

        #region private data

        /// <summary>
        /// One word-info form is created with the control and reused for every double-click.
        /// </summary>
        WordInfoForm frmWordInfo = new WordInfoForm();
        #endregion

        #region interface
        public DisplayControl()
        {
            this.DisplayStroke = false;
            this.DisplayPinyin = true;

            InitializeComponent();

            // All painting happens in OnPaint into a double buffer, which is why OnPaintBackground
            // is left empty.
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer, true);
        }

        protected override void Dispose(bool disposing)
        {
            textFont.Dispose();
            pybhFont.Dispose();

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        public void Clear()
        {
            paraList.Clear();
        }

        public void AddParagraph(string strText)
        {
            paraList.AddParagraph(strText);
        }

        public void InsertTextBlock(string strText)
        {
            // Above 10000 characters the user is asked for Yes/No confirmation first; No returns
            // before any paragraph is added.
            if (strText.Length > 10000)
            {
                string strMsg = string.Format("文章的总字数多达{0}字，转换可能会花费大量的时间。\r\n\r\n"
                    + "由于机器快慢不同，一般而言, 每万字转换大约需要半分钟。\r\n\r\n" +
                    "如果继续操作，点击“是”。", strText.Length);
                if (MessageBox.Show(strMsg, "警告信息", MessageBoxButtons.YesNo, MessageBoxIcon.Information)
                    == DialogResult.No)
                {
                    return;
                }
            }

            using (Graphics g = CreateGraphics())
            {
                char[] splitChars = new char[] { '\r', '\n' };
                string strSpliter = " \r\n";
                int nStartPos = 0;
                int nPos = strText.IndexOfAny(splitChars, nStartPos);
                while (nPos != -1)
                {
                    // Takes the text up to the next CR or LF and trims trailing spaces and line
                    // breaks; a piece that is only whitespace adds no paragraph.
                    string text = strText.Substring(nStartPos, nPos - nStartPos).TrimEnd(strSpliter.ToCharArray());
                    if (text.Length > 0)
                    {
                        paraList.AddParagraph(text);
                    }
                    // Advancing by the trimmed length and then skipping every space, CR and LF
                    // moves past the trimmed tail, any blank lines and the next line's leading
                    // spaces. Example: "ab \r\n\r\ncd" adds "ab", advances to index 2, skips to
                    // index 7, and "cd" is added after the loop.
                    nStartPos += text.Length;

                    while (nStartPos < strText.Length && strSpliter.IndexOf(strText[nStartPos]) >= 0)
                    {
                        nStartPos++;
                    }

                    nPos = strText.IndexOfAny(splitChars, nStartPos);
                }
                // Whatever follows the last break is the final paragraph; trailing whitespace was
                // already skipped, so in that case this is empty and nothing is added.
                string strLast = strText.Substring(nStartPos);
                if (strLast.Length > 0)
                {
                    paraList.AddParagraph(strLast);
                }
                // Every paragraph in the list is fully typeset again, not only the new ones.
                DoTypeset(g, false);
            }
        }

        public void DoTypeset(bool redo)
        {
            using (Graphics g = CreateGraphics())
            {
                DoTypeset(g, redo);
            }
        }

        /// <summary>
        /// With redo, only line heights are recomputed from the existing line breaks, which is
        /// enough after toggling DisplayStroke or DisplayPinyin. Without it, each paragraph
        /// re-measures its text, re-breaks its lines and looks up pinyin again.
        /// </summary>
        public void DoTypeset(Graphics g, bool redo)
        {
            if (redo)
            {
                paraList.RedoNormalTypeset(g, textFont, pybhFont, typesetWidth, 
                    DisplayStroke, DisplayPinyin);
            }
            else
            {
                paraList.NormalTypeset(g, textFont, pybhFont, typesetWidth,
                    DisplayStroke, DisplayPinyin);
            }

            // Total stacked paragraph height plus both margins, raised to the control height if
            // shorter; e.g. 500 + 20 + 20 = 540 becomes 600 in a 600-pixel-high control.
            int yh = (int)paraList.DoTypeset(g, typesetWidth) + topSpace + bottomSpace;
            if (yh < Height)
            {
                // reset auto scroll size
                yh = Height;
            }

            AutoScroll = true;
            AutoScrollMinSize = new Size((int)typesetWidth, yh);

            Refresh();
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            if (DesignMode)
            {
                base.OnPaint(pe);
                return;
            }

            pe.Graphics.FillRectangle(Brushes.White, 0, 0, Width, Height);
            // AutoScrollPosition is negative when scrolled, so adding it moves the content up:
            // scrolled down by 100, the text starts at y = -100 + 20 = -80.
            paraList.Draw(pe.Graphics, textFont, pybhFont,
                new PointF(AutoScrollPosition.X + leftSpace,
                    AutoScrollPosition.Y + topSpace), DisplayStroke, DisplayPinyin);
        }

        #endregion

        #region mouse event
        private void DisplayControl_MouseHover(object sender, EventArgs e)
        {
        }

        private void DisplayControl_MouseLeave(object sender, EventArgs e)
        {
        }

        private void DisplayControl_MouseMove(object sender, MouseEventArgs e)
        {
        }

        private void DisplayControl_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Reverses the paint offset to get content coordinates; e.g. a click at y = 50 while
            // scrolled by 100 gives 50 + 100 - 20 = 130.
            int x = e.X - AutoScrollPosition.X - leftSpace;
            int y = e.Y - AutoScrollPosition.Y - topSpace;
            try
            {
                // GetHitChar throws NullReferenceException when the point is on no character, such
                // as a margin or the gap between lines; the catch turns that into doing nothing.
                char c = paraList.GetHitChar(x, y);
                frmWordInfo.ChineseWord = c.ToString();
                frmWordInfo.Show();
            }
            catch (NullReferenceException)
            {
                
            }
        }
        #endregion
    }
}
