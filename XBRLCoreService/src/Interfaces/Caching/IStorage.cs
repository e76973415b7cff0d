namespace XBRLCoreService.Interfaces.Caching
{
    /// <summary>
    /// Хранилище объектов: файл объекта определяется ключами и типом T
    /// </summary>
    public interface IStorage
    {
        /// <summary>Объект по ключам или null, если его нет</summary>
        Task<T?> GetObjectAsync<T>(params string[] keys);
        /// <summary>Объект по идентификатору; 404, если его нет</summary>
        Task<T?> FindObjectAsync<T>(string id);
        /// <summary>Все сохраненные объекты типа T</summary>
        IAsyncEnumerable<T> GetObjectsAsync<T>();
        Task SaveObjectAsync<T>(T obj, params string[] keys);
        Task<bool> ObjectExists<T>(string id);
        /// <summary>Путь к файлу с данными объекта</summary>
        string GetFileNameWithStoredData<T>(params string[] keys);
    }
}
