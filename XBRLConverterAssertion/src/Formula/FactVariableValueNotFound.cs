/*
 * An XbrlException that carries its message plus the fact variable name given at construction.
 */
using System;
using XBRLConverter.Assertion.Utilities;

namespace XBRLConverter.Assertion.Formula
{
    public class FactVariableValueNotFound : XbrlException
    {
        /// <summary>
        /// Set only by the constructor, so handlers can read it but not change it.
        /// </summary>
        public String FactVariableName { get; private set; }
        public FactVariableValueNotFound(String message, String variableName)
            : base(message)
        {
            FactVariableName = variableName;
        }
    }
}
