/*
 * Base for string-valued enumeration types whose members are public static fields. Equality,
 * hashing and ordering all use Value only, and DisplayName is the text form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Hydra.Sdk.Windows.Enum
{
    public abstract class Enumeration : IComparable
    {
        protected Enumeration(string name, string value)
        {
            DisplayName = name;
            Value = value;
        }

        public string Value { get; }

        public string DisplayName { get; }

        /// <summary>
        /// Every public static field declared on T itself must hold a T, or the Cast fails when the
        /// list is built.
        /// </summary>
        public static IEnumerable<T> GetAll<T>() where T : Enumeration
        {
            return typeof(T)
                .GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)
                .Select(f => f.GetValue(null))
                .Cast<T>()
                .ToList();
        }

        public override string ToString()
        {
            return DisplayName;
        }

        public override bool Equals(object obj)
        {
            var otherValue = obj as Enumeration;

            if (otherValue == null)
                return false;

            // Two subclasses that share a Value are still unequal, because their runtime types
            // must match as well.
            var typeMatches = GetType() == obj.GetType();
            var valueMatches = Value.Equals(otherValue.Value, StringComparison.Ordinal);

            return typeMatches && valueMatches;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public int CompareTo(object obj)
        {
            // Uses ordinal order, so uppercase letters sort before lowercase ones.
            return string.Compare(Value, ((Enumeration)obj).Value, StringComparison.Ordinal);
        }
    }
}
