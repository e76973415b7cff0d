using XBRLConverter.Assertion.Linkbase;

namespace XBRLConverter.Assertion.XbrlDimension
{
    /// <summary>
    /// Представляет связи Таксономии согласно Разделу 2.6.1 DRS(Правила построения DRS).
    /// </summary>
    public class DRSRelationship
    {
        /// <summary>
        /// Исходная роль.
        /// </summary>
        public virtual string SourceRole { get; set; }

        /// <summary>
        /// Целевая роль.
        /// </summary>
        public System.Uri TargetRole { get; set; }

        /// <summary>
        /// Эффективная роль.
        /// </summary>
        public string EffectiveRole { get; set; }

        /// <summary>
        /// Свойство, атрибуты которого применяются к связи как к действующим правилам.
        /// </summary>
        public Arc ArcCR { get; set; }
    }
}
