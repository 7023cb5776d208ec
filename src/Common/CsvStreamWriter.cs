/*
 * Collects cell values in memory and writes them as comma-separated lines in one pass. The indexer
 * only stores values. Save walks rows from 1 to the highest stored row, fills gaps with blank
 * lines and empty cells, and quotes cells that need it. Stored values stay after Save, so two
 * appending saves write them twice.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Common
{
    /// <summary>
    /// csv 写入：按行列（从1开始）放值，Save 时写出；未写的行为空行
    /// </summary>
    public class CsvStreamWriter
    {
        private readonly string _strPath;
        /// <summary>
        /// Sorted maps keep rows and columns in order, so Save can take Last() as the highest
        /// index. Writing a cell again replaces its earlier value.
        /// </summary>
        private readonly SortedDictionary<int, SortedDictionary<int, string>> _dicRows = new SortedDictionary<int, SortedDictionary<int, string>>();

        public CsvStreamWriter(string strPath)
        {
            _strPath = strPath;
        }

        public string this[int nRow, int nCol]
        {
            set
            {
                SortedDictionary<int, string> row;
                if (!_dicRows.TryGetValue(nRow, out row))
                {
                    row = new SortedDictionary<int, string>();
                    _dicRows[nRow] = row;
                }
                row[nCol] = value;
            }
        }

        /// <summary>
        /// 写出文件，bAppend 为真时追加到文件末尾
        /// </summary>
        public void Save(bool bAppend)
        {
            // Rows and columns below 1 are stored but never written, because both loops start at
            // 1.
            int nLastRow = _dicRows.Count == 0 ? 0 : _dicRows.Keys.Last();
            // UTF8Encoding(true) asks for a byte order mark, which StreamWriter writes only at the
            // start of the stream, so appending to a non-empty file adds none.
            using (StreamWriter sw = new StreamWriter(_strPath, bAppend, new UTF8Encoding(true)))
            {
                for (int r = 1; r <= nLastRow; r++)
                {
                    SortedDictionary<int, string> row;
                    if (!_dicRows.TryGetValue(r, out row))
                    {
                        sw.WriteLine();
                        continue;
                    }
                    int nLastCol = row.Keys.Last();
                    // Example: with cells [2,1]="a" and [2,3]="x,y", row 1 is an empty line and
                    // row 2 is a,,"x,y".
                    string[] cells = new string[nLastCol];
                    for (int c = 1; c <= nLastCol; c++)
                    {
                        string value;
                        cells[c - 1] = row.TryGetValue(c, out value) ? Quote(value) : "";
                    }
                    sw.WriteLine(string.Join(",", cells));
                }
            }
        }

        private static string Quote(string value)
        {
            if (value == null)
            {
                return "";
            }
            if (value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0)
            {
                // Embedded quotes are doubled inside the surrounding quotes, so say "hi" becomes
                // "say ""hi""".
                return "\"" + value.Replace("\"", "\"\"") + "\"";
            }
            return value;
        }
    }
}
