/*
 * Global operations on tables stored as an array of row arrays, with 1-based row and column
 * numbers: swapping columns or rows, searching a column, extracting a column, and deleting a
 * column or a row. Rows that are not arrays are skipped when swapping columns, searching, or
 * deleting a column, and give null when a column is extracted.
 */
using System;
using System.Collections.Generic;

#nullable enable
namespace Torbetix.CoreLibrary
{
    [種類("表配列関連操作", DocUrl = "/core/global_table.htm")]
    public class 表配列関連操作 : IProduireGlobalClass
    {
        [動詞("交換")]
        public void 列交換([で] 配列形 array2d, [序数詞("列", "と")] int 列その1, [序数詞("列", "を")] int 列その2)
        {
            // The row count serves as the loop bound and as detail in the error.
            int individual = array2d.個数;
            // Only the lower bound is checked here; a column past the end of a row is handled per
            // row below.
            if (列その1 < 1)
            {
                throw new ProduireException(PErrors.添その値が正しくありません, 列その1, individual);
            }
            if (列その2 < 1)
            {
                throw new ProduireException(PErrors.添その値が正しくありません, 列その2, individual);
            }
            for (int num = 1; num <= individual; num++)
            {
                配列形? 配列形 = array2d.GetPItem(num) as 配列形;
                // Rows too short for either column are left untouched, so ragged rows swap only
                // where both cells exist; e.g. swapping columns 2 and 5 skips a row of 4 cells.
                if (配列形 == null || 配列形.個数 < 列その1 || 配列形.個数 < 列その2)
                {
                    continue;
                }
                // Holds the second column's cell before it is overwritten so it can be written
                // into the first column.
                IProduireValue pItem = 配列形.GetPItem(列その2);
                配列形.SetPItem(列その2!, 配列形.GetPItem(列その1));
                配列形.SetPItem(列その1!, pItem);
            }
        }

        [動詞("交換")]
        public void 行交換([で] 配列形 array2d, [序数詞("行", "と")] int toIndex, [序数詞("行", "を")] int fromIndex)
        {
            int individual = array2d.個数;
            // Both rows must lie in 1..row count; e.g. with 3 rows, 0 or 4 throws.
            if (toIndex < 1 || individual < toIndex)
            {
                throw new ProduireException(PErrors.添その値が正しくありません, toIndex, individual);
            }
            if (fromIndex < 1 || individual < fromIndex)
            {
                throw new ProduireException(PErrors.範囲外の値を指定しています, 64, fromIndex, individual);
            }
            配列形? 配列形 = array2d.GetPItem(toIndex!) as 配列形;
            配列形? 配列形2 = array2d.GetPItem(fromIndex!) as 配列形;
            // If either row is not an array, nothing is swapped and no error is raised.
            if (配列形 != null && 配列形2 != null)
            {
                array2d.SetPItem(toIndex!, 配列形2!);
                array2d.SetPItem(fromIndex!, 配列形!);
            }
        }

        [並べ替える動詞]
        internal void 列で並べ替える([序数詞("列", "を")] PTarget 対象と列番号, [へ] PLiteral mode)
        {
            対象と列番号.GetTargetObject<配列形>();
            対象と列番号.GetElement<int>();
        }

        [動詞("探す", "検索")]
        public int[] 探す([から] 配列形 array2d, [を] string キーワード, [序数詞("列", "から")] int 列番号, [で, 省略] PLiteral オプション)
        {
            bool flag = false;
            StringComparison comparisonType = StringComparison.CurrentCulture;
            // The default is a culture-aware substring match that respects case. The ignore-case
            // option keeps the substring match but ignores case, the do-not-ignore option switches
            // to whole-value equality, and any other option text keeps the default.
            if (オプション != null)
            {
                string option = オプション.Value;
                if (option == "大文字小文字を無視する")
                {
                    comparisonType = StringComparison.CurrentCultureIgnoreCase;
                }
                else if (option == "大文字小文字を無視しない")
                {
                    flag = true;
                }
            }
            List<int> list = new List<int>();
            int individual = array2d.個数;
            for (int i = 1; i <= individual; i++)
            {
                配列形? 配列形 = array2d.GetPItem(i) as 配列形;
                if (配列形 != null)
                {
                    // The cell is cast directly to IPConvertable, so a cell of another type throws
                    // InvalidCastException.
                    string str = PConverter.ToString((IPConvertable)配列形.GetPItem(列番号));
                    // E.g. keyword "ab" against cell "xABy" matches with the ignore-case option,
                    // but not by default or with whole-value matching.
                    if (flag ? (キーワード == str) : (str.IndexOf(キーワード, comparisonType) != -1))
                    {
                        list.Add(i);
                    }
                }
            }
            // Returns 1-based row numbers in ascending order, or an empty array when nothing
            // matches.
            return list.ToArray();
        }

        [動詞("探す", "検索")]
        public int[] 探す([から] 配列形 array2d, [を] IProduireValue value, [序数詞("列", "から")] int 列番号)
        {
            List<int> list = new List<int>();
            int individual = array2d.個数;
            for (int i = 1; i <= individual; i++)
            {
                配列形? 配列形 = array2d.GetPItem(i) as 配列形;
                // Matches through PConverter.Compare with the Equal operator instead of text
                // comparison, so no options apply.
                if (配列形 != null && PConverter.Compare(配列形.GetPItem(列番号), value, OperatorTypes.Equal))
                {
                    list.Add(i);
                }
            }
            return list.ToArray();
        }

        [動詞("取り出す")]
        public 配列 取り出す([から] 配列形 array2d, [序数詞("列", "を")] int 列番号)
        {
            // The result has one slot per row, so each position equals the row number minus one.
            IProduireValue[] objs = new IProduireValue[array2d.個数];
            int individual = array2d.個数;
            for (int i = 1; i <= individual; i++)
            {
                配列形? 配列形 = array2d.GetPItem(i) as 配列形;
                if (配列形 == null)
                {
                    // The slot is filled with null so later values stay aligned with their rows.
                    objs[i - 1] = null!;
                    continue;
                }
                IProduireValue pItem = 配列形.GetPItem(列番号);
                objs[i - 1] = pItem;
            }
            return new 配列(objs);
        }

        [動詞("削除", "消す")]
        public void 列目を消す([から] 配列形 array2d, [序数詞("列", "を")] int 列番号)
        {
            // The row count is read again on each pass; this method removes cells inside rows,
            // never rows themselves.
            for (int i = 1; i <= array2d.個数; i++)
            {
                配列形? 配列形 = array2d.GetPItem(i) as 配列形;
                // Rows with fewer cells than 列番号 are skipped, and so are negative column numbers.
                if (配列形 != null && 列番号 >= 0 && 配列形.個数 >= 列番号)
                {
                    配列形.RemoveAt(列番号);
                }
            }
        }

        [動詞("削除", "消す")]
        public void 行目を消す([から] 配列形 array2d, [序数詞("行", "を")] int 行番号)
        {
            // The row number must lie in 1..row count; e.g. with 3 rows, 4 throws.
            if (行番号 < 1 || array2d.個数 < 行番号)
            {
                throw new ProduireException(PErrors.範囲外, qo.rw.po(), 行番号);
            }
            array2d.RemoveAt(行番号);
        }
    }
}
