using System.IO;
using System.Xml;
using XBRLConverter.Assertion.Formula;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.Facade
{
    /// <summary>
    /// Preparation steps: set AddressChanger, call Init to load or reuse the DTS, then
    /// LoadXBRLInstance before evaluating.
    /// </summary>
    public interface IAssertionEvaluator
    {
        /// <summary>
        /// Обработчик Url
        /// </summary>
        IAddressChanger AddressChanger { get; set; }

        /// <summary>
        /// Обработчик URL
        /// </summary>
        XmlUrlResolver UrlResolver { get; }

        /// <summary>
        /// Создает DTS таксономии
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="showLabels"></param>
        void CreateDTS(string fileName, bool showLabels);
        /// <summary>
        /// Создает DOM документ из потока. Кеширует факты.
        /// </summary>
        /// <param name="instance">XBRL instance</param>
        void LoadXBRLInstance(Stream instance);

        /// <summary>
        /// Инициализация. Создает или берет из кеша основную таксономию. Создает экземпляр <seealso cref="FormulaProcessor"/>
        /// </summary>
        /// <param name="entryPoint">основная (entry point) XBRL таксономия</param>
        /// <returns></returns>
        FormulaProcessor Init(string entryPoint, bool showLabels);
    }
}
