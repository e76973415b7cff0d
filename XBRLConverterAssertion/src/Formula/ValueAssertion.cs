/*
 * Evaluates a value assertion by binding its fact variables to facts and testing each acceptable
 * combination of those facts. EvaluateAssertion resets the per-run collections, evaluates the fact
 * variables, then lays them out in evaluation order as parallel lists of candidate facts and
 * names, resolving each variable-dependent filter to the earlier variable it reads. OrganizeCycle3
 * then grows combinations one variable at a time, stored as index arrays where -2 marks a variable
 * left to its fallback value. CheckFact3 decides whether a candidate fact may extend a
 * combination, and CheckIfSimilarCombinationExisis3 suppresses duplicates. Surviving combinations
 * become fact arrays passed to HandleNewCombinationExpression, and CleanDataStorage releases the
 * shared state when the run ends.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http.Headers;
using XBRLAssertion.Exception;
using XBRLConverter.Assertion.Expression;
using XBRLConverter.Assertion.Formula;
using XBRLConverter.Assertion.Formula.Filters;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;
using XBRLConverter.Assertion.Utilities;
using XPathParser;
using XPathParser.Api;
using DateTime = System.DateTime;
using Exception = System.Exception;
using File = System.IO.File;
using Task = System.Threading.Tasks.Task;

namespace XBRLConverter.Assertion.Formula {
    public class ValueAssertion : VariableSetAssertion {

        /// <summary>
        /// Set to null by CleanDataStorage at the end of each evaluation.
        /// </summary>
        internal XPathSelector? selector;
        /// <summary>
        /// Assigned at the start of EvaluateAssertion and read by the cancellation check and by
        /// OrganizeCycle3 when it hands combinations on, so neither may run before
        /// EvaluateAssertion has set it.
        /// </summary>
        internal FormulaProcessor? formulaProcessor;

        /// <summary>
        /// Для предотвращения проверки одних и тех же комбинаций и фактов
        /// </summary>
        public List<FactItem[]> HandledCombinations { get; set; }
    
        public ValueAssertion(Resource resourceAssertion, Dictionary<string, string> namespaces, DTS dts) : base(resourceAssertion, namespaces, dts)
        {
        }

        /// <summary>
        /// Throws XbrlException naming this assertion once the processor's cancellation token is
        /// signalled; when the processor has no token, nothing is checked. It is called between
        /// variables, for each candidate fact and for each final combination, so long searches can
        /// stop midway.
        /// </summary>
        private void CheckIfTimeoutOrCancellationRequested()
        {
            if (this.formulaProcessor.CancellationToken?.IsCancellationRequested == true)
            {
                throw new XbrlException("Пользователь запросил прерывание вычисления текущей формулы " + this.Id);
            }
        }

        public override void EvaluateAssertion(FormulaProcessor formulaProcessor, Action<string> log)
        {
            // Clears the per-run collections so facts, orders and combinations from an earlier
            // evaluation of this instance cannot mix into this one.
            variableItems.Clear();
            variableAsSequenceEntries.Clear();
            variableAsItem.Clear();
            variableNamesAsItem.Clear();
            dependencyGraph = new Graph();
            variableItemsEvaluationOrders.Clear();
            variableSequencesEvaluationOrders.Clear();
            VariableFallBack?.Clear();
            factXdmArrayToOriginalSequenceFacts?.Clear();

            this.formulaProcessor = formulaProcessor;

            // Passed by reference to HandleNewCombinationExpression for each combination
            // evaluated.
            int k = 1;

            // Namespaces are taken from the DTS formula set, replacing whatever the instance held
            // before.
            namespaces = VariableSet.dts.DtsFormula.Namespaces;

            dependencyGraph = new Graph();  

            // Aspect coverage recorded on a previous run is dropped so it is not mixed with this
            // run's.
            foreach (FactVariable fVar in FactVariables)
            {
                fVar.AspectsCoveredInFilter.Clear();
                fVar.AspectIncludeDimension.Clear();
                fVar.AspectExcludeDimension.Clear();
            }

            try
            {
                bool isSequence;
                string varName;

                // Fallback values are looked up by variable name throughout the combination
                // search, so the dictionary must exist even when no variable declares one.
                if (VariableFallBack == null)
                {
                    VariableFallBack = new Dictionary<string, XdmValue>();
                }

                try
                {
                    EvaluateFactVariables(variableItems, variableSequences);
                }
#pragma warning disable CA1031 // Do not catch general exception types
                catch (Exception e)
                {
                    // A failure while evaluating variables is logged against this assertion and
                    // counted as not satisfied. The return still passes through the finally block,
                    // which clears all per-run storage.
                    formulaProcessor.LogAssertionException(this, e, $"Assertion:" + Id + " message:" + e.Message);
                    formulaProcessor.assertionsNotSatisfied++;
                    k++;
                    return;
                }
#pragma warning restore CA1031 // Do not catch general exception types
                // When fact variables exist but none yielded items or sequences, no combination
                // can be formed, so the assertion is skipped without being counted either way.
                if (FactVariables.Count > 0 && variableItems.Count == 0 && variableSequences.Count == 0)
                {
                    return;
                }

                // Checked before the search starts; a cancellation here is not caught by the inner
                // handlers and reaches the caller.
                CheckIfTimeoutOrCancellationRequested();

                // One entry per fact variable, indexed by evaluation order; positions here line up
                // with variableAsItem and variableNamesAsItem, which are built in the same loop.
                solitaryFactVariable = new FactVariableCombinationData[FactVariables.Count];

                isSequence = false;
                varName = "";

                for (int i = 0; i < FactVariables.Count; i++)
                {
                    // Each position is looked up first among item-bound variables, then among
                    // sequence-bound ones; the map that holds it decides which collection supplies
                    // its candidate facts.
                    varName = "";

                    // Собираем информацию о связках факт-переменных. 
                    if (variableItemsEvaluationOrders.ContainsKey(i))
                    {
                        isSequence = false;
                        varName = variableItemsEvaluationOrders[i];
                    }
                    else if (variableSequencesEvaluationOrders.ContainsKey(i))
                    {
                        isSequence = true;
                        varName = variableSequencesEvaluationOrders[i];
                    }

                    solitaryFactVariable[i] = new FactVariableCombinationData()
                    {
                        Name = varName
                    };

                    solitaryFactVariable[i].SetVariable(GetFactVariable(solitaryFactVariable[i].Name, this));

                    // Функции зависят только от переменных-фактов, объявленных ранее
                    for (int j = 0; j < solitaryFactVariable[i].VariableDependentFilters.Count; j++)
                    {
                        // По умолчанию значение индекса отфильтрованных фактов по переменной = -1 (т.е. неопределена) до тех пор, пока она не станет определённой 
                        solitaryFactVariable[i].VariableDependentFilters[j].ModelVariableIndex = -1;

                        // Зависимая функция должна найти только тот индекс переменной перед собой, от которой она зависит
                        for (int b = 0; b < i; b++)
                        {
                            if (solitaryFactVariable[i].VariableDependentFilters[j].Filter is not null)
                            {
                                // Only positions before i are searched, and the first name equal
                                // to the filter's variable wins. Example: with evaluation order
                                // [a, b] and b filtered on a, the index becomes 0; had the filter
                                // named a variable evaluated after b, it would stay -1.
                                if (solitaryFactVariable[b].Name == solitaryFactVariable[i].VariableDependentFilters[j].Filter.Variable)
                                {
                                  solitaryFactVariable[i].VariableDependentFilters[j].ModelVariableIndex = b;
                                  break;
                                }
                            }
                        }

                        // An unresolved dependency raises an exception that the inner handlers do
                        // not catch, so it leaves EvaluateAssertion after the finally block has
                        // cleared storage.
                        if (solitaryFactVariable[i].VariableDependentFilters[j].ModelVariableIndex == -1)
                        {
                            // Ошибка! Зависимая функция не нашла переменную "перед" собой, как того требует спецификация.
                            throw new Exception("Переменная \"" + solitaryFactVariable[i].Name
                                                       + "\" зависит от переменной \"" + solitaryFactVariable[i].VariableDependentFilters[j].Filter.Variable + "\""
                                                       + ", но эта переменная ещё не подобрана!");
                        }
                    }

                    if (isSequence)
                    {
                        // A sequence-bound variable contributes the first fact of each of its
                        // sequences, so each sequence counts as one candidate in the combination
                        // search.
                        List<FactItem> faks = new List<FactItem>();

                        foreach (List<FactItem> fact in variableSequences[varName])
                        {
                            faks.Add(fact[0]);
                        }

                        variableAsItem.Add(faks);
                    }
                    else
                    {
                        variableAsItem.Add(variableItems[varName]);
                    }

                    // Names are added in the same order as the fact lists, so
                    // variableNamesAsItem[n] is the key for the fallback of variableAsItem[n].
                    variableNamesAsItem.Add(varName);
                }
                
#pragma warning disable CA1031 // Do not catch general exception types
                try
                {
                    HandledCombinations = new List<FactItem[]>();

                    // The array has one slot per variable and is refilled for each combination. A
                    // false result ends the run early; an exception, including the combination
                    // limit or a cancellation during the search, is logged here and does not
                    // propagate.
                    if (!OrganizeCycle3(ref k, new FactItem[variableAsItem.Count]))
                    {
                        return;
                    }
                }

                catch (Exception e)
                {
                    log($"Ошибка при проверке комбинаций:{Id} {Test} {e.Message}");
                    formulaProcessor.LogAssertionException(this, e, $"Ошибка при проверке комбинаций:{Id} {Test} {e.Message}");
                }
#pragma warning restore CA1031 // Do not catch general exception types

                // With no fact variables the search above does nothing, so the expression is
                // evaluated exactly once with an empty fact array.
                if (FactVariables.Count == 0)
                {
                    // Выполняем действие и над проверкой, что не содержит ни одной переменной

                    HandleNewCombinationExpression(formulaProcessor, ref k, Array.Empty<FactItem>());
                }
                
                return;
            }
            catch (System.Exception)
            {
                throw;
            }

            finally
            {
                // Runs on every exit, including early returns and rethrown exceptions, so fact
                // lists and combinations are not held between evaluations.
                CleanDataStorage();
            }
        }

        /// <summary>
        /// Empties the per-run collections and drops the graph, per-variable combination data and
        /// selector. The fallback dictionary is left in place and is cleared at the start of the
        /// next evaluation instead.
        /// </summary>
        private void CleanDataStorage()
        {
            variableItems.Clear();
            variableAsSequenceEntries.Clear();
            variableItemsEvaluationOrders.Clear();
            variableSequencesEvaluationOrders.Clear();
            variableSequences.Clear();

            variableAsItem.Clear();
            variableNamesAsItem.Clear();

            dependencyGraph = null;
            HandledCombinations?.Clear();
            solitaryFactVariable = null;

            selector = null;

            factXdmArrayToOriginalSequenceFacts?.Clear();
        }

        /// <summary>
        /// With no source, every one of the kol positions is -2, meaning no fact chosen for that
        /// variable. Otherwise the first kol entries of cur are copied into a new array, so later
        /// edits leave the source unchanged.
        /// </summary>
        private int[] CopyCombination(int kol, int[]? cur = null)
        {
            int[] neW = new int[kol];

            if (cur == null)
            {
                for (int i = 0; i < kol; i++)
                {
                    neW[i] = -2;
                }
            }

            else
            {
                for (int i = 0; i < kol; i++)
                {
                    neW[i] = cur[i];
                }
            }
            return neW;
        }

        /// <summary>
        /// Метод, проверяет, что комбинация уже создана или же ещё не создана
        /// </summary>
        private bool CheckIfSimilarCombinationExisis3(int numOfVariables, int[] currentCombination, List<int[]> handledCombinations)
        {
            // Starts the filter at position 0. Positions 0 through numOfVariables inclusive are
            // compared, so callers pass the index of the variable just added.
            return CheckIfSimilarCombinationExisis3(0, numOfVariables, currentCombination, handledCombinations);
        }

        /// <summary>
        /// Narrows the handled list one position at a time. A -2 in the current combination matches
        /// anything, any other value must be equal, and a stored -2 does not match a concrete
        /// current value. Example: current [3,-2,1] against [[3,5,1],[3,-2,2]] up to position 2
        /// keeps both at positions 0 and 1 and only [3,5,1] at position 2, so the result is true.
        /// </summary>
        private bool CheckIfSimilarCombinationExisis3(int numOfVariable, int numOfVariables, int[] currentCombination, List<int[]> handledCombinations)
        {
            // An empty list means nothing matched at an earlier position or nothing was stored
            // yet.
            if (handledCombinations.Count == 0)
            {
                return false;
            }

            List<int[]> handledCombinationsThatMatch;

            if (currentCombination[numOfVariable] == -2)
            {
                handledCombinationsThatMatch = handledCombinations;
            }
            else
            {
                handledCombinationsThatMatch = handledCombinations.Where(h => h[numOfVariable] == currentCombination[numOfVariable]).ToList();
            }

            if (numOfVariable < numOfVariables)
            {
                return this.CheckIfSimilarCombinationExisis3(numOfVariable + 1, numOfVariables, currentCombination, handledCombinationsThatMatch);
            }

            return handledCombinationsThatMatch.Count != 0;
        }

        /// <summary>
        /// Новая реализация втокого "if".
        /// </summary>
        private bool CheckFact3(int varIndex, int valIndex, int[] currentCombination, out bool rejectWholeCombination, out bool foundNewCombination, out int[] newCombination)
        {
            // A plain false rejects only this candidate. rejectWholeCombination tells the caller
            // to stop trying facts for this combination, and foundNewCombination means the
            // returned newCombination must be used instead of the caller's own copy.
            rejectWholeCombination = false;
            foundNewCombination = false;
            newCombination = CopyCombination(variableAsItem.Count);

            foreach (var item in solitaryFactVariable[varIndex].VariableDependentFilters)
            {
                // The filter reads the fact chosen for an earlier variable. If that variable is -2
                // in this combination, the outcome is the same for every candidate, so the whole
                // combination is rejected.
                if (currentCombination[item.ModelVariableIndex] != -2)
                {
                    item.Filter.SetModelFact(variableAsItem[item.ModelVariableIndex][currentCombination[item.ModelVariableIndex]]);

                    try
                    {
                        if (!item.Filter.CheckMatch(variableAsItem[varIndex][valIndex]))
                        {
                            return false;
                        }
                    }
                    catch (FactVariableValueNotFound)
                    {
                        // A FactVariableValueNotFound while matching is treated as a failure of
                        // the combination, not just of this candidate.
                        rejectWholeCombination = true;
                        return false;
                    }
                }
                else
                {
                    rejectWholeCombination = true;
                    return false;
                }
            }

            foreach (var item in solitaryFactVariable[varIndex].Variable.Filters)
            {
                // Other filters that depend on values of earlier variables receive the facts
                // chosen so far, indexed by variable position, with null where a variable is still
                // -2.
                if (item.DependOnFactVariableValue == true)
                {
                    if (item is not VariableDependentFilter)
                    {
                        FactItem[] modelFacts = new FactItem[varIndex];

                        for (int j = 0; j < varIndex; j++)
                        {
                            if (currentCombination[j] != -2)
                            {
                                modelFacts[j] = variableAsItem[j][currentCombination[j]];
                            }
                        }

                        try
                        {
                            if (!item.CheckMatch(this, variableAsItem[varIndex][valIndex], modelFacts))
                            {
                                return false;
                            }
                        }
                        catch (FactVariableValueNotFound)
                        {
                            rejectWholeCombination = true;
                            return false;
                        }
                    }
                }
            }

            // Implicit filtering compares uncovered aspects between the candidate and each fact
            // already chosen. A mismatch with a variable that has no fallback rejects the
            // candidate; with a fallback, that variable is left at -2 in newCombination and is
            // filled from its fallback later.
            if (ImplicitFiltering == true)
            {
                bool foundNotCoveredAspect = false;

                for (int i = 0; i < varIndex; i++)
                {
                    if (currentCombination[i] != -2)
                    {
                        if (!this.MatchUncoveredAspect(variableAsItem[varIndex][valIndex], variableAsItem[i][currentCombination[i]], this,
                                                    this.solitaryFactVariable[varIndex].Variable, this.solitaryFactVariable[i].Variable))
                        {
                            XdmValue? xdmValue;

                            if (!VariableFallBack.TryGetValue(variableNamesAsItem[i], out xdmValue))
                            {
                                return false;
                            }

                            // Обеспокоенность 3. Отдельно отметим случай, когда не применяется неявный фильтр по вине наличия заполнения из Fallback значения
                            foundNotCoveredAspect = true; 
                        }
                        else
                        {
                            // Only earlier variables whose facts agree with the candidate are kept
                            // in the regrouped combination.
                            newCombination[i] = currentCombination[i];
                        }
                    }
                }

                // Если не применяется неявный фильтр по вине наличия заполнения из Fallback значения, 
                // то отбрасываем целиком всю комбинацию, не создавая дополнительно объединённую из fallback и существующих фактов.
                if (foundNotCoveredAspect)
                {
                    // The candidate is kept only if at least one earlier chosen fact agreed with
                    // it. Example: with choices [4,7], where 4 matches and 7 mismatches but has a
                    // fallback, the result is [4,-2,candidate]; if neither matched, the candidate
                    // is rejected.
                    if (newCombination.Any(p => p != -2))
                    {
                        newCombination[varIndex] = valIndex;
                        foundNewCombination = true;
                        return true;
                    }

                    return false;
                }
            }
            // No implicit mismatch was found, so the caller builds the extended combination from
            // its own copy.
            return true;
        }

        /// <summary>
        /// a[n] holds index arrays covering variables 0 through n. Each is extended from a[n-1] by
        /// one fact of variable n or, where a fallback exists, by leaving that variable at -2.
        /// Combinations at the last level are then turned into facts and evaluated. Returns false
        /// only when HandleNewCombinationExpression does.
        /// </summary>
        private bool OrganizeCycle3(ref int k, FactItem[] cartesianProductItem)
        {
            // No variables means nothing to combine; EvaluateAssertion handles that case itself.
            if (variableAsItem.Count < 1)
            {
                return true;
            }

            // A variable with no candidate facts and no fallback can never be filled, so no
            // combination is formed, and returning true lets the run finish quietly.
            for (int counter = 0; counter < variableAsItem.Count; counter++)
            {
                if (variableAsItem[counter].Count == 0)
                {
                    XdmValue? fallbackValue;
                    if (!VariableFallBack.TryGetValue(variableNamesAsItem[counter], out fallbackValue))
                    {
                        return true;
                    }
                }
            }

            var a = new List<int[]>[variableAsItem.Count];
            var origin = CopyCombination(variableAsItem.Count);

            // Проверка ко всем первым фактам
            {
                if (a[0] == null)
                {
                    a[0] = new List<int[]>();
                }

                // Level 0 gets one combination per non-fallback fact of the first variable, for
                // example [i,-2,-2] with three variables.
                for (int i = 0; i < variableAsItem[0].Count; i++)
                {
                    // Обеспокоенность 4. Пропускаем проверки по fallback значениям переменных
                    if (variableAsItem[0][i].IsFallback)
                    {
                        continue;
                    }

                    // Особенность 1. Если факты не совместимы с первой переменной, то не записываем их вообще никуда! 
                    int[] newComb = this.CopyCombination(variableAsItem.Count);
                    newComb[0] = i;

                    a[0].Add(newComb);
                }
            }

            // This all -2 seed lets later levels start combinations without a fact for the first
            // variable. It is added whether or not that variable has a fallback; if the variable
            // has none, the combination is dropped at the final step.
            a[0].Add(CopyCombination(variableAsItem.Count));

            // Проверка по оставшимся фактам
            // Для каждого i-того возможного варианта состояния факт-переменной
            for (int nameCounter = 1; nameCounter < variableAsItem.Count; nameCounter++)
            {
                CheckIfTimeoutOrCancellationRequested();

                // A null previous level means there is nothing to extend, so this level is
                // skipped.
                List<int[]>? prevWKnownFacts = a[nameCounter - 1];

                if (prevWKnownFacts != null)
                {
                    var curB = new List<int[]>();

                    int itrCheckpoint = 0;

                    // Для каждого существующего варианта комбинаций факт-переменных
                    foreach (int[] curComb in prevWKnownFacts)
                    {
                        // Если выполнено много итераций - выдаём ошибку и выходим из данной функции
                        {
                            // Counts combinations taken from the previous level. Taking the
                            // 10,001st raises ValidationException, which EvaluateAssertion logs as
                            // a combination error.
                            if (++itrCheckpoint > 10_000)
                            {
                                throw new ValidationException("Слишком много комбинаций. Проверьте правильность контроля.");
                            }
                        }

                        bool foundNewCombination = false;

                        // Надо проверить комбинацию curComb с новой переменной variableAsItem[nameCounter]
                        for (int value = 0; value < variableAsItem[nameCounter].Count; value++)
                        {
                            CheckIfTimeoutOrCancellationRequested();

                            bool isRejectCurComb;

                            // Обеспокоенность 2. Надо сделать проверку, что в комбинации найден хотя бы один действительный факт. Выполняем в конце блока в соответствующем месте.

                            if (CheckFact3(nameCounter, value, curComb, out isRejectCurComb, out bool foundNewCombNoCheckingDupl, out int[] newCombination))
                            {
                                int[]? newComb = null;

                                if (foundNewCombNoCheckingDupl && nameCounter == variableAsItem.Count - 1)
                                {
                                    // Если мы нашли новую комбинацию и последняя переменная, проверяем, что её ранее мы не добавляли. 
                                    // Если выполняется, что добавляем.

                                    curB.Add(newCombination);
                                }
                                else
                                {
                                    if (!foundNewCombNoCheckingDupl)
                                    {
                                        newComb = this.CopyCombination(variableAsItem.Count, curComb);
                                        newComb[nameCounter] = value;
                                    }
                                }

                                if (a[nameCounter] == null)
                                {
                                    a[nameCounter] = new List<int[]>();
                                }

                                if (newComb != null)
                                {
                                    // Skipped when a stored combination already agrees on every
                                    // non -2 position up to this variable.
                                    if (!this.CheckIfSimilarCombinationExisis3(nameCounter, newComb, a[nameCounter]))
                                    {
                                        #region Особенность и обеспокоенность, потенциальный источник неожиданного завершения цикла!!! Присмотрись!

                                        a[nameCounter].Add(newComb);

                                        foundNewCombination = true;

                                        #endregion
                                    }
                                }
                            }
                            else
                            {
                                // Once the combination itself is rejected, the remaining facts of
                                // this variable are not tried for it.
                                if (isRejectCurComb == true)
                                {
                                    break;
                                }
                            }
                        }

                        if (a[nameCounter] == null)
                        {
                            a[nameCounter] = new List<int[]>();
                        }

                        // If no fact of this variable was added for curComb and the variable has a
                        // fallback, curComb is carried forward with this variable left at -2.
                        // Example: [3,-2] is not added when [3,5] is already stored, because -2
                        // matches any value.
                        if (!foundNewCombination)
                        {
                            XdmValue? fallbackValue;

                            if (VariableFallBack.TryGetValue(variableNamesAsItem[nameCounter], out fallbackValue))
                            { 
                                // Обеспокоенность 4. Если нет fallback-значения, то пропускаем эту комбинацию.
                               
                                if (!curComb.Equals(origin))
                                {
                                    if (!this.CheckIfSimilarCombinationExisis3(nameCounter, curComb, a[nameCounter]))
                                    {
                                        a[nameCounter].Add(curComb);
                                    }
                                }
                            }
                        }
                    }

                    // В конце добавляем созданные только что комбинации
                    foreach (var val in curB)
                    {
                        // Regrouped combinations from the last level are merged after all others,
                        // using the same duplicate check.
                        if (!this.CheckIfSimilarCombinationExisis3(nameCounter, val, a[nameCounter]))
                        {
                            a[nameCounter].Add(val);
                        }
                    }

                    // Before the last level, a variable with a fallback also gets an all -2
                    // combination, so the next level can start from the following variable. At the
                    // last level such a combination would hold no real fact and would be
                    // discarded.
                    if (nameCounter != variableAsItem.Count - 1)
                    {
                        if (VariableFallBack.TryGetValue(variableNamesAsItem[nameCounter], out _))
                        {
                            // Обеспокоенность 4. Если нет fallback-значения, то пропускаем эту комбинацию.

                            var combWValue = this.CopyCombination(variableAsItem.Count);
                            a[nameCounter].Add(combWValue);
                        }
                    }
                }
            }

            // Only combinations of the last level, which cover every variable, are evaluated.
            var currentCombinations = a[variableAsItem.Count - 1];

            if (currentCombinations != null)
            {
                foreach (int[] curComb in currentCombinations)
                {
                    CheckIfTimeoutOrCancellationRequested();
                    
                    bool validCombinationExists = true;
                    bool foundRegularValue = false;

                    // Each -2 position is filled with a new fact wrapping that variable's fallback
                    // value, and a -2 without a fallback drops the combination. The same
                    // cartesianProductItem array is refilled for every combination.
                    for (int i = 0; i < variableAsItem.Count; i++)
                    {
                        if (curComb[i] == -2)
                        {
                            XdmValue? fallbackValue;
                            if (VariableFallBack.TryGetValue(variableNamesAsItem[i], out fallbackValue))
                            {
                                cartesianProductItem[i] = new FactItem(fallbackValue);
                            }
                            else
                            {
                                validCombinationExists = false;
                                break;
                            }
                        }
                        else
                        {
                            foundRegularValue = true;
                            cartesianProductItem[i] = variableAsItem[i][curComb[i]];
                        }
                    }

                    // Обеспокоенность 2.
                    if (validCombinationExists && foundRegularValue)
                    {
                        // Combinations made only of fallback values are not evaluated. A false
                        // result from the handler skips the remaining combinations and is passed
                        // back to EvaluateAssertion, which then returns.
                        if (HandleNewCombinationExpression(this.formulaProcessor, ref k, cartesianProductItem) == false)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }
    }
}
