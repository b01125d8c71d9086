/*
 * Two settable flags, IsEnabled and WasConnected, for the block filter.
 */
namespace WindowsService.Foundation.Wfp
{
    internal interface IBlockFilterPropertiesProvider
    {
        bool IsEnabled { get; set; }
        bool WasConnected { get; set; }
    }
}
