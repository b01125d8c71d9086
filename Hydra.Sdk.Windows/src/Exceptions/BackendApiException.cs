using System;

namespace Hydra.Sdk.Windows.Exceptions
{
    /// <summary>
    /// A backend call that could not be made.
    /// </summary>
    [Serializable]
    public class BackendApiException : Exception
    {
    }
}
