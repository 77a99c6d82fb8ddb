/*
 * Token for a word not yet recognised, which can later be resolved to a variable or another
 * phrase. Once resolved, it reports the resolved phrase's type and asks its registered owner to
 * swap it out. Hiragana-only words get a subclass of their own.
 */
using System;
using Torbetix.TypeModel;

namespace Torbetix.Ast;

public class 未知語字句 : Token, ILiteralPhrase, IUnknownToken
{
    private readonly string 言葉;

    private IPhrase? 実物;

    private IRefactorableElement? 参照元;
    /// <summary>
    /// Only the first resolution counts, and later calls return at once.
    /// </summary>
    public void SetActualVariable(PVariable variable)
	{
		if (実物 != null)
		{
			return;
		}
		実物 = new 変数字句(variable, 言葉, Range);
		// The owner is told only here and in SetActualPhrase, so SetRefactorableElement must be
		// called first for the replacement to happen.
		参照元?.Replace(this, 実物);
	}

	public void SetActualPhrase(IPhrase phrase)
	{
		// Unlike SetActualVariable, this overwrites any earlier resolution.
		実物 = phrase;
		参照元?.Replace(this, 実物);
	}

	public IPhrase? ActualPhrase => 実物;

    public override string? DisplayText => 言葉 + " (未知語)";
	public override string Text => 言葉;

	protected 未知語字句(string value)
	{
		// Words made only of whitespace are rejected.
		if (value.Trim().Length == 0)
		{
			throw new ArgumentNullException("value");
		}
		言葉 = value;
	}

	internal 未知語字句(string c, CodeRange d) : this(c)
	{
        Range = d;
	}

    internal void SetRefactorableElement(IRefactorableElement c)
	{
		参照元 = c;
	}

	public override PType GetPType()
	{
		if (実物 == null)
		{
			return base.GetPType();
		}
		return 実物.GetPType();
	}
	public override PhraseTypes PhraseType => PhraseTypes.未知語字句;

	internal static Token CreateUnknownToken(string c)
	{
		if (StringUtils.IsHiraganaOnly(c))
		{
			return new ひらがな字句(c);
		}
		return new 未知語字句(c);
	}
}

[TokenKind(PhraseTypes.ひらがな字句)]
public class ひらがな字句 : 未知語字句
{
    public override PhraseTypes PhraseType => PhraseTypes.ひらがな字句;

    internal ひらがな字句(string c) 
        : base(c)
	{
    }
}
