/*
 * xUnit tests that typeset onto an 800×400 bitmap with a 32-pixel text font and a 10-pixel font
 * for readings. They read private fields of the paragraph types by reflection, raise double-clicks
 * through Control's protected OnMouseDoubleClick, and find the visible WordInfoForm through
 * Application.OpenForms. They cover per-character typeset data, repeated typesetting, paragraph
 * list order and hit lookup, command-line opening with double-click lookup, and the Display and
 * Clear menus.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IlliteracyStar;
using Xunit;

public class IlliteracyStarTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test draws on its own bitmap and
    /// Graphics, which Dispose frees.
    /// </summary>
    private Bitmap bitmap = new Bitmap(800, 400);
    private Graphics g;
    private Font textFont = new Font("微软雅黑", 32.0f, GraphicsUnit.Pixel);
    private Font pybhFont = new Font("Gungsuh", 10.0f, GraphicsUnit.Pixel);

    public IlliteracyStarTests()
    {
        g = Graphics.FromImage(bitmap);
    }

    public void Dispose()
    {
        g.Dispose();
        bitmap.Dispose();
    }

    /// <summary>
    /// Reads an instance field of any visibility by name; a wrong name makes GetField return null,
    /// so the call throws NullReferenceException.
    /// </summary>
    private static object Field(object obj, string strName)
    {
        return obj.GetType().GetField(strName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(obj);
    }

    /// <summary>
    /// Calls the protected handler directly with a left-button, two-click event at the given client
    /// point, so no real mouse input is needed.
    /// </summary>
    private static void DoubleClick(Control control, int x, int y)
    {
        typeof(Control).GetMethod("OnMouseDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 2, x, y, 0) });
    }

    /// <summary>
    /// Null when no WordInfoForm is visible; throws if two are.
    /// </summary>
    private static WordInfoForm ShownWordInfo()
    {
        return Application.OpenForms.OfType<WordInfoForm>().SingleOrDefault(f => f.Visible);
    }

    /// <summary>
    /// Menu and item are matched by exact text, and PerformClick runs the same handlers a user
    /// click would.
    /// </summary>
    private static void ClickMenu(Form form, string strMenu, string strItem)
    {
        ToolStripMenuItem menu = form.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(m => m.Text == strMenu);
        menu.DropDownItems.OfType<ToolStripItem>().Single(m => m.Text == strItem).PerformClick();
    }

    [Fact]
    public void TypesetGivesEachChineseCharItsReadingAndStrokes()
    {
        IllParagraph para = new IllParagraph("国好了a，后绿");
        para.NormalTypeset(g, textFont, pybhFont, 700, true, true);

        IList lines = (IList)Field(para, "lineInfoList");
        string[] infos = ((IList)Field(lines[0], "chnInfoList")).Cast<object>()
            .Select(i => string.Format("{0}{1} {2} {3} {4}", Field(i, "chPinyin"), Field(i, "chSound"), Field(i, "pyCount"), Field(i, "strokeNum"), Field(i, "soundPos")))
            .ToArray();
        // One entry per character, the letter and the full-width comma included. The two
        // non-Chinese characters are expected to give the same "1 1 0 0", and 绿 to carry ü in its
        // reading.
        Assert.Equal(new[] { "guo2 1 8 2", "hao3 2 6 1", "le5 3 2 1", "1 1 0 0", "1 1 0 0", "hou4 1 6 1", "lü4 2 11 1" }, infos);
    }

    [Fact]
    public void TypesetTwiceKeepsParagraphHeight()
    {
        IllParagraph para = new IllParagraph("中国人民");
        para.NormalTypeset(g, textFont, pybhFont, 700, false, true);
        float fHeight = para.Height;
        // A second typeset must leave the height unchanged, and x 40 at half height is expected to
        // hit 国, the second of the four characters.
        para.NormalTypeset(g, textFont, pybhFont, 700, false, true);

        Assert.Equal(fHeight, para.Height);
        Assert.Equal('国', para.GetHitChar(40, (int)(fHeight / 2)));
    }

    [Fact]
    public void ParagraphListInsertsAndFindsParagraphs()
    {
        IllParagraphList list = new IllParagraphList();
        IllParagraph first = list.AddParagraph("国");
        IllParagraph last = list.AddParagraph("好");
        IllParagraph middle = list.InsertAfter(first, "人");
        IllParagraph top = list.InsertBefore(first, "中");

        // Enumeration follows linked order whatever the insertion order, and GetNext and GetPrev
        // give null past either end.
        Assert.Equal(new[] { top, first, middle, last }, list);
        Assert.Same(middle, list.GetNext(first));
        Assert.Same(middle, list.GetPrev(last));
        Assert.Null(list.GetNext(last));
        Assert.Null(list.GetPrev(top));

        list.NormalTypeset(g, textFont, pybhFont, 700, false, true);
        list.PositionParagraph();
        Assert.Same(middle, list.GetParagraphXY(0, (int)middle.Location.Y + 1));
        // A y far below every paragraph is expected to give the last one, not null.
        Assert.Same(last, list.GetParagraphXY(0, 10000));
    }

    [Fact]
    public void OpenedTextIsSetAndDoubleClickShowsTheChar()
    {
        // This paragraph is never shown; it only measures the height of one typeset row of a
        // single character, to place the clicks below.
        IllParagraph para = new IllParagraph("国");
        para.NormalTypeset(g, textFont, pybhFont, 700, false, true);
        string strFile = Path.GetTempFileName();
        File.WriteAllText(strFile, "国  \r\n\r\n好\r\n");

        using (MainForm form = new MainForm(new[] { strFile }))
        {
            form.Show();
            Application.DoEvents();
            DisplayControl display = form.Controls.OfType<DisplayControl>().Single();
            display.InsertTextBlock("了");
            display.AddParagraph("人");
            display.DoTypeset(false);

            // A point at (500, 500) is expected to hit no character, so no window appears.
            DoubleClick(display, 500, 500);
            Assert.Null(ShownWordInfo());
            for (int i = 0; i < 4; i++)
            {
                // Aims at the middle of row i, 20 pixels down; with a height of 50, i = 1 gives 20
                // + 75 = 95. The i-th row must hit the i-th of 国好了人, so the blank line and
                // trailing spaces of the file must add no row.
                DoubleClick(display, 40, (int)(20 + para.Height * (i + 0.5f)));
                Assert.Equal("国好了人"[i].ToString(), ShownWordInfo().ChineseWord);
            }

            WordInfoForm frmWordInfo = ShownWordInfo();
            // Close raises FormClosing with UserClosing, which only hides the form, so the next
            // double-click shows the same instance again.
            frmWordInfo.Close();
            Assert.Null(ShownWordInfo());
            DoubleClick(display, 40, (int)(20 + para.Height * 1.5f));
            Assert.Same(frmWordInfo, ShownWordInfo());
            // The labels are reversed to put lblWord first, since lblInfo was added to Controls
            // before it.
            Assert.Equal("好 拼音：hao3 hao4\r\n笔画：6", string.Join(" ", frmWordInfo.Controls.Cast<Control>().Select(c => c.Text).Reverse()));
            frmWordInfo.Close();
        }
    }

    [Fact]
    public void DisplayMenusRetypesetAndClearEmptiesTheView()
    {
        string strFile = Path.GetTempFileName();
        File.WriteAllText(strFile, "中国\n人民\n学习\n汉字");

        using (MainForm form = new MainForm(new[] { strFile }))
        {
            form.ClientSize = new Size(300, 100);
            form.Show();
            Application.DoEvents();
            DisplayControl display = form.Controls.OfType<DisplayControl>().Single();
            int nHeight = display.AutoScrollMinSize.Height;

            // Pinyin starts checked and strokes unchecked. Unchecking pinyin must shrink the
            // scroll height, and checking strokes is expected to restore the starting height
            // exactly.
            ClickMenu(form, "显示", "拼音");
            Assert.True(display.AutoScrollMinSize.Height < nHeight);
            ClickMenu(form, "显示", "笔画");
            Assert.Equal(nHeight, display.AutoScrollMinSize.Height);

            ClickMenu(form, "文件", "清除");
            // After Clear the scroll height is expected to equal the control's own height, and a
            // double-click finds no character.
            Assert.Equal(display.Height, display.AutoScrollMinSize.Height);
            DoubleClick(display, 40, 30);
            Assert.Null(ShownWordInfo());
        }
    }
}
