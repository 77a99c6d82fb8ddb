namespace Torbetix
{
    using System;

    /// <summary>
    /// Service container that can also create an instance of a Type from an argument array.
    /// </summary>
    public interface ICreator : IIreServiceContainer
    {
        object CreateInstance(Type type, object[] args);
    }
}
