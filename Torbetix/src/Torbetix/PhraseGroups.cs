using System.Resources;

namespace Torbetix;

public enum PhraseGroups
{
    /// <summary>
    /// Implicitly zero, so default(PhraseGroups) and unassigned fields equal this member.
    /// </summary>
    なし,
    SpaceRemark,
    SpaceRemarkNewLine,
    加減演算,
    乗除演算,
    冪乗剰余演算,
    論理積演算,
    論理和演算,
    アンパサンド字句,
    シフト演算子,
}
