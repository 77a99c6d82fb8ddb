/*
 * Global commands for creating and cloning. Both creation verbs end in PTypeName.CreateObject with
 * the given name, and cloning calls ICloneable.Clone on the target.
 */
using System;

#nullable enable
namespace Torbetix.CoreLibrary
{
    [種類("共通命令", DocUrl = "/core/core.htm")]
    public class 共通命令 : IProduireGlobalClass
    {
        [動詞("作る")]
        [部品生成]
        [特殊手順(SpecialMethods.Create)]
        public IProduireValue 作る([という, 省略] PVariableName 名前, [を] PTypeName 種類名)
        {
            return 種類名.CreateObject<IProduireValue>(名前);
        }

        [動詞("作る")]
        [部品生成]
        [特殊手順(SpecialMethods.Create)]
        [除外] // 基本文法.作る2 と同じ手順
        public IProduireValue 作る2([として] PVariableName 名前, [を] PTypeName 種類名)
        {
            // Differs from 作る only in taking the name with the として particle instead of という, and it
            // is marked 除外.
            return 作る(名前, 種類名);
        }

        [手順名("クローンを", "作る")]
        [除外] // 基本文法.クローンを作る と同じ手順
        public object クローンを作る([から] ICloneable 対象)
        {
            return 対象.Clone();
        }

    }
}
