/*
 * Builds, stores and serves table structures for taxonomy entry points. Roles, global parameter
 * names and tables are read from storage keyed by taxonomy version and escaped entry point; on a
 * miss, a loading request is queued through Monitoring with one delegate that rechecks storage and
 * another that builds every table from the taxonomy currently held by TaxonomyReader, creates
 * union controls, saves tables, roles, expressions and global parameter names, then clears the
 * reader. Table requests check that the role exists, read the stored table and, when parameters or
 * a context period are given, fill in labels and periods. It also finds an XSD file by the date in
 * an entry point and maps all tables to Excel structures.
 */
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using XBRLCoreException.Exceptions;
using XBRLCoreDomain;
using XBRLCoreDomain.Period;
using XBRLCoreDomain.Table;
using XBRLCoreService.DTO;
using XBRLCoreService.Implementations.Caching;
using XBRLCoreService.Implementations.IO;
using XBRLCoreService.Implementations.Taxonomy;
using XBRLCoreService.Interfaces.Caching;
using XBRLCoreService.Interfaces.Taxonomy;
using XBRLCoreService.Interfaces.XRBL;
using XBRLCoreService.Mappers;
using XBRLCoreService.Providers;
using XBRLCoreService.Scheduler;
using XBRLCoreService.Utilities;
using XBRLTaxonomy.Taxonomy.Table;

namespace XBRLCoreService.Implementations.XRBL
{
    public class StructureTableService : IStructureTableService
    {
        private readonly ILabelService labelService;
        private readonly IPeriodService periodService;
        private readonly IEntryPointService entryPointTreeService;
        private readonly ITaxonomyService taxonomyService;
        private readonly IStorage storage;
        private readonly IUnionControlService unionControlService;
        private readonly IEvaluatorService taxonomyEvaluator;
        /// <summary>
        /// headerNodesProvider keeps state between calls: HasOpen reflects the most recent
        /// CreateHeaderItems call, so it must be read right after each axis is built.
        /// </summary>
        private readonly CellsProvider cellsProvider = new();
        private readonly HeaderItemsProvider headerNodesProvider = new();

        public StructureTableService(IServiceProvider serviceProvider)
        {
            unionControlService = serviceProvider.GetService<IUnionControlService>();
            labelService = serviceProvider.GetService<ILabelService>();
            periodService = serviceProvider.GetService<IPeriodService>();
            storage = serviceProvider.GetService<IStorage, EntityFileStorage>();
            taxonomyEvaluator = serviceProvider.GetService<IEvaluatorService, EvaluatorService>();
            entryPointTreeService = serviceProvider.GetService<IEntryPointService>();
            taxonomyService = serviceProvider.GetService<ITaxonomyService>();
        }
        public async Task<IEnumerable<Role>> GetRolesAsync(string entryPoint)
        {
            var taxonomyVersion = await taxonomyEvaluator.EvaluateTaxonomyAsync(entryPoint);
            return await GetRolesAsync(taxonomyVersion, entryPoint);
        }
        public async Task<IEnumerable<Role>> GetRolesAsync(string taxonomyVersion, string entryPoint)
        {
            // The escaped entry point is the storage key; the unescaped one is only handed to the
            // loading request.
            var entryPointSafe = entryPoint.ShieldingSlash();
            var roles = await storage.GetObjectAsync<IEnumerable<Role>>(taxonomyVersion, entryPointSafe);
            if (roles == null)
            {
                // On a storage miss the request is queued: the first delegate rechecks storage,
                // the second builds and saves everything, then re-reads the roles rather than
                // returning them directly.
                return await Monitoring<IEnumerable<Role>>.AddTaskAsync(new LoadingRequest<IEnumerable<Role>>(
                    taxonomyVersion,
                    entryPoint,
                    async () =>
                    {
                        return await storage.GetObjectAsync<IEnumerable<Role>>(taxonomyVersion, entryPointSafe);
                    },
                    async () =>
                    {
                        await LoadAllStructureTablesFromTaxonomy(taxonomyVersion, entryPointSafe);
                        return await storage.GetObjectAsync<IEnumerable<Role>>(taxonomyVersion, entryPointSafe);
                    },true));
            }
            return roles;
        }

