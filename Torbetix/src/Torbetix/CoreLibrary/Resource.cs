/*
 * Static operations on resources named in a 「利用する」 statement. Each one looks up the resource set
 * for the calling scope through the host's resource service. Reading text or bytes throws
 * ProduireException when the lookup returns null, and saving first asks the security service to
 * allow writing to the target path.
 */
#nullable enable
namespace Torbetix.CoreLibrary
{
    [種類(DocUrl = "/core/resource.htm")]
    [説明("「利用する」文で指定した素材を利用するための種類です。")]
    public class 素材リスト : IProduireStaticClass
    {
        [自分から]
        [手順名("文字列として", "取得")]
        public string 文字列として取得([を] string 名前, IScope scope)
        {
            string str = scope.Host.GetSerivce<IQualetroResourceService>().GetResourceFor(scope).GetText(名前);
            // A missing resource is reported by name rather than returned as null to the script.
            if (str == null)
            {
                throw new ProduireException("リソース " + 名前 + " の取得に失敗しました。");
            }
            return str;
        }

        [自分から]
        [手順名("バイナリ配列として", "取得")]
        public byte[] バイナリ配列として取得([を] string 名前, IScope scope)
        {
            byte[] bytes = scope.Host.GetSerivce<IQualetroResourceService>().GetResourceFor(scope).GetBytes(名前);
            if (bytes == null)
            {
                throw new ProduireException("リソース " + 名前 + " の取得に失敗しました。");
            }
            return bytes;
        }

        [自分から]
        public void 保存([を] string 名前, [へ] string 保存先, IScope scope)
        {
            IQualetroResource resourceFor = scope.Host.GetSerivce<IQualetroResourceService>().GetResourceFor(scope);
            // If Demand throws, Save is never reached, so nothing is written to a refused path.
            scope.Host.GetSerivce<IPSecurityService>().Demand(保存先, System.IO.FileAccess.Write);
            resourceFor.Save(名前, 保存先);
        }

    }
}
