using Torbetix.Ast;
using Torbetix.TypeModel;

namespace Torbetix
{

    /// <summary>
    /// 予約された動詞
    /// </summary>
    public enum ReservedVerbs
    {
        /// <summary>
        /// 繰り返す
        /// </summary>
        繰り返す,
        /// <summary>
        /// それぞれ繰り返す
        /// </summary>
        それぞれ繰り返す,
        /// <summary>
        /// 作る
        /// </summary>
        作る,
        /// <summary>
        /// 貼る
        /// </summary>
        貼る,
        /// <summary>
        /// 利用
        /// </summary>
        利用,
        /// <summary>
        /// 参照
        /// </summary>
        参照,
        /// <summary>
        /// 持つ
        /// </summary>
        持つ,
        /// <summary>
        /// 追加
        /// </summary>
        追加,
        /// <summary>
        /// 継承
        /// </summary>
        継承,
        /// <summary>
        /// 発生
        /// </summary>
        発生,
        /// <summary>
        /// 実装
        /// </summary>
        実装,
        /// <summary>
        /// 返す
        /// </summary>
        返す,
        /// <summary>
        /// 抜ける
        /// </summary>
        抜ける,
        /// <summary>
        /// 抜け出す
        /// </summary>
        抜け出す,
        /// <summary>
        /// 続ける
        /// </summary>
        続ける,
        /// <summary>
        /// 出る
        /// </summary>
        出る,
        /// <summary>
        /// 宣言
        /// </summary>
        宣言,
        /// <summary>
        /// 分岐
        /// </summary>
        分岐,
        /// <summary>
        /// 変える
        /// </summary>
        変える,
        /// <summary>
        /// 代入
        /// </summary>
        代入,
        /// <summary>
        /// 入れる
        /// </summary>
        入れる,
        /// <summary>
        /// 対応
        /// </summary>
        対応,
        /// <summary>
        /// 使う
        /// </summary>
        使う,
        /// <summary>
        /// 等しい
        /// </summary>
        等しい,
        /// <summary>
        /// 大きい
        /// </summary>
        大きい,
        /// <summary>
        /// 小さい
        /// </summary>
        小さい,
        /// <summary>
        /// 満たす
        /// </summary>
        満たす,
        /// <summary>
        /// 超える
        /// </summary>
        超える,
        /// <summary>
        /// 若い
        /// </summary>
        若い,
        /// <summary>
        /// 増やす
        /// </summary>
        増やす,
        /// <summary>
        /// 減らす
        /// </summary>
        減らす,
        /// <summary>
        /// カウント
        /// </summary>
        カウント,
        /// <summary>
        /// 足す
        /// </summary>
        足す,
        /// <summary>
        /// 引く
        /// </summary>
        引く,
        /// <summary>
        /// 終わり
        /// </summary>
        終わり,
        /// <summary>
        /// 繰り返し終わり
        /// </summary>
        繰り返し終わり,
        /// <summary>
        /// もし終わり
        /// </summary>
        もし終わり,
        /// <summary>
        /// 監視終わり
        /// </summary>
        監視終わり,
        /// <summary>
        /// 分岐終わり
        /// </summary>
        分岐終わり,
        必要とする,
        つづけて処理する,
        初期化する,
        解放する,
        閉じる,
    }

}