        public async Task<Stream> GetXsdTax(string entryPoint)
        {
            Stream xsdStream;
            // Expects a yyyy-mm-dd group in the entry point; its digits become "YYYYMMDD." with a
            // trailing dot, used to pick the XSD directory.
            var yearPattern = @"(\d{4})-(\d{2})-(\d{2})";
            string dateString;

            // Поиск совпадений с использованием регулярного выражения
            var match = Regex.Match(entryPoint, yearPattern);

            if (match.Success)
            {
                // Формирование строки из цифр в найденном имени
                dateString = $"{match.Groups[1].Value}{match.Groups[2].Value}{match.Groups[3].Value}.";
            }
            else
            {
                throw new TaxonomyException(System.Net.HttpStatusCode.NotFound, $"Не правильный формат точки входа. В наименовании не хватает даты");
            }

            // Matches any directory under xsd_tax whose name contains that digit string.
            var directories = Directory.GetDirectories(IOProvider.IO.Combine(IOProvider.IO.BaseDirectory, "xsd_tax"), "*" + dateString + "*");
            if (directories.Length == 0)
            {
                throw new TaxonomyException(System.Net.HttpStatusCode.NotFound, $"Не найден xsd для точки входа {entryPoint}");
            }
            // Picks the directory whose suffix after the last dot is the largest integer, e.g.
            // ".12" over ".3"; a non-numeric suffix makes int.Parse throw.
            var lastDirectory = directories.MaxBy(d => int.Parse(d.Substring(d.LastIndexOf(".") + 1)));
            var files = Directory.GetFiles(lastDirectory, "*.xsd");

            // For an entry point ending in "abc.xsd" the base name is "abc", so "abc.xsd" or
            // "abc_schema.xsd" match, case-insensitive.
            var baseName = Path.GetFileNameWithoutExtension(Path.GetFileName(entryPoint));

            // Регулярное выражение для поиска файла
            var regex = new Regex($"^{Regex.Escape(baseName)}(_[Ss]chema)?\\.xsd$", RegexOptions.IgnoreCase);

            // The first matching file in Directory.GetFiles order wins.
            foreach (var file in files)
            {
                if (regex.IsMatch(Path.GetFileName(file)))
                {
                    // Открытие файла и возврат потока
                    using var fileStream = new FileStream(file, FileMode.Open, FileAccess.Read);
                    // Создаем MemoryStream для копии файла в памяти
                    var memoryStream = new MemoryStream();
                    // Копируем данные из файла в память
                    await fileStream.CopyToAsync(memoryStream);
                    // The file is copied to memory so its handle closes on return; the caller gets
                    // a stream at position 0 and owns it.
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    xsdStream = memoryStream;
                    return xsdStream;
                }
            }
            throw new TaxonomyException(System.Net.HttpStatusCode.NotFound, $"Не найден xsd для точки входа {entryPoint}");

        }

        /// <summary>
        /// Same read-or-load flow as GetRolesAsync, reading string values from the same version and
        /// escaped entry point key.
        /// </summary>
        public async Task<IEnumerable<string>> GlobalParametersAsync(string entryPoint)
        {
            var entryPointSafe = entryPoint.ShieldingSlash();
            IEnumerable<string> globalParamNames;
            var taxonomyVersion =await taxonomyEvaluator.EvaluateTaxonomyAsync(entryPoint);
            globalParamNames = await storage.GetObjectAsync<IEnumerable<string>>(taxonomyVersion, entryPointSafe);
            if (globalParamNames == null)
            {
                return await Monitoring<IEnumerable<string>>.AddTaskAsync(new LoadingRequest<IEnumerable<string>>(
                        taxonomyVersion,
                        entryPoint,
                        async () =>
                        {
                            return await storage.GetObjectAsync<IEnumerable<string>>(taxonomyVersion, entryPointSafe); 
                        },
                        async () =>
                        {
                            // The loader escapes the entry point itself before saving.
                            await LoadAllStructureTablesFromTaxonomy(taxonomyVersion, entryPoint);
                            return await storage.GetObjectAsync<IEnumerable<string>>(taxonomyVersion, entryPointSafe);
                        },true));
            }
            return globalParamNames;
        }

