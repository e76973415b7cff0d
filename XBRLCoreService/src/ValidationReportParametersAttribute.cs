/*
 * Validates report parameters given as a string dictionary: every value must be a date in exact
 * yyyy-MM-dd form under the invariant culture. A failure is reported by throwing an exception
 * rather than by returning a failed ValidationResult.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Net;
using XBRLCoreException.Exceptions;

namespace XBRLCoreService
{
    public class ValidationReportParametersAttribute : ValidationAttribute
    {
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            CheckCorrectRepParams(value);

            return ValidationResult.Success;
        }

        public void CheckCorrectRepParams(object reportDTO)
        {
            // A value of any other type, null included, passes without a check, and an empty
            // dictionary also passes.
            if (reportDTO is Dictionary<string, string> dictionary)
            {
                var incorrectParams = new List<string>();

                foreach (var pair in dictionary)
                {
                    if (!DateTime.TryParseExact(pair.Value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var res))
                        incorrectParams.Add(pair.Key);
                }

                // All bad keys are gathered before throwing, so one UnprocessableEntity error
                // lists every failing parameter name.
                if (incorrectParams.Count > 0)
                {
                    throw new XbrlCoreException(System.Net.HttpStatusCode.UnprocessableEntity, $"Значение не соответствует формату ГГГГ-ММ-ДД для параметров: {string.Join(", ", incorrectParams)}");
                }
            }

        }
    }
}
