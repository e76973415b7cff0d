/*
 * Holds a report: the inherited description fields, default cell type settings, namespace
 * prefixes, open dimensions, units and fact data keyed by UniData. For JSON, Data itself is
 * ignored and the private Datas property carries the facts as a list of pairs, rebuilding the
 * dictionary on read. If Datas arrives as null after SetSourceFilePath was called, the setter
 * streams the pairs from that file instead.
 */
using Newtonsoft.Json;
using XBRLCoreDomain.Table.CellItem;

namespace XBRLCoreDomain.Report
{
    /// <summary>
    /// Отчет
    /// </summary>
    public sealed record Report : ReportDescription
    {
        /// <summary>
        /// Data has no initializer, so it stays null here and Datas serializes as null until
        /// something assigns it.
        /// </summary>
        public Report() : base()
        {
        }
        /// <summary>
        /// Copies the description fields and starts with an empty Data, unlike the parameterless
        /// constructor. It also clears the source path, so no file is read later.
        /// </summary>
        public Report(ReportDescription reportDescription) : base()
        {
            this.Identifier = reportDescription.Identifier;
            this.Id = reportDescription.Id;
            this.TaxonomyVersion = reportDescription.TaxonomyVersion;
            this.EntryPoint = reportDescription.EntryPoint;
            this.ContextPeriod = reportDescription.ContextPeriod;
            this.Parameters = reportDescription.Parameters;
            _sourceFilePath = null;
            Data = new Dictionary<UniData, CellValue>();
        }

        /// <summary>
        /// Описание типов ячейки
        /// </summary>
        private Dictionary<CellDataType, CellDataTypeValue> _cellDataTypeValue = new()
        {
            { CellDataType.Decimal, new CellDataTypeValue("2","pure",null) },
            {CellDataType.Integer, new CellDataTypeValue("0","pure",null) },
            {CellDataType.Monetary, new CellDataTypeValue("2","RUB",null) },
            {CellDataType.Other, new CellDataTypeValue() },
        };

        /// <summary>
        /// Описание типов ячейки
        /// </summary>
        public Dictionary<CellDataType, CellDataTypeValue> CellDataTypeValue
        {
            get { return _cellDataTypeValue; }
            set { _cellDataTypeValue = value; }
        }
        /// <summary>
        /// Список используемых префиксов и url дополнительных пространсв имен
        /// </summary>
        private Dictionary<string, string> _namespaces = new()
        {
            { "xsi",@"http://www.w3.org/2001/XMLSchema-instance" },
            { "xbrli",@"http://www.xbrl.org/2003/instance" },
            { "link",@"http://www.xbrl.org/2003/linkbase" },
            { "xlink",@"http://www.w3.org/1999/xlink" },
            { "iso4217",@"http://www.xbrl.org/2003/iso4217" },
            { "xbrldi",@"http://xbrl.org/2006/xbrldi" },
        };

        /// <summary>
        /// Список используемых префиксов и url дополнительных пространсв имен
        /// </summary>
        public Dictionary<string, string> Namespaces
        {
            get { return _namespaces; }
            set { _namespaces = value; }
        }

        /// <summary>
        /// Список использованных открытых ось
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> _openDimensions = new();
        /// <summary>
        /// Список использованных открытых ось
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> OpenDimensions
        {
            get { return _openDimensions; }
            set { _openDimensions = value; }
        }
        /// <summary>
        /// Список использованных единиц измерений
        /// </summary>
        private Dictionary<string, string> _units = new();
        /// <summary>
        /// Список использованных единиц измерений,где ключ - id в таблице taxonomy_units,а значение - путь отчета
        /// </summary>
        public Dictionary<string, string> Units
        {
            get { return _units; }
            set { _units = value; }
        }

        /// <summary>
        /// Фактические данные
        /// </summary>
        [JsonIgnore]  
        public Dictionary<UniData, CellValue>? Data { get; set; }

        /// <summary>
        /// Путь к файлу-источнику данных
        /// </summary>
        [JsonIgnore]
        private string? _sourceFilePath;

        [Newtonsoft.Json.JsonProperty("Datas")]
        private List<KeyValuePair<UniData, CellValue>>? Datas
        {
            get
            {
                // Flattening to pairs lets each UniData key be written as its own JSON object
                // rather than as a property name. A null Data yields null.
                return Data?.ToList();
            }
            set
            {
                // Rebuilds from the list, drops pairs with a null key and keeps the first of any
                // duplicate keys, so [(k,a),(k,b)] gives {k: a}.
                if (value != null)
                {
                    Data = new Dictionary<UniData, CellValue>();
                    foreach (var item in value)
                    {
                        if (item.Key != null && !Data.ContainsKey(item.Key))
                        {
                            Data[item.Key] = item.Value;
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(_sourceFilePath))
                {
                    // Читаем данные из файла-источника
                    Data = new Dictionary<UniData, CellValue>();
                    // The indexer overwrites, so in this branch a repeated key keeps its last
                    // value, unlike the list branch above.
                    foreach (var item in StreamedDataEnumerator(_sourceFilePath))
                    {
                        Data[item.Key] = item.Value;
                    }
                }
                else
                {
                    // With no list and no path, Data ends up empty rather than null.
                    Data = new Dictionary<UniData, CellValue>();
                }
            }
        }

        /// <summary>
        /// Устанавливает путь к файлу для ленивой загрузки данных
        /// </summary>
        public void SetSourceFilePath(string filePath)
        {
            // This must be called before Datas is assigned null for the file to be read. It does
            // not change data that is already loaded.
            _sourceFilePath = filePath;
        }
        
        /// <summary>
        /// Поток для десериализации данных без загрузки всего в память
        /// </summary>
        private IEnumerable<KeyValuePair<UniData, CellValue>> StreamedDataEnumerator(string path)
        {
            // The file stays open only while the sequence is being enumerated, and FileShare.Read
            // lets other readers open it at the same time.
            using var fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            using var sr = new StreamReader(fs);
            using var reader = new JsonTextReader(sr) { SupportMultipleContent = false };
            var serializer = new JsonSerializer
            {
                NullValueHandling = NullValueHandling.Include
            };

            while (reader.Read())
            {
                // Matches the first property named Datas at any nesting depth, not only at the
                // root.
                if (reader.TokenType == JsonToken.PropertyName && (string?)reader.Value == "Datas")
                {
                    reader.Read();
                    // If Datas holds anything but an array, such as null, break leaves the outer
                    // loop and the sequence ends empty.
                    if (reader.TokenType != JsonToken.StartArray) break;

                    while (reader.Read())
                    {
                        // The end of the Datas array ends the sequence, and the rest of the file
                        // is never read.
                        if (reader.TokenType == JsonToken.EndArray) yield break;
                        if (reader.TokenType == JsonToken.StartObject)
                        {
                            var item = serializer.Deserialize<KeyValuePair<UniData, CellValue>>(reader);
                            // A pair whose key and value both equal their defaults is skipped.
                            if (item.Equals(default(KeyValuePair<UniData, CellValue>))) continue;
                            yield return new KeyValuePair<UniData, CellValue>(item.Key, item.Value);
                        }
                        else
                        {
                            // Elements that are not objects, such as nulls or scalars, are
                            // skipped, and Skip passes over a nested array as a whole.
                            reader.Skip();
                        }
                    }
                }
            }
        }
    }
}