        public async Task<TreeBasedTable> StructureTableAsync(string taxonomyVersion ,string entryPoint, Role role, ContextPeriod contextPeriod, Dictionary<string, string> repParams)
        {
            var roles = await GetRolesAsync(taxonomyVersion, entryPoint);
            // Fetching roles can trigger the full load, so the stored table should exist once the
            // role is known.
            if(!roles.Any(x=>x.Name==role.Name))
            {
                throw new RoleCasheException(System.Net.HttpStatusCode.NotFound, $"Раздел {role.Name} не найден в точке входа {entryPoint}.");
            }

            // Попытка получить объект из хранилища
            var entityTable = await storage.GetObjectAsync<TreeBasedTable>(taxonomyVersion, entryPoint.ShieldingSlash(), role.Name.ShieldingSlash().Cut(100));
            var resultTable = entityTable ?? throw new CacheException(System.Net.HttpStatusCode.InternalServerError, $"Не удалось получить раздел {role.Name} для точки входа {entryPoint}. Попробуйте очистить кэш и повторить запрос.");
            var evaluationalInfo = new EvaluationalInformation(taxonomyVersion, entryPoint, repParams);
            // With no parameters and no context period, the stored table is returned without
            // labels or periods; labels are always set before periods.
            if (repParams.Count != 0|| contextPeriod!=null)
            {
                // Установка меток и периодов для таблицы
                await labelService.SetLabelsAsync(evaluationalInfo, resultTable);
                await periodService.SetPeriodAsync(evaluationalInfo, resultTable, contextPeriod);
            }
            return resultTable;
        }
        public async Task<TreeBasedTable> StructureTableAsync(string entryPoint, Role role, ContextPeriod contextPeriod, Dictionary<string, string> repParams)
        {
            var taxonomyVersion = await taxonomyEvaluator.EvaluateTaxonomyAsync(entryPoint);
            return await StructureTableAsync(taxonomyVersion, entryPoint, role, contextPeriod,repParams);
        }

        /// <summary>
        /// Tables are built one role at a time, and each call resolves the taxonomy version again.
        /// </summary>
        public async Task<IEnumerable<TreeBasedTable>> StructureTablesAsync(string entryPoint, ContextPeriod contextPeriod, Dictionary<string, string> repParams)
        {
            var tables = new List<TreeBasedTable>();
            var roles = await GetRolesAsync(entryPoint);
            foreach (var role in roles)
            {
                tables.Add(await StructureTableAsync(entryPoint, role, contextPeriod, repParams));
            }
            return tables;
        }

        // Метод для загрузки всех структур таблиц из таксономии
        private async Task LoadAllStructureTablesFromTaxonomy(string taxonomyVersion,string entryPoint)
        {
                // LoadStructureTableFromTaxonomy matches role.Name against Item1 of these entries.
                var roles = TaxonomyReader.Taxonomy.ListTables.Select(x => new Role(x.Item2, x.Item1));
                // Keyed by role name, so a repeated name keeps only the last table built.
                var tables = new ConcurrentDictionary<string, TreeBasedTable>();

                foreach (var role in roles)
                    {
                        var table = LoadStructureTableFromTaxonomy(role);
                        tables[role.Name] = table;
                    }
                
                
                // Создание контроля объединения на основе полученных таблиц
                unionControlService.CreateUnionControl(tables);

                var entryPointSafe = entryPoint.ShieldingSlash();
                foreach (var table in tables.Values)
                {
                    // Saved under the same cut role-name key that StructureTableAsync reads.
                    await storage.SaveObjectAsync(table, taxonomyVersion, entryPointSafe, table.Role.Name.ShieldingSlash().Cut(100));
                }
                await storage.SaveObjectAsync(roles, taxonomyVersion, entryPointSafe);
                await storage.SaveObjectAsync(TaxonomyReader.Taxonomy.Expressions,  taxonomyVersion, entryPointSafe);
                await storage.SaveObjectAsync(TaxonomyReader.Taxonomy.GlobalParamNames.AsEnumerable(), taxonomyVersion, entryPointSafe);
                // Every value saved above is read from TaxonomyReader, so clearing it must come
                // after all saves; a forced generation-0 collection follows.
                TaxonomyReader.Clear();
                GC.Collect(0, GCCollectionMode.Forced);
                GC.WaitForPendingFinalizers();
        }


