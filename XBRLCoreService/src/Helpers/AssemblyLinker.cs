using System.Reflection;

namespace XBRLCoreService.Helpers;

/// <summary>
/// Время сборки
/// </summary>
public static class AssemblyLinker
{
    /// <summary>
    /// Время записи файла сборки, "dd.MM.yyyy HH:mm:ss".
    /// </summary>
    public static string GetLinkerTime(Assembly assembly)
    {
        var path = string.IsNullOrEmpty(assembly.Location)
            ? Path.Combine(AppContext.BaseDirectory, assembly.GetName().Name + ".dll")
            : assembly.Location;
        return File.GetLastWriteTime(path).ToString("dd.MM.yyyy HH:mm:ss");
    }
}
