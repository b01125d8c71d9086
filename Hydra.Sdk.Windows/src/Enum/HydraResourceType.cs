namespace Hydra.Sdk.Windows.Enum
{
    /// <summary>
    /// Kind of a resource the engine's fireshield blocked; the engine's numeric code is kept as it
    /// comes.
    /// </summary>
    public enum HydraResourceType
    {
    }
}
