/*
 * Particle contract with text, containment checks by string or particle, and copying names into a
 * list.
 */
namespace Torbetix
{
    using System.Collections.Generic;

    public interface IPParticle
    {
        bool Contains(string value);

        bool Contains(IPParticle key);

        void AddNamesTo(List<string> list);

        string Text { get; }
    }
}
