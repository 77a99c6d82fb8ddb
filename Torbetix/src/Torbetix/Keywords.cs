namespace Torbetix
{
    public enum Keywords
    {
        /// <summary>
        /// No explicit values, so each member's number is its position; inserting in the middle
        /// shifts every later number. The trailing comments give the source words each keyword
        /// matches.
        /// </summary>
        手順宣言, // 手順
        時の手順, // 時[の手順]
        は助詞, // は
        とは, // とは
        予約語, // 予約
        である, // である
        であり, // であり
        とする, // とする
        にする, // にする
        その他の場合, // 違ったら・AはBだったら
        の場合, // の場合
        もし, // もし
        他でもし, // 他でもし
        そして, // そして
        例外監視, // 例外監視
        発生した場合, // 発生したら
        抽象的, // 抽象的
        実装なし, // 実装なし
        単一種類, // 単一
        構造体, // 構造体
        修飾子, // 修飾、修飾子
        ネット型, // ネット、ネット型
        配列, // 配列
        配列形, // 配列形
        固定長配列, // 固定長、固定長配列
        多次元配列, // 多次元、多次元配列
        可変長配列, // 可変長、可変長配列

        // 追加2016-03-04
        他なら, // 他なら
        なら, // なら
        でなければ, // でなければ

        // 追加2016-03-11
        のいずれか, // のいずれか
        のすべての, // のすべての
        すべて, // すべて
    }
}
