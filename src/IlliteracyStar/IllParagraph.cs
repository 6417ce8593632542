/*
 * Holds one paragraph of text, turns it into lines with per-character geometry and phonetic data,
 * and then draws and hit-tests it. NormalTypeset measures the text height and breaks the text into
 * lines by asking GDI+ where each character lands in a box of the typeset width. It then looks up
 * pinyin, tone and stroke count for every character of each line; RedoNormalTypeset only
 * recomputes heights from that result. Draw paints each line as a pinyin band, a stroke band and
 * the text below them, and GetHitChar walks the same line geometry to find the character under a
 * point. The owning list sets Location, and NormalTypeset has to run before Height, Draw or
 * GetHitChar give meaningful results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using Microsoft.International.Converters.PinYinConverter;

namespace IlliteracyStar
{
    public class IllParagraph
    {
        #region private data

        /// <summary>
        /// Phonetic data for one character; the defaults (empty pinyin, zero strokes) mean nothing
        /// is drawn above it.
        /// </summary>
        class ChineseCharInfo
        {
            public int strokeNum;
            public string chPinyin = string.Empty;
            /// <summary>
            /// Tone digit taken from the end of the converter's pinyin; any value other than '1' to
            /// '4' draws no tone mark.
            /// </summary>
            public char chSound = '1';
            /// <summary>
            /// Index into chPinyin of the letter that carries the tone mark, as returned by
            /// GetSoundPos.
            /// </summary>
            public int soundPos;
            /// <summary>
            /// Which reading of the character is used; the shown code leaves it at 0, so the first
            /// reading is taken.
            /// </summary>
            public int curPyinIndex;
            /// <summary>
            /// Number of readings; more than one draws the pinyin in blue.
            /// </summary>
            public int pyCount = 1;
            /// <summary>
            /// Widths of the pinyin and of the stroke-count string in the small font, used to
            /// centre them over the character.
            /// </summary>
            public float pyDispWidth;
            public float bhDispWidth;
        };

        class TextLineInfo
        {
            /// <summary>
            /// A line is the slice of dataText from nStart up to, but not including, nStart +
            /// length.
            /// </summary>
            public int nStart;
            public int length;

            public int EndPosition
            {
                get { return nStart + length; }
            }

            /// <summary>
            /// X offset and width of each character relative to the line start. These lists can
            /// hold one more entry than length, because the character that wrapped is measured
            /// before the break is found; readers only index up to length.
            /// </summary>
            public List<float> charPosList = new List<float>();
            public List<float> charWidthList = new List<float>();

            /// <summary>
            /// One entry per character of the line, in order, filled by CalulateCharInfo.
            /// </summary>
            public List<ChineseCharInfo> chnInfoList = new List<ChineseCharInfo>();
        };

        private RectangleF areaRect = new RectangleF();
        /// <summary>
        /// Gap between lines; every line occupies lineHeight + lineDist vertically.
        /// </summary>
        private static float lineDist = 8.0f;
        private static char[] oSound = new char[] { 'a', 'e', 'i', 'o', 'u', 'v', 'ü' };

        /// <summary>
        /// Height of the main text, and of the whole line including the pinyin and stroke bands;
        /// NormalTypeset sets both.
        /// </summary>
        private float textHeight = 10;
        private float lineHeight = 10;

        private PointF localPos = new PointF();
        private List<TextLineInfo> lineInfoList = new List<TextLineInfo>();
        private string dataText = "";

        #endregion

        #region creator
        public IllParagraph()
        {

        }

        public IllParagraph(string text)
        {
            dataText = text;
        }
        #endregion
        #region helper

        private static int GetSoundPos(string strPinyin)
        {
            // a or e carries the tone, so does o in ou; else the last vowel
            int nPos = strPinyin.IndexOfAny(new char[] { 'a', 'e' });
            // E.g. "hao" gives 1 at 'a'; "gou" has no a or e and gives 1 from "ou"; "liu" falls
            // through to the last vowel 'u' at 2. With no vowel at all the result is -1.
            if (nPos < 0)
            {
                nPos = strPinyin.IndexOf("ou");
            }
            return (nPos >= 0) ? nPos : strPinyin.LastIndexOfAny(oSound);
        }

        #endregion

        #region properties

        public PointF Location
        {
            set { localPos = value; }
            get { return localPos; }
        }

        public float Height
        {
            get { return areaRect.Height; }
        }

        /// <summary>
        /// The point is made relative to the paragraph. areaRect keeps its origin at zero, so each
        /// line band spans x 0 to the typeset width and y yt to yt + lineHeight. With lineHeight 80
        /// and lineDist 8, y = 100 falls on the second line (88 to 168), while y = 84 is in the gap
        /// and hits nothing.
        /// </summary>
        public char GetHitChar(int x, int y)
        {
            PointF pt = new PointF(x-Location.X, y-Location.Y);
            float yt = 0;
            for (int i = 0; i < lineInfoList.Count; i++)
            {
                RectangleF rcLine = areaRect;
                rcLine.Height = lineHeight;
                rcLine.Offset(0, yt);

                if (rcLine.Contains(pt))
                {
                    string strText = dataText.Substring(lineInfoList[i].nStart,
                        lineInfoList[i].length);
                    TextLineInfo txInfo = lineInfoList[i];
                    for (int j = 0; j < strText.Length; j++)
                    {
                        RectangleF rc = rcLine;
                        // Each character cell uses its measured x and width but the full line
                        // height, so clicks on the pinyin or stroke band above a character also
                        // hit it.
                        rc.Offset(txInfo.charPosList[j], 0);
                        rc.Width = txInfo.charWidthList[j];
                        if (rc.Contains(pt))
                        {
                            return strText[j];
                        }
                    }

                    // A line matched but no character did, e.g. a click past the end of a short
                    // line; the search stops here.
                    break;
                }
                yt += (lineHeight + lineDist);
            }

            // A miss is signalled by throwing NullReferenceException, which IllParagraphList
            // passes on and DisplayControl catches.
            throw new NullReferenceException();
        }

        /// <summary>
        /// Containment test against the paragraph's full area at its Location, including the gap
        /// after every line.
        /// </summary>
        public bool IsHitIn(int x, int y)
        {
            RectangleF rc = areaRect;
            rc.Offset(Location);
            return rc.Contains(new PointF(x, y));
        }

        #endregion

        #region calculation
        /// <summary>
        /// Returns the layout size of the whole string on one line: GenericTypographic adds no
        /// padding, MeasureTrailingSpaces counts trailing spaces, and the huge layout box prevents
        /// wrapping. The height becomes textHeight, and the width is used to centre pinyin and
        /// stroke numbers.
        /// </summary>
        private SizeF MeasureActualTextWidth(Graphics g, Font fontText, string text)
        {
            StringFormat strFormat = (StringFormat)StringFormat.GenericTypographic.Clone();
            strFormat.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;

            strFormat.SetMeasurableCharacterRanges(new CharacterRange[] { 
                new CharacterRange(0, text.Length) });

            Region[] regions = g.MeasureCharacterRanges(text, fontText,
                new RectangleF(0, 0, int.MaxValue, int.MaxValue), strFormat);

            RectangleF rc = regions[0].GetBounds(g);

            return rc.Size;
        }

        /// <summary>
        /// Appends one entry per character whether or not the lookup succeeded, so chnInfoList
        /// stays aligned with the line's characters.
        /// </summary>
        private void CalulateCharInfo(Graphics g, Font fontText, List<ChineseCharInfo> chnList, string strText)
        {
            for (int i = 0; i < strText.Length; i++)
            {
                ChineseCharInfo chnInfo = new ChineseCharInfo();
                try
                {
                    // The converter throws NotSupportedException for characters it does not cover,
                    // such as Latin letters or punctuation; those still get an entry with the
                    // defaults, so nothing is drawn above them.
                    ChineseChar chFormat = new ChineseChar(strText[i]);
                    chnInfo.pyCount = chFormat.PinyinCount;
                    string strPinyin = chFormat.Pinyins[chnInfo.curPyinIndex];
                    // The converter's reading ends with its tone digit, which is split off before
                    // the letters are lowercased; e.g. "HAO3" gives tone '3' and pinyin "hao".
                    chnInfo.chSound = strPinyin[strPinyin.Length - 1];
                    chnInfo.chPinyin = strPinyin.Substring(0, strPinyin.Length - 1).ToLower();
                    chnInfo.strokeNum = chFormat.StrokeNumber;
                    chnInfo.soundPos = GetSoundPos(chnInfo.chPinyin);

                    SizeF s2 = MeasureActualTextWidth(g, fontText, chnInfo.chPinyin);
                    chnInfo.pyDispWidth = s2.Width;

                    string strokeStr = string.Format("{0}", chnInfo.strokeNum);
                    s2 = MeasureActualTextWidth(g, fontText, strokeStr);
                    chnInfo.bhDispWidth = s2.Width;
                }
                catch (NotSupportedException)
                {
                    
                }
                finally
                {
                    chnList.Add(chnInfo);
                }
            }
        }

        /// <summary>
        /// Breaks dataText into lines that fit typesetWidth. For each line it lays out all
        /// remaining text in a box typesetWidth wide and measures the characters one by one. The
        /// first character whose top is at or below textHeight has wrapped onto a second visual
        /// line, so the line ends just before it. Example: with textHeight 40, if characters 0 to
        /// 20 have top 0 and character 21 has top 40, the line has length 21 and the next starts 21
        /// further on.
        /// </summary>
        private void CalulateLineInfo(Graphics g, Font fontText, float typesetWidth)
        {
            // An empty paragraph still gets one empty line, so it keeps one line of height and
            // draws its bands.
            if (dataText.Length <= 0)
            {
                lineInfoList.Add(new TextLineInfo());
                return;
            }

            int nStartPos = 0;
            while (nStartPos < dataText.Length)
            {
                bool bFound = false;
                string strText = dataText.Substring(nStartPos);
                TextLineInfo txInfo = new TextLineInfo();

                // find last word in this line
                for (int i = 0; i < strText.Length; i++)
                {
                    StringFormat strFormat = (StringFormat)StringFormat.GenericTypographic.Clone();
                    strFormat.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;

                    strFormat.SetMeasurableCharacterRanges(new CharacterRange[] { 
                        new CharacterRange(i, 1) });

                    // The 100000 height keeps the layout box from clipping wrapped lines.
                    Region[] regions = g.MeasureCharacterRanges(strText, fontText,
                        new RectangleF(0, 0, typesetWidth, 100000), strFormat);
                    RectangleF rc2 = regions[0].GetBounds(g);

                    txInfo.charPosList.Add(rc2.Left);
                    txInfo.charWidthList.Add(rc2.Width);

                    if (rc2.Top >= textHeight)
                    {
                        // Top bigger than max, previous one is last
                        txInfo.nStart = nStartPos;
                        txInfo.length = i;
                        lineInfoList.Add(txInfo);
                        txInfo = new TextLineInfo();
                        nStartPos += i;
                        bFound = true;
                        break;
                    }
                }
                // No character wrapped, so the rest of the text fits on this last line.
                if (!bFound)
                {
                    if (strText.Length <= 0)
                    {
                        break;
                    }

                    // all text are in the line
                    txInfo.nStart = nStartPos;
                    txInfo.length = strText.Length;
                    lineInfoList.Add(txInfo);
                    break;
                }
            }
        }

        /// <summary>
        /// Recomputes lineHeight and the area from the stored textHeight and existing lines. Text
        /// is not re-measured or re-broken, so this depends on an earlier NormalTypeset, and the
        /// width passed here only changes areaRect.Width.
        /// </summary>
        public void RedoNormalTypeset(Graphics g, Font fontText, Font fontPyBh, float typesetWidth, bool bStroke, bool bPinyin)
        {
            // reset line height
            lineHeight = textHeight;
            // Same height formula as in NormalTypeset.
            if (bPinyin)
            {
                lineHeight += textHeight / 2f;
            }
            else
            {
                lineHeight++;
            }
            if (bStroke)
            {
                lineHeight += textHeight / 2f;
            }
            else
            {
                lineHeight++;
            }

            areaRect.Width = typesetWidth;
            areaRect.Height = lineInfoList.Count * (lineHeight + lineDist);
        }

        public void NormalTypeset(Graphics g, Font fontText, Font fontPyBh, float typesetWidth, bool bStroke, bool bPinyin)
        {
            // Measures up to the first five characters for the text height; an empty paragraph
            // measures a sample Chinese character instead, so it still gets a real height.
            string str = (dataText.Length > 0) ? dataText : "国";
            string shortStr = (str.Length > 5) ? str.Substring(0, 5) : str;

            // reset text height
            SizeF sizeTextHeight = MeasureActualTextWidth(g, fontText, shortStr);
            textHeight = sizeTextHeight.Height;

            // reset line height
            lineHeight = sizeTextHeight.Height;
            // Line height is the text height, plus a half-height band for pinyin (or 1 pixel),
            // plus a half-height band for strokes (or 1 pixel); this has to match the bands
            // DrawArea paints. With textHeight 40, both on gives 80 and both off gives 42.
            if (bPinyin)
            {
                lineHeight += textHeight / 2f;
            }
            else
            {
                lineHeight++;
            }
            if (bStroke)
            {
                lineHeight += textHeight / 2f;
            }
            else
            {
                lineHeight++;
            }

            // Lines are rebuilt from scratch; each line's characters then get their pinyin data,
            // measured in the small font.
            lineInfoList.Clear();
            CalulateLineInfo(g, fontText, typesetWidth);

            foreach (TextLineInfo txInfo in lineInfoList)
            {
                string strLine = dataText.Substring(txInfo.nStart, txInfo.length);

                CalulateCharInfo(g, fontPyBh, txInfo.chnInfoList, strLine);
            }

            areaRect.Width = typesetWidth;
            // E.g. three lines with lineHeight 80 and lineDist 8 give a height of 264.
            areaRect.Height = lineInfoList.Count * (lineHeight + lineDist);
        }

        #endregion
        #region draw line

        /// <summary>
        /// Draws pinyin with tone marks and stroke counts for one line into the bands above its
        /// text; fontText here is the small pinyin font. It relies on chnInfoList, charPosList and
        /// charWidthList having an entry for each character of strText.
        /// </summary>
        void DrawPinyinBhua(Graphics g, Font fontText, RectangleF rc, int line, string strText, bool bstroke, bool bPinyin)
        {
            TextLineInfo txInfo = lineInfoList[line];

            Brush br = Brushes.Black;
            for (int j = 0; j < strText.Length; j++)
            {
                if (txInfo.chnInfoList[j].chPinyin.Length > 0)
                {
                    if (bPinyin)
                    {
                        RectangleF rcPy = rc;
                        // Centres the pinyin over the character: a character at x 64 and 32 wide,
                        // with pinyin 20 wide, gives xPy = 64 + (32 - 20) / 2 = 70.
                        float xPy = txInfo.charPosList[j]
                            + (txInfo.charWidthList[j] - txInfo.chnInfoList[j].pyDispWidth) / 2;
                        rcPy.Offset(xPy, fontText.Size / 5);
                        if (txInfo.chnInfoList[j].pyCount > 1)
                        {
                            br = Brushes.Blue;
                        }
                        else
                        {
                            br = Brushes.Black;
                        }
                        g.DrawString(txInfo.chnInfoList[j].chPinyin, fontText, br, rcPy);

                        char chSound = txInfo.chnInfoList[j].chSound;
                        int nSoundPos = txInfo.chnInfoList[j].soundPos;
                        // The tone mark spans one average letter width, starting at the
                        // tone-bearing letter. For "hao" 18 wide, each letter is 6, so soundPos 1
                        // puts the mark from 6 to 12 past the pinyin's left edge, with a slope
                        // height yb of 3.
                        float sizeChar = txInfo.chnInfoList[j].pyDispWidth / txInfo.chnInfoList[j].chPinyin.Length;
                        float x1 = rcPy.Left + (sizeChar * nSoundPos);
                        float x2 = x1 + sizeChar / 2;
                        float x3 = x1 + sizeChar;
                        float yb = sizeChar / 2;
                        // Marks are drawn just above the pinyin top, where a smaller y is higher:
                        // tone 1 is flat, 2 rises to the right, 3 dips down and back up as a V,
                        // and 4 falls to the right.
                        switch (chSound)
                        {
                            case '1':
                                g.DrawLine(Pens.Red, x1, rcPy.Top, x3, rcPy.Top);
                                break;

                            case '2':
                                g.DrawLine(Pens.Red, x1, rcPy.Top, x3, rcPy.Top - yb);
                                break;

                            case '3':
                                g.DrawLine(Pens.Red, x1, rcPy.Top - yb, x2, rcPy.Top);
                                g.DrawLine(Pens.Red, x2, rcPy.Top, x3, rcPy.Top - yb);
                                break;

                            case '4':
                                g.DrawLine(Pens.Red, x1, rcPy.Top - yb, x3, rcPy.Top);
                                break;

                            default:
                                break;
                        }
                    }
                }

                if (txInfo.chnInfoList[j].strokeNum > 0)
                {
                    if (bstroke)
                    {
                        RectangleF rcBh = rc;
                        float xBh = txInfo.charPosList[j] + txInfo.charWidthList[j] / 2
                            - txInfo.chnInfoList[j].bhDispWidth / 2;
                        // Stroke counts sit below the pinyin band when it is shown, or 1 pixel
                        // down otherwise, matching the band layout in DrawArea.
                        float extendHeight = bPinyin ? textHeight / 2 : 1;
                        rcBh.Offset(xBh, fontText.Size / 5 + extendHeight);
                        string strStrokeNum = string.Format("{0}", txInfo.chnInfoList[j].strokeNum);
                        g.DrawString(strStrokeNum, fontText, Brushes.Black, rcBh);
                    }
                }
            }
        }

        /// <summary>
        /// Paints countLine lines from the top-left of rc, each as an azure pinyin band, a pink
        /// stroke band and the text below them, stepping lineHeight + lineDist per line.
        /// </summary>
        void DrawArea(Graphics g, Font fontText, Font fontPyBh, RectangleF rc, int countLine, bool bstroke, bool bPinyin)
        {
            PointF pt = rc.Location;
            float yb = textHeight / 2;

            // clone the generic string format
            StringFormat strFormat = (StringFormat)StringFormat.GenericTypographic.Clone();

            // enable whitespace measure
            strFormat.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;

            for (int i = 0; i < countLine; i++)
            {
                string str = dataText.Substring(lineInfoList[i].nStart,
                    lineInfoList[i].length);

                // fill background area rect
                RectangleF rcLine = rc;
                rcLine.Location = pt;
                RectangleF rcBk = rcLine;
                // Each band is half the text height when shown or 1 pixel when hidden, so yp + ys
                // + textHeight equals lineHeight.
                float yp = bPinyin ? yb : 1;
                // The azure band is widened 5 pixels to the left; its right edge stays at the
                // typeset width.
                rcLine.Width += 5;
                rcLine.Height = yp;
                rcLine.Offset(-5, 0);
                g.FillRectangle(Brushes.Azure, rcLine);

                rcLine.Offset(0, yp);
                float ys = bstroke ? yb : 1;
                rcLine.Height = ys;
                g.FillRectangle(Brushes.LightPink, rcLine);

                // rcBk is the line rectangle before the bands were offset, so pinyin and stroke
                // positions are measured from the line's top.
                DrawPinyinBhua(g, fontPyBh, rcBk, i, str, bstroke, bPinyin);

                // draw line text
                PointF ptLine = new PointF(pt.X, pt.Y + yp + ys);
                g.DrawString(str, fontText, Brushes.Black, ptLine, strFormat);

                pt.Y += lineHeight + lineDist;
            }
        }

        #endregion

        #region redraw
        /// <summary>
        /// The draw position is the paragraph's Location shifted by the caller's offset, which
        /// DisplayControl uses for scrolling and margins.
        /// </summary>
        public void Draw(Graphics g, Font fontText, Font fontPyBh, PointF offsetLocal, bool bstroke, bool bPinyin)
        {
            RectangleF rc = areaRect;
            rc.Offset(Location);
            rc.Offset(offsetLocal);

            DrawArea(g, fontText, fontPyBh, rc, lineInfoList.Count, bstroke, bPinyin);
        }
        #endregion
    }
}
