using System;
using XBRLConverter.Assertion.Taxonomy;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Formula;
using XBRLConverter.Assertion.Utilities;
using System.IO;
using System.Threading;
using System.Xml;
using XBRLConverter.Assertion.Expression;
using System.Globalization;

namespace XBRLConverter.Assertion.Facade
{
    /// <summary>
    /// Класс для подготовки данных и вычисления множества утверждений таксономии и их проверки
    /// </summary>
    public class AssertionEvaluator : IDisposable, IAssertionEvaluator
    {
        /// <summary>
        /// Обработчик URL
        /// </summary>
        private XmlUrlResolver urlResolver;
        /// <summary>
        /// Null only before the first access; the AddressChanger getter then substitutes a
        /// pass-through changer.
        /// </summary>
        private IAddressChanger addressChanger;

        /// <summary>
        /// Источник маркеров отмены для любой АСИНХРОННОЙ ОПЕРАЦИИ, запущенной на объекте.
        /// ток брать этот экземпляр, никогда не отменяйте этот токен
        /// </summary>
        public CancellationTokenSource CurrentAsyncOperationCancellationTokenSource { get; } = new CancellationTokenSource();

        /// <summary>
        /// Конструктор
        /// </summary>
        public AssertionEvaluator(IAddressChanger addressChanger, ITaxonomyInfo taxonomyInfoAdapter)
        {
            AddressChanger = addressChanger;
            TaxonomyInfo = taxonomyInfoAdapter;
        }

        /// <summary>
        /// Обработчик Url
        /// </summary>
        public IAddressChanger AddressChanger
        {
            // Reading this property also rebuilds the caching resolver each time.
            get
            {
                if (addressChanger == null)
                {
                    addressChanger = new DummyAddressChanger();
                }
                urlResolver = new XmlCachingResolver(addressChanger);
                return addressChanger;
            }

            set
            {
                // Null is rejected; a resolver is rebuilt for the new changer.
                addressChanger = value ?? throw new ArgumentNullException("AddressChanger");
                urlResolver = new XmlCachingResolver(addressChanger);
            }
        }
        /// <summary>
        /// Таксономия
        /// </summary>
        public ITaxonomyInfo TaxonomyInfo { set; get; }

        public XmlUrlResolver UrlResolver
        {
            get
            {
                if (urlResolver == null)
                {
                    // Returned without being stored, so every read before AddressChanger is
                    // accessed yields a fresh resolver.
                    return new XmlCachingResolver(AddressChanger);
                }
                return urlResolver;
            }

        }
        /// <summary>
        /// Создаёт и кэширует основную таксономию.
        /// </summary>
        /// <param name="fileName">основная (entry point) XBRL таксономия</param>
        /// <param name="showLabels">использовать метки таксономии</param>
        public void CreateDTS(string fileName, bool showLabels)
        {
            if (!File.Exists(fileName))
            {
                throw new ArgumentException("Файл не существует:" + fileName);
            }

            // Replaces the shared DTS singleton; all later processors use this instance.
            DTS.Instance = new DTS(fileName, UrlResolver, AddressChanger, TaxonomyInfo) { ShowLabels = showLabels };
        }
        /// <summary>
        /// Инициализация. Создает или берет из кеша основную таксономию. Создает экземпляр <seealso cref="FormulaProcessor"/>
        /// </summary>
        /// <param name="entryPoint">основная (entry point) XBRL таксономия</param>
        /// <returns></returns>
        public FormulaProcessor Init(string entryPoint, bool showLabels)
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // Taxonomy loading runs under the invariant culture so number and date parsing does
            // not vary with locale; the caller's culture is restored in finally.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                // The cached DTS is reused only when both entry point and label setting match;
                // otherwise it is rebuilt.
                if ((entryPoint != DTS.Instance?.EntryPoint) ||
                    (showLabels != DTS.Instance?.ShowLabels))
                {
                    CreateDTS(entryPoint, showLabels);
                }
                return new FormulaProcessor(DTS.Instance, CurrentAsyncOperationCancellationTokenSource);
            }
            catch
            {
                throw;
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
        /// <summary>
        /// Создает DOM документ из потока. Кеширует факты.
        /// </summary>
        /// <param name="instance">XBRL instance</param>
        public void LoadXBRLInstance(Stream instance)
        {
            InstanceDocument.CreateInstanceDocument(instance, UrlResolver);
        }

        public void Dispose()
        {
            // Clears shared singletons, which affects every other user of the same DTS, instance
            // or context cache.
            DTS.Instance.Clear();
            InstanceDocument.Instance.Clear();
            XPath2ExpressionContextFactory.Instance.Clear();
        }
    }
}
