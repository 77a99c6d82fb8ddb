/*
 * Token naming a type that holds the PType it refers to. The type can be filled in later through
 * SetPendingType, and Rename rewrites the token's text when the renamed element is that same type
 * object.
 */
using Torbetix.TypeModel;

namespace Torbetix.Ast;

/// <summary>
/// 種類字句
/// </summary>
[TokenKind(PhraseTypes.種類字句)]
public class 種類字句 : TerminalToken, IRefactorableElement, IPTypeToken, IPendingType, IHintProvider
{
	protected TypeModel.PType ptype;

    /// <summary>
    /// 種類字句 を初期化する。
    /// </summary>
    /// <param name="value">ソースの文字列</param>
    /// <param name="ptype">このトークンのP型</param>
    internal 種類字句(string value, PType ptype)
        : base(value) => this.ptype = ptype;

    internal 種類字句(string value, CodeRange range, PType ptype)
        : base(value, range) => this.ptype = ptype;

    /// <summary>
    /// エディターに表示するこのトークンの説明を取得する。
    /// </summary>
    public override string DisplayText => base.DisplayText + " (種類)";

    public override PhraseTypes PhraseType => PhraseTypes.種類字句;

    /// <summary>
    /// このトークンの型を取得する。
    /// </summary>
    public override PType GetPType() => ptype;

    /// <summary>
    /// Replaces the stored type, so GetPType, ProduireType, Rename and GetHintUrl all see the new
    /// value from then on.
    /// </summary>
    public void SetPendingType(PType ptype) => this.ptype = ptype;

    public PType ProduireType => ptype;

    /// <summary>
    /// 指定した名前空間に属するオブジェクトの名前の書き換え要求に応じる。
    /// </summary>
	public bool Rename(INamedElement namedElement)
	{
		// Reference comparison: only the exact type object held here triggers the rename.
		if( namedElement == ptype )
		{
			text = namedElement.Name;
			return true;
        }

		return false;
	}

    public void Replace(IPhrase oldPhrase, IPhrase newPhrase)
    {
    }

    public string GetHintUrl() => ptype.GetDocUrl();
}
