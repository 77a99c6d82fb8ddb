/*
 * Exposes one .NET Type associated with the implementing object.
 */
namespace Torbetix
{
    using System;

    public interface ICorrespondType
    {
        Type CorrespondType { get; }
    }
}
