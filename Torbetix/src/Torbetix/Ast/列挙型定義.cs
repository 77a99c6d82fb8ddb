/*
 * Wraps an enum definition statement as a Construct of the given file, naming the construct after
 * the statement's Name and keeping the statement itself in Definition.
 */
namespace Torbetix.Ast
{
    /// <summary>
    /// スクリプトで定義した列挙体を、ファイルの種類の一覧に登録する型として表します。
    /// </summary>
    public class 列挙型定義 : Construct
    {
        /// <summary>
        /// この型を定義した列挙体定義文。
        /// </summary>
        public readonly 列挙体定義文 Definition;

        public 列挙型定義(ProduireFile qualetro, 列挙体定義文 definition)
            : base(qualetro, definition.Name)
        {
            this.Definition = definition;
        }
    }
}