        // Метод для загрузки структуры таблицы из таксономии
        private TreeBasedTable LoadStructureTableFromTaxonomy(Role role)
        {
            // The label comes from the first ListTables entry with this role name.
            role.Label = TaxonomyReader.Taxonomy.ListTables.FirstOrDefault(x => x.Item1 == role.Name).Item2;
            var model = new SModel(TaxonomyReader.Taxonomy, role.Name);
            // Only the first child is used, and it must be a TableSet with at least one table;
            // otherwise the load fails.
            if (model.Children.Count == 0)
            {
                throw new InvalidOperationException("Не найдено потомков для модели.");
            }

            var tableSet = model.Children[0] as TableSet;
            if (tableSet == null || tableSet.Tables.Count == 0)
            {
                throw new InvalidOperationException("Не найдено таблиц в наборе.");
            }

            var table = new TreeBasedTable(role);
            var bookmark = tableSet.Tables[0];

            // Создание элементов заголовка для строк, столбцов и Z осей
            table.Rows = CreateHeaderItems(bookmark, Axis.Y,table);
            table.Constraint.HasOpenRows=headerNodesProvider.HasOpen;
            table.Columns = CreateHeaderItems(bookmark, Axis.X,table);
            table.Constraint.HasOpenColumns = headerNodesProvider.HasOpen;
            table.ZAxies = CreateHeaderItems(bookmark, Axis.Z,table);

            //Формирование ячеек
            cellsProvider.PopulateCells(table);
            return table;
        }

        // Метод для создания элементов заголовка по заданной оси
        private HeaderItem[] CreateHeaderItems(Table bookmark, Axis axis,TreeBasedTable treeTable)
        {
            return headerNodesProvider.CreateHeaderItems(bookmark.Bd, axis,treeTable).ToArray();
        }

        /// <summary>
        /// Метод для получения словаря лейблов и таблиц в формате Excel
        /// </summary>
        /// <param name="entryPoint">Точка входа</param>
        /// <param name="periodEnd">Граница конца периода</param>
        /// <param name="periodStart">Граница начала периода</param>
        /// <returns>Словарь таблиц</returns>
        /// <exception cref="ParameterExeption"></exception>
        public async Task<Dictionary<string, TableStructure>> StructureTablesWithUTAsync(string entryPoint, string periodEnd, string periodStart)
        {
            // These two report parameters make repParams non-empty, so labels and periods are
            // always applied to each table.
            Dictionary<string, string> repParams = new() { { "refPeriodEnd", periodEnd}, { "RegStartDurYear", periodStart } };
            var tables = await StructureTablesAsync(entryPoint, null, repParams);
            Dictionary<string, TableStructure> excelTables = [];
            var taxonomyDescriptions = await taxonomyService.LoadedTaxonomiesAsync();
            var TaxonomyId = await entryPointTreeService.TaxonomyDescriptionByEntryPoint(entryPoint, taxonomyDescriptions);
            // Global labels are read under the version found from the loaded taxonomy
            // descriptions; null means nothing was stored for it.
            var globalLabels = await storage.GetObjectAsync<Dictionary<string, string>>(TaxonomyId.Version.ToString(), entryPoint.ShieldingSlash());
            if(globalLabels==null)
            {
                throw new ParameterExeption(System.Net.HttpStatusCode.NotFound, $"Не существует хранилища выражений для таксономии версии {TaxonomyId.Version}. Не была прочитана таксономия.");
            }
            var labelDictionary = globalLabels;
            foreach (var table in tables)
            {
                // Parent links are set before mapping, which works through the header tree.
                TreeCellsIterator.SetParentForChildrenInTree(table);
                
                //Создание словаря таблиц в формате Excel
                excelTables.Add(table.Role.Name, ExcelTableMapper.MapToExcelTable(table, labelDictionary));
            }
            return excelTables;
        }


    }
}
