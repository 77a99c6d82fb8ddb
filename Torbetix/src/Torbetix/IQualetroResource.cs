/*
 * Resource store contract: adding paths, reading bytes, text or data, caching results, saving and
 * clearing.
 */
namespace Torbetix
{
    public interface IQualetroResource
    {
        void Add(string path);

        byte[] GetBytes(string key);

        string GetText(string key);

        object GetData(string 名前);

        void Clear();

        void Save(string key, string path);

        void SetCache(string 名前, object result);
    }
}
