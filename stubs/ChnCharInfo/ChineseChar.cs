// Stand-in for ChineseChar of Microsoft's Visual Studio International Pack (ChnCharInfo.dll), which no registry
// serves here. It holds only the members IlliteracyStar calls, computed from the Unicode Han database that
// Debian's package unicode-data installs (/usr/share/unicode/Unihan_*.txt.bz2), read once per process.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.BZip2;

namespace Microsoft.International.Converters.PinYinConverter
{
    public class ChineseChar
    {
        #region private data

        private const string strUnihanPath = "/usr/share/unicode/";

        // combining tone marks of tones 1 to 4, as Unicode decomposes a marked vowel
        private const string strToneMarks = "\u0304\u0301\u030C\u0300";

        private static Dictionary<char, List<string>> readingDict = new Dictionary<char, List<string>>();
        private static Dictionary<char, int> strokeDict = new Dictionary<char, int>();

        #endregion

        #region creator
        /// <summary>
        /// Unlike the library, which carries its data inside its assembly, this stub reads the
        /// Unihan files from disk once per process. Readings, their order and stroke counts come
        /// from that database, and a missing file makes every use of the class throw.
        /// </summary>
        static ChineseChar()
        {
            foreach (string[] fields in ReadUnihan("Unihan_Readings.txt.bz2"))
            {
                bool bMandarin = fields[1] == "kMandarin";
                if (!bMandarin && fields[1] != "kXHC1983" && fields[1] != "kHanyuPinyin")
                {
                    continue;
                }

                char ch = (char)Convert.ToInt32(fields[0].Substring(2), 16);
                List<string> pinyinList;
                if (!readingDict.TryGetValue(ch, out pinyinList))
                {
                    pinyinList = new List<string>();
                    readingDict[ch] = pinyinList;
                }

                // kMandarin is the usual reading, the others follow it, each once
                int nPos = 0;
                foreach (string strEntry in fields[2].Split(' '))
                {
                    foreach (string strReading in strEntry.Substring(strEntry.IndexOf(':') + 1).Split(','))
                    {
                        string strPinyin = ToNumberedPinyin(strReading);
                        if (bMandarin)
                        {
                            pinyinList.Remove(strPinyin);
                            pinyinList.Insert(nPos++, strPinyin);
                        }
                        else if (!pinyinList.Contains(strPinyin))
                        {
                            pinyinList.Add(strPinyin);
                        }
                    }
                }
            }

            foreach (string[] fields in ReadUnihan("Unihan_IRGSources.txt.bz2"))
            {
                if (fields[1] == "kTotalStrokes")
                {
                    strokeDict[(char)Convert.ToInt32(fields[0].Substring(2), 16)] = int.Parse(fields[2].Split(' ')[0]);
                }
            }
        }

        public ChineseChar(char ch)
        {
            List<string> pinyinList;
            if (!readingDict.TryGetValue(ch, out pinyinList))
            {
                throw new NotSupportedException();
            }

            int nStroke;
            strokeDict.TryGetValue(ch, out nStroke);

            Pinyins = pinyinList.AsReadOnly();
            StrokeNumber = nStroke;
        }
        #endregion

        #region properties

        public int PinyinCount
        {
            get { return Pinyins.Count; }
        }

        public ReadOnlyCollection<string> Pinyins
        {
            get;
            private set;
        }

        public int StrokeNumber
        {
            get;
            private set;
        }

        #endregion

        #region helper

        // the lines of one Unihan file, split into code point, field and value; BMP characters only
        private static IEnumerable<string[]> ReadUnihan(string strFile)
        {
            using (Stream stream = new BZip2InputStream(File.OpenRead(strUnihanPath + strFile)))
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                string strLine;
                while ((strLine = reader.ReadLine()) != null)
                {
                    string[] fields = strLine.Split('\t');
                    if (fields.Length == 3 && fields[0].Length == 6)
                    {
                        yield return fields;
                    }
                }
            }
        }

        // "zhōng" to "ZHONG1"; a reading with no tone mark gets 5
        private static string ToNumberedPinyin(string strReading)
        {
            char chTone = '5';
            StringBuilder sb = new StringBuilder();
            foreach (char c in strReading.Normalize(NormalizationForm.FormD))
            {
                int nTone = strToneMarks.IndexOf(c);
                if (nTone >= 0)
                {
                    chTone = (char)('1' + nTone);
                }
                else
                {
                    sb.Append(c);
                }
            }

            return sb.ToString().Normalize(NormalizationForm.FormC).ToUpperInvariant() + chTone;
        }

        #endregion
    }
}
