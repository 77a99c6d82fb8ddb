using System;
using Torbetix.TypeModel;

namespace Torbetix.Ast;

/// <summary>
/// 変数字句
/// </summary>
[TokenKind(PhraseTypes.変数字句)]
public class 変数字句 : TerminalToken, IVariableToken, IAssignablePhrase, IRefactorableElement,IItReferedPhrase
{
    private readonly PVariable _variable;
    /// <summary>
    /// This is set through SetRefered when a "それ" pronoun binds to this variable, and it is never
    /// reset.
    /// </summary>
    private bool _isRefered;

    /// <summary>
    /// 名前として "value.Name" を使用して、
    /// <see cref="Torbetix.Ast.変数字句"/>の新しいインスタンスを初期化します。
    /// </summary>
    /// <param name="value">The value.</param>
    internal 変数字句(PVariable value)
        : this(value, value.Name) {}

    /// <summary>
    /// 名前として "name" を使用して、<see cref="Torbetix.Ast.変数字句" />の新しいインスタンスを初期化します。
    /// </summary>
    /// <param name="value">値</param>
    /// <param name="name">変数名</param>
    internal 変数字句(PVariable value, string name)
        : base(name)
    {
        _variable = value;
    }

    /// <summary>
    /// <see cref="Torbetix.Ast.変数字句" /> クラスの新しいインスタンスを初期化します。
    /// </summary>
    /// <param name="value">値</param>
    /// <param name="range">このフレーズのソース上の範囲です。</param>
    internal 変数字句(PVariable value, CodeRange range)
        : this(value, value.Name, range) {}

    /// <summary>
    /// <see cref="Torbetix.Ast.変数字句" /> クラスの新しいインスタンスを初期化します。
    /// </summary>
    /// <param name="value">値</param>
    /// <param name="name">名前</param>
    /// <param name="range">このフレーズのソース上の範囲。</param>
    internal 変数字句(PVariable value, string name, CodeRange range)
        : base(name, range)
    {
        _variable = value;
    }

    /// <summary>
    /// 変数を取得する。
    /// </summary>
    public PVariable Variable => _variable;

    /// <summary>
    /// エディターに表示するこのトークンの説明を取得する。
    /// </summary>
    public override string DisplayText
    {
        get
        {
            //型名
            string typeName = _variable.ValueType == null ? "" : ":" + _variable.ValueType.Name;

            return $"{_variable.Name}{typeName} ({_variable.DisplayMode})";
        }
    }

    public override PhraseTypes PhraseType => PhraseTypes.変数字句;

    /// <summary>
    /// このトークンの型を取得する。
    /// </summary>
    public override PType GetPType() => _variable.ValueType;

    /// <summary>
    /// 指定した名前空間に属するオブジェクトの名前の書き換え要求に応じる。
    /// </summary>
    public bool Rename(INamedElement namedElement)
    {
        // This compares references, so only the same variable object renames the token.
        if (namedElement == _variable)
        {
            // Only the source text changes, and the bound variable stays the same.
            text = namedElement.Name;
            return true;
        }

        return false;
    }

    public void Replace(IPhrase oldPhrase, IPhrase newPhrase)
    {
    }

    public void SetRefered() => _isRefered = true;
    public bool IsRefered => _isRefered;
}
