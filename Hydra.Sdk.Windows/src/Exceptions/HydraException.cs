using System;

namespace Hydra.Sdk.Windows.Exceptions
{
    /// <summary>
    /// An error raised by the SDK or by the engine it drives.
    /// </summary>
    [Serializable]
    public class HydraException : Exception
    {
        public HydraException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
