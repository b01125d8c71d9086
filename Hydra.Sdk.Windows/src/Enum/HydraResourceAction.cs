namespace Hydra.Sdk.Windows.Enum
{
    /// <summary>
    /// What the engine's fireshield did with a blocked resource; the engine's numeric code is kept
    /// as it comes.
    /// </summary>
    public enum HydraResourceAction
    {
    }
}
