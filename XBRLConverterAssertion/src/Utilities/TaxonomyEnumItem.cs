/*
 * Base for enumeration-like values identified by a taxonomy name, a display name and an integer
 * value. Each instance built with the three-argument constructor registers itself in one static
 * dictionary shared by all derived classes and keyed by taxonomy name. Parse and the explicit
 * string conversion look instances up there, and equality and hashing use only the integer value.
 */
using System;
using System.Collections.Generic;

namespace XBRLConverter.Assertion.Utilities
{
    public abstract class TaxonomyEnumItem
    {
        protected TaxonomyEnumItem(int value, string taxonomyName, string displayName)
        {
            this.value = value;
            this.taxonomyName = taxonomyName;
            this.displayName = displayName;
            // Registration happens during construction, so a second instance with the same
            // taxonomy name, in any subclass, makes Dictionary.Add throw, and so does a null name.
            // Instances made with the parameterless constructor are never registered.
            TaxonomyEnumItem.instance.Add(this.taxonomyName, this);
        }
        protected TaxonomyEnumItem() { }

        protected string displayName;
        protected string taxonomyName;
        protected int value;
        protected static readonly Dictionary<string, TaxonomyEnumItem> instance = new Dictionary<string, TaxonomyEnumItem>();

        public override string ToString()
        {
            return displayName + " " + "(" + taxonomyName + ")";
        }

        public static TaxonomyEnumItem Parse(string taxonomyName)
        {
            TaxonomyEnumItem result = null;
            var success = false;
            // Linear scan with an ordinal, case-sensitive comparison; an unknown or null name
            // leaves success false and leads to the ArgumentException below.
            foreach (var kvp in TaxonomyEnumItem.instance)
            {
                success = kvp.Key.Equals(taxonomyName, StringComparison.Ordinal);
                if (success)
                {
                    result = kvp.Value;
                    break;
                }
            }
            if (!success)
            {
                throw new ArgumentException($"{taxonomyName} не является допустимым значением для преобразования к {typeof(TaxonomyEnumItem)}.");
            }
            return result;
        }

        public static explicit operator TaxonomyEnumItem(string taxonomyName)
        {
            return Parse(taxonomyName);
        }

        public override int GetHashCode()
        {
            return this.value;
        }

        /// <summary>
        /// Two items with the same value are equal even when their names or subclasses differ.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            var objAsTaxonomyItem = obj as TaxonomyEnumItem;
            if (objAsTaxonomyItem == null)
                return false;
            else
                return this.value.Equals(objAsTaxonomyItem.value);
        }
    }
}
