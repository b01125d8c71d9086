using System;

namespace Hydra.Sdk.Common.Extension
{
    /// <summary>
    /// Guard clauses used by the request parameters: each throws the exception it is given.
    /// </summary>
    public static class GuardExtensions
    {
        public static void ThrowIfNullOrEmpty(this string value, Exception exception)
        {
            if (string.IsNullOrEmpty(value))
                throw exception;
        }

        public static void ThrowIfNull(this object value, Exception exception)
        {
            if (value == null)
                throw exception;
        }

        public static void ThrowIf<T>(this T value, Func<bool> condition, Exception exception)
        {
            if (condition())
                throw exception;
        }
    }
}
