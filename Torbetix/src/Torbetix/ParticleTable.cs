/*
 * Dictionary keyed by particle text that can also be looked up with an IPParticle. The Matching
 * methods first resolve the particle to the first existing key that it Contains, falling back to
 * the particle's own Text. They then apply the ordinary dictionary operation to that key.
 */
using System.Collections.Generic;

namespace Torbetix
{
    /// <summary>
    /// Names the indexer as the default member, so reflection sees Item as the default member of
    /// the class.
    /// </summary>
    [System.Reflection.DefaultMember("Item")]
    public class ParticleTable<T> : Dictionary<string, T>
    {
        /// <summary>
        /// Linear scan over the keys that returns true as soon as the particle contains one of
        /// them; an empty table gives false.
        /// </summary>
        public bool ContainsKey(IPParticle particle)
        {
            bool hit = false;

            foreach (string item in Keys)
            {
                if(particle.Contains(item))
                {
                    hit = true;
                    break;
                }
            }

            return hit;
        }

        internal void RemoveMatching(IPParticle key)
        {
            string str = getKey(key);
            if (str != null)
                Remove(str);
        }

        /// <summary>
        /// When several keys match, the winner depends on dictionary enumeration order. If no key
        /// matches, the result is key.Text, so AssignMatching then adds a new entry under that
        /// text.
        /// </summary>
        string getKey(IPParticle key)
        {
            string result = key.Text;

            foreach (var item in Keys)
            {
                if (key.Contains(item))
                {
                    result = item;
                    break;
                }
            }

            return result;
        }

        internal bool TryGetMatching(IPParticle key, out T value)
        {
            string str = getKey(key);
            // getKey returns null only when key.Text is null and no key matched.
            if (str == null)
            {
                value = default(T);
                return false;
            }
            return base.TryGetValue(str, out value);
        }

        internal void AssignMatching(IPParticle key, T value)
        {
            base[getKey(key)] = value;
        }

        /// <summary>
        /// Throws KeyNotFoundException when no key matches and the particle's Text is not itself a
        /// key.
        /// </summary>
        internal T GetMatching(IPParticle key)
        {
            var str = getKey(key);
            return base[str];
        }

        internal void SetMatching(IPParticle key, T value)
        {
            var str = getKey(key);
            base[str] = value;
        }
    }
}
