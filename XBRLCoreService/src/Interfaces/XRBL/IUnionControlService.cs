using System.Collections.Concurrent;
using XBRLCoreDomain.Table;

namespace XBRLCoreService.Interfaces.XRBL
{
    /// <summary>
    /// Contract for flattening tree-based table structures into one combined control structure,
    /// kept apart by role.
    /// </summary>
    public interface IUnionControlService
    {
        /// <summary>
        /// Crea la estructura "Union Table" colapsando todas las tablas de estructuras en 3 columnas (Row, Father y Context) diferenciadas por Rol.
        /// </summary>
        /// <example>
        /// Las dimensiones como Party, Entity, Consolidated son manejadas como contexto.
        /// </example>
        /// <param name="tables">Estructuras Arboladas y normalizadas</param>
        void CreateUnionControl(ConcurrentDictionary<string, TreeBasedTable> tables);
    }
}
