namespace XBRLCoreService.Implementations.IO
{
    /// <summary>
    /// Тип хранилища (переменная окружения REPOSITORY_TYPE)
    /// </summary>
    public enum RepositoryType
    {
        Local,
        Minio,
        Gluster
    }
}
