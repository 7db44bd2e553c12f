namespace Dormeto.Services
{
    /// <summary>
    /// Data store.
    /// </summary>
    public interface IDataStore<T>
    {
    }
}
