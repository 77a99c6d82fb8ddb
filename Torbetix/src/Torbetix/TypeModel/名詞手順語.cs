/*
 * Verb entry for noun-form procedures that starts with an empty overload collection and supplies a
 * NounProcedureFactory as its handler.
 */
using App.Invocation;
using Bindings;

namespace Torbetix.TypeModel;

public class 名詞手順語 : 動詞語
{
    #region IProduireVerb2 メンバ

    internal 名詞手順語(string verbString, string yomi) : base(verbString, yomi, new OverloadCollection())
    {
    }

    internal override VerbTokenFactoryBase CreateVerbHandler()
        => new NounProcedureFactory(this);

    #endregion
}
