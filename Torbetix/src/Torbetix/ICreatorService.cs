namespace Torbetix
{
    /// <summary>
    /// Host service creating an object of a type T implementing IProduireClass from a
    /// PVariableName.
    /// </summary>
    public interface ICreatorService : IIreHostService
    {
        T CreateObject<T>(PVariableName 名前) where T : IProduireClass;
    }
}
