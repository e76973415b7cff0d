using XBRLCoreDomain;
using XBRLCoreDomain.Period;
using XBRLCoreDomain.Table;

namespace XBRLCoreService.Interfaces.XRBL
{
    /// <summary>
    /// Interface para el servicio de estructura de tablas de una taxonomía
    /// </summary>
    public interface IStructureTableService
    {
        /// <summary>
        /// Obtiene una lista de roles de XBRL según la última taxonomía disponible
        /// </summary>
        /// <param name="entryPoint">Archivo de schema de entrada</param>
        /// <returns>IEnumerable de <see cref="Role"/></returns>
        Task<IEnumerable<Role>> GetRolesAsync(string entryPoint);
        /// <summary>
        /// Obtiene una lista de roles de XBRL filtros por versión de taxonomía
        /// </summary>
        /// <param name="taxonomyVersion">Versión de la taxonomía</param>
        /// <param name="entryPoint">Archivo de schema de entrada</param>
        /// <returns>IEnumerable de <see cref="Role"/></returns>
        Task<IEnumerable<Role>> GetRolesAsync(string taxonomyVersion, string entryPoint);
        /// <summary>
        /// Devuelve el XSD de Filing Indicators 
        /// </summary>
        /// <param name="entryPoint"></param>
        /// <returns></returns>
        Task<Stream> GetXsdTax(string entryPoint);
        /// <summary>
        /// Obtiene estructura de un conjunto de datos
        /// </summary>
        /// <param name="taxonomyVersion">Versión de la Taxonomía</param>
        /// <param name="entryPoint">Archivo de schema de entrada</param>
        /// <param name="role">Rol con la definición de tablas</param>
        /// <param name="contextPeriod">Contexto con fechas para cálculos y rangos</param>
        /// <param name="repParams">Parámetros adicionales del entorno de ejecución</param>
        /// <returns>Arreglos de objetos <see cref="TreeBasedTable"/></returns>
        Task<TreeBasedTable> StructureTableAsync(string taxonomyVersion, string entryPoint, Role role, ContextPeriod contextPeriod, Dictionary<string, string> repParams);
        /// <summary>
        /// Obtiene estructura de un conjunto de datos por última versión de taxonomía
        /// </summary>
        /// <param name="entryPoint">Archivo de schema de entrada</param>
        /// <param name="role">Rol con la definición de tablas</param>
        /// <param name="contextPeriod">Contexto con fechas para cálculos y rangos</param>
        /// <param name="repParams">Parámetros adicionales del entorno de ejecución</param>
        /// <returns>Arreglos de objetos <see cref="TreeBasedTable"/></returns>
        Task<TreeBasedTable> StructureTableAsync(string entryPoint, Role role, ContextPeriod contextPeriod, Dictionary<string, string> repParams);
        /// <summary>
        /// Obtiene estructura de todos los roles.
        /// </summary>
        /// <param name="entryPoint">Archivo de schema de entrada</param>
        /// <param name="contextPeriod">Contexto con fechas para cálculos y rangos</param>
        /// <param name="repParams">Parámetros adicionales del entorno de ejecución</param>
        /// <returns>Instancias de <see cref="TreeBasedTable"/></returns>
        Task<IEnumerable<TreeBasedTable>> StructureTablesAsync(string entryPoint, ContextPeriod contextPeriod, Dictionary<string, string> repParams);

        /// <summary>
        /// Builds the table structures for every role of the entry point and returns them keyed in
        /// a dictionary. Unlike the other overloads, the period arrives as two separate strings,
        /// end first and then start, rather than as a context period, so callers must keep that
        /// argument order.
        /// </summary>
        Task<Dictionary<string,TableStructure>> StructureTablesWithUTAsync(string entryPoint, string periodEnd, string periodStart);

        /// <summary>
        /// Returns the names of the global parameters the entry point's taxonomy declares, as plain
        /// strings, so callers can learn which values to supply in the extra parameters passed to
        /// the table structure methods.
        /// </summary>
        Task<IEnumerable<string>> GlobalParametersAsync(string entryPoint);
    }
}
