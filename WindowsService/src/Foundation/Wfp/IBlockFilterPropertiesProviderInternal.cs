/*
 * Adds change events for both flags, On methods taking the new bool value, and EnableSilently
 * beside the plain IsEnabled setter.
 */
using WindowsService.Foundation.Common;

namespace WindowsService.Foundation.Wfp
{
    internal interface IBlockFilterPropertiesProviderInternal : IBlockFilterPropertiesProvider
    {
        event ValueEventHandler<bool> IsEnabledChanged;
        event ValueEventHandler<bool> WasConnectedChanged;

        void OnIsEnabledChanged(bool isEnabled);
        void OnWasConnectedChanged(bool wasConnected);

        void EnableSilently();
    }
}
