/*
 * Builds verb tokens for one 動詞語. The base factory makes plain 動詞字句, a generic middle layer ties
 * both acceptance checks to a type parameter, and each conjugation factory overrides CreateToken
 * to build its own token subclass from the same verb. A new factory has to keep T and the class
 * built in CreateToken the same, since acceptance is judged from T alone.
 */
using App.Invocation;
using Bindings;
using Parsing;
using Torbetix;
using Torbetix.Ast;
using Torbetix.TypeModel;

namespace App.Invocation
{
    internal class VerbTokenFactoryBase(動詞語 d) : ITokenFactory
    {
        /// <summary>
        /// The verb every token from this factory is bound to; protected so subclasses pass it to
        /// their own token constructors.
        /// </summary>
        protected 動詞語 verb = d;

        public virtual bool AcceptsType(System.Type a)
        => a.IsAssignableFrom(typeof(動詞字句));

        public virtual bool AcceptsPhraseType(PhraseTypes a)
            => a == PPhrase.GetPhraseType(typeof(動詞字句));

        // Token 字句 実態化 (Instantiation)
        public virtual Token CreateToken(TrieNode<ITokenFactory> c, string t)
        => new 動詞字句(t, verb);
    }
}

namespace Bindings
{
    /// <summary>
    /// Both checks answer for T instead of 動詞字句; a request for 動詞字句 still accepts every factory
    /// below, since each T used here derives from it.
    /// </summary>
    internal abstract class TypedVerbTokenFactory<T>(動詞語 d) : VerbTokenFactoryBase(d)
    {
        // 使用可能なか
        public override bool AcceptsType(System.Type phraseType)
            => phraseType.IsAssignableFrom(typeof(T));

        public override bool AcceptsPhraseType(PhraseTypes phraseType)
            => phraseType == PPhrase.GetPhraseType(typeof(T));
    }
}

namespace Parsing
{
    internal class ContinuativeVerbFactory(動詞語 d)
        : TypedVerbTokenFactory<連用形動詞字句>(d)
    {
        public override Token CreateToken(TrieNode<ITokenFactory> context, string t)
            => new 連用形動詞字句(t, verb);
    }

    internal class ShortContinuativeVerbFactory(動詞語 d)
        : TypedVerbTokenFactory<短縮連用形動詞字句>(d)
    {
        public override Token CreateToken(TrieNode<ITokenFactory> context, string t)
            => new 短縮連用形動詞字句(t, verb);
    }

    internal class NegatedVerbFactory(動詞語 d)
        : TypedVerbTokenFactory<動詞否定形字句>(d)
    {
        public override Token CreateToken(TrieNode<ITokenFactory> context, string t)
            => new 動詞否定形字句(t, verb);
    }

    internal class ConditionalVerbFactory(動詞語 d)
        : TypedVerbTokenFactory<仮定形動詞字句>(d)
    {
        public override Token CreateToken(TrieNode<ITokenFactory> context, string t)
            => new 仮定形動詞字句(t, verb);
    }

    /// <summary>
    /// 動詞否定仮定形字句 derives from 仮定形動詞字句, so a request for 仮定形動詞字句 accepts both this factory and
    /// ConditionalVerbFactory.
    /// </summary>
    internal class NegatedConditionalVerbFactory(動詞語 d)
        : TypedVerbTokenFactory<動詞否定仮定形字句>(d)
    {
        public override Token CreateToken(TrieNode<ITokenFactory> context, string t)
            => new 動詞否定仮定形字句(t, verb);
    }

    internal class PastVerbFactory(動詞語 d)
        : TypedVerbTokenFactory<動詞過去形字句>(d)
    {
        public override Token CreateToken(TrieNode<ITokenFactory> context, string t)
            => new 動詞過去形字句(t, verb);
    }

    internal class NominalizedVerbFactory(動詞語 d)
        : TypedVerbTokenFactory<動詞名詞化字句>(d)
    {

        public override Token CreateToken(TrieNode<ITokenFactory> context, string t)
            => new 動詞名詞化字句(t, verb);
    }

    /// <summary>
    /// 付帯連用形動詞字句 is a 連用形基底動詞字句 too, so a request for that base accepts this factory along with the
    /// two continuative ones.
    /// </summary>
    internal class AdverbialVerbFactory(動詞語 d)
        : TypedVerbTokenFactory<付帯連用形動詞字句>(d)
    {
        public override Token CreateToken(TrieNode<ITokenFactory> context, string t)
            => new 付帯連用形動詞字句(t, verb);
    }
}
