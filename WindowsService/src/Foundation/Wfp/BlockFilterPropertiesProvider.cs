/*
 * Holds two flags for a block filter, IsEnabled and WasConnected, and raises a change event only
 * when a setter really changes a flag. Each setter stores the new value first and then calls the
 * explicit internal interface method, which emits the matching event through SafeEmit, so handlers
 * read the updated property. EnableSilently sets the enabled flag with no event.
 */
using WindowsService.Foundation.Common;

namespace WindowsService.Foundation.Wfp
{
    internal interface IBlockFilterPropertiesProviderInternal
    {
        event ValueEventHandler<bool> IsEnabledChanged;
        event ValueEventHandler<bool> WasConnectedChanged;
        void OnIsEnabledChanged(bool isEnabled);
        void OnWasConnectedChanged(bool wasConnected);
    }

    internal sealed class BlockFilterPropertiesProvider : IBlockFilterPropertiesProviderInternal, IBlockFilterPropertiesProvider
    {
        private bool isEnabled;
        private bool wasConnected;

        public event ValueEventHandler<bool> IsEnabledChanged;
        public event ValueEventHandler<bool> WasConnectedChanged;

        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                // Assigning the value the flag already has returns here, so repeated sets with the
                // same value raise no event.
                if (isEnabled == value)
                {
                    return;
                }

                isEnabled = value;
                ((IBlockFilterPropertiesProviderInternal)this).OnIsEnabledChanged(value);
            }
        }

        public bool WasConnected
        {
            get => wasConnected;
            set
            {
                if (wasConnected == value)
                {
                    return;
                }

                wasConnected = value;
                ((IBlockFilterPropertiesProviderInternal)this).OnWasConnectedChanged(value);
            }
        }

        /// <summary>
        /// This writes the field directly and skips the setter, so IsEnabledChanged subscribers are
        /// not told. A later IsEnabled = true then also raises nothing, because the value is
        /// already true.
        /// </summary>
        public void EnableSilently()
        {
            isEnabled = true;
        }

        void IBlockFilterPropertiesProviderInternal.OnIsEnabledChanged(bool isEnabled)
        {
            this.IsEnabledChanged.SafeEmit(this, isEnabled);
        }

        void IBlockFilterPropertiesProviderInternal.OnWasConnectedChanged(bool wasConnected)
        {
            this.WasConnectedChanged.SafeEmit(this, wasConnected);
        }
    }
}
