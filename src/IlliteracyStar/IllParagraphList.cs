/*
 * An ordered list of IllParagraph objects that stacks them vertically and forwards typesetting,
 * drawing and hit testing to each one. Insertion and neighbour lookup find paragraphs by
 * reference. A typeset pass (NormalTypeset or RedoNormalTypeset) sets each paragraph's height.
 * DoTypeset or PositionParagraph then lays the paragraphs out top to bottom by those heights, and
 * Draw and GetHitChar depend on the resulting Locations.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace IlliteracyStar
{
    public class IllParagraphList : List<IllParagraph>
    {
        #region interface

        public IllParagraph AddParagraph(string text)
        {
            try
            {
                IllParagraph para = new IllParagraph(text);
                Add(para);
                return para;
            }
            catch(NullReferenceException)
            {
                
            }

            return null;
        }

        /// <summary>
        /// Finds currentPara by reference and inserts the new paragraph at its index; if
        /// currentPara is not in the list, nothing is inserted and null is returned.
        /// </summary>
        public IllParagraph InsertBefore(IllParagraph currentPara, string text)
        {
            try
            {
                int nPos = 0;
                foreach (IllParagraph p in this)
                {
                    if (p == currentPara)
                    {
                        IllParagraph para = new IllParagraph(text);
                        // Returning straight after Insert ends the foreach, which would otherwise
                        // throw on its next step because the list changed during enumeration.
                        Insert(nPos, para);
                        return para;
                    }
                    nPos++;
                }
            }
            catch (NullReferenceException)
            {
            }

            return null;
        }

        public IllParagraph InsertAfter(IllParagraph currentPara, string text)
        {
            try
            {
                int nPos = 0;
                foreach (IllParagraph p in this)
                {
                    if (p == currentPara)
                    {
                        IllParagraph para = new IllParagraph(text);
                        // nPos + 1 equals Count when currentPara is last, so the new paragraph is
                        // appended.
                        Insert(nPos+1, para);
                        
                        return para;
                    }
                    nPos++;
                }
            }
            catch (NullReferenceException)
            {
            }

            return null;
        }

        /// <summary>
        /// Returns the paragraph after the first match, or null when currentPara is last or absent.
        /// </summary>
        public IllParagraph GetNext(IllParagraph currentPara)
        {
            bool bHit = false;
            foreach (IllParagraph p in this)
            {
                if (bHit)
                {
                    return p;
                }

                if (p == currentPara)
                {
                    bHit = true;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the paragraph before the first match, or null when currentPara is first or
        /// absent.
        /// </summary>
        public IllParagraph GetPrev(IllParagraph currentPara)
        {
            IllParagraph lastOne = null;
            foreach (IllParagraph p in this)
            {
                if (p == currentPara)
                {
                    return lastOne;
                }

                lastOne = p;
            }

            return null;
        }

        /// <summary>
        /// Returns the last paragraph whose top is at or above y. A y above the first paragraph
        /// gives the first, a y beyond all gives the last, and an empty list gives null.
        /// </summary>
        public IllParagraph GetParagraphXY(int x, int y)
        {
            IllParagraph lastOne = null;
            foreach (IllParagraph p in this)
            {
                if (p.Location.Y > y && lastOne != null)
                {
                    return lastOne;
                }
                lastOne = p;
            }

            return lastOne;
        }

        /// <summary>
        /// Stacks paragraphs from y = 0 by their current heights, keeping each one's X.
        /// </summary>
        public void PositionParagraph()
        {
            float yh = 0;
            foreach (IllParagraph p in this)
            {
                p.Location = new PointF(p.Location.X, yh);
                yh += p.Height;
            }
        }

        public void RedoNormalTypeset(Graphics g, Font textFont, Font fontPyBh, float width, bool bstroke, bool bPinyin)
        {
            foreach (IllParagraph p in this)
            {
                p.RedoNormalTypeset(g, textFont, fontPyBh, width, bstroke, bPinyin);
            }
        }

        public void NormalTypeset(Graphics g, Font textFont, Font fontPyBh, float width, bool bstroke, bool bPinyin)
        {
            foreach (IllParagraph p in this)
            {
                p.NormalTypeset(g, textFont, fontPyBh, width, bstroke, bPinyin);
            }
        }

        /// <summary>
        /// The first paragraph whose area contains the point decides. If none does,
        /// NullReferenceException signals the miss, as in IllParagraph.GetHitChar.
        /// </summary>
        public char GetHitChar(int x, int y)
        {
            foreach (IllParagraph p in this)
            {
                if (p.IsHitIn(x, y))
                {
                    return p.GetHitChar(x, y);
                }

            }
            throw new NullReferenceException();
        }

        /// <summary>
        /// Like PositionParagraph, but also resets X to 0 and returns the total height; e.g.
        /// heights 264 and 88 give tops 0 and 264 and return 352.
        /// </summary>
        public float DoTypeset(Graphics g, float width)
        {
            float yh = 0;

            foreach (IllParagraph p in this)
            {
                p.Location = new PointF(0, yh);
                yh += p.Height;
            }

            return yh;
        }

        public void Draw(Graphics g, Font fontText, Font fontPyBh, PointF offsetLocal, bool bstroke, bool bPinyin)
        {
            foreach (IllParagraph p in this)
            {
                p.Draw(g, fontText, fontPyBh, offsetLocal, bstroke, bPinyin);
            }
        }
        #endregion
    }
}
