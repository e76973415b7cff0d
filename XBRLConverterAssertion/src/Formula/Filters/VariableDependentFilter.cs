using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;


namespace XBRLConverter.Assertion.Formula.Filters
{
    /// <summary>
    /// Фильтер, зависимый от переменной фактов 
    /// </summary>
    public abstract class VariableDependentFilter : Filter
    {
        /// <summary>
        /// Имя переменной
        /// </summary>
        public string Variable { get; protected set; }

        /// <summary>
        /// Устанавливает текущий фактор
        /// </summary>
        /// <param name="modelFact"></param>
        public virtual void SetModelFact(FactItem modelFact)
        {

        }
        /// <summary>
        /// Проверяет соответствует ли фильтру текущий фактор
        /// </summary>
        /// <param name="currentFact">Текущий факт</param>
        /// <returns>true - соответствует, иначе - нет</returns>
        public virtual bool CheckMatch(FactItem currentFact)
        {

            // By default nothing matches; subclasses override this to accept facts.
            return false;
        }

        public VariableDependentFilter(Linkbase.Resource resource, DTS dts) : base(resource, dts)
        {

        }
    }
}
