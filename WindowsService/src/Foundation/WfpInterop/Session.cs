using System;
using System.Diagnostics;
using System.Globalization;
using WindowsService.Foundation.Common.Interop;


namespace WindowsService.Foundation.WfpInterop
{
    /// <summary>
    /// Represents object that contains the parameters for a user-mode session to the Base Filtering Engine (BFE). 
    /// </summary>
    /// <remarks>See <a href="https://msdn.microsoft.com/en-us/library/windows/desktop/ee892959.aspx">FWPM_SESSION0</a></remarks>
    [DebuggerDisplay("Session {Key}")]
    internal sealed class Session : WfpObject, IDisposable
    {
        private Guid key = Guid.NewGuid();
        private FwpmEngineHandle handle;

        /// <summary>
        /// Gets or sets a globally unique identifier to a session object. 
        /// </summary>
        internal Guid Key
        {
            get { return this.key; }
            set
            {
                if (this.IsSealed())
                {
                    throw new InvalidOperationException(ErrorMessages.YouCantModifySessionKeyAfterItHasBeenOpened);
                }

                this.key = value;
            }
        }


        /// <summary>
        /// Closes the Base Filtering Engine session.
        /// </summary>
        public void Dispose()
        {
            // Disposing before Open does nothing, because the handle is still null.
            this.handle?.Dispose();
        }

        /// <summary>
        /// Connects to the Base Filtering Engine (BFE) using session key.
        /// </summary>
        /// <exception cref="WfpException"></exception>
        internal void Open()
        {
            // Sessions open dynamic by default, so their filters are removed when the session
            // closes.
            this.Open(@dynamic: true);
        }

        /// <summary>
        /// Connects to the Base Filtering Engine (BFE) using session key and weather to open session as dynamic.
        /// </summary>
        /// <param name="dynamic">Specifies this session as dynamic.</param>
        /// <exception cref="WfpException"></exception>
        internal void Open(bool dynamic)
        {
            if (this.DisplayData == null)
            {
                // Setting Name is expected to create DisplayData; a session with no display data
                // gets the assembly name.
                this.Name = this.GetType().Assembly.GetName().Name;
            }

            this.Open(this.DisplayData, dynamic);
        }

        /// <summary>
        /// Connects to the Base Filtering Engine (BFE) using session key and 
        /// weather to open session as dynamic and display text objects.
        /// </summary>
        /// <param name="displayData">Contains display text strings for the session.</param>
        /// <param name="dynamic">Specifies this session as dynamic.</param>
        /// <exception cref="WfpException"></exception>
        internal void Open(DisplayData displayData, bool @dynamic)
        {
            this.ThrowIfSealed();

            var unmanagedSession = new UnsafeNativeMethods.FwpmSession0();

            if (@dynamic)
            {
                // This flag marks the session as dynamic, so objects added through it are removed
                // by the engine when the session closes.
                unmanagedSession.flags = 0x00000001;
            }

            unmanagedSession.displayData.name = displayData.Name;
            unmanagedSession.displayData.description = displayData.Description;
            unmanagedSession.sessionKey = this.Key;

            // The authentication service value is (uint)-1, which asks the engine to choose it;
            // any failure code is raised as an exception and leaves the session unopened.
            UnsafeNativeMethods.FwpmEngineOpen0(null, unchecked((uint)-1), null, ref unmanagedSession, out this.handle)
                .ToHRESULT().ThrowIfFailed();
        }

        /// <summary>
        /// Adds a new provider within current session.
        /// </summary>
        /// <param name="provider">
        /// An object that represents a more easy way to manage Windows Filtering Platform (WFP) objects. 
        /// The objects are grouped by their associated providers, and can be deleted by provider, 
        /// which is useful for clean up by an uninstaller.
        /// </param>
        internal void RegisterProvider(WfpProvider provider)
        {
            // The session must be open, and a provider can be registered only once.
            this.ThrowIfNotSealed();
            provider.ThrowIfSealed();

            if (provider.Name == null)
            {
                provider.Name = $"{this.GetType().Assembly.GetName().Name} WfpProvider";
            }

            UnsafeNativeMethods.FwpmProvider0 unmanagedProvider = new UnsafeNativeMethods.FwpmProvider0();
            unmanagedProvider.providerKey = provider.Key;
            unmanagedProvider.displayData.name = provider.Name;
            unmanagedProvider.displayData.description = provider.Description;

            UnsafeNativeMethods.FwpmProviderAdd0(this.handle, ref unmanagedProvider, null).ToHRESULT().ThrowIfFailed();

            // The provider is sealed only after the engine accepts it, so a failed add leaves it
            // usable for another try.
            provider.Seal(this);
        }

        /// <summary>
        /// Adds a new sub-layer within current session.
        /// </summary>
        /// <param name="provider">
        /// An object that represents a more easy way to manage Windows Filtering Platform (WFP) objects. 
        /// The objects are grouped by their associated providers, and can be deleted by provider, 
        /// which is useful for clean up by an uninstaller.
        /// </param>
        /// <param name="subLayer">A container for filters.</param>
        internal void AddSubLayer(WfpProvider provider, SubLayer subLayer)
        {
            this.ThrowIfNotSealed();
            provider.ThrowIfNotSealed();
            subLayer.ThrowIfSealed();

            if (subLayer.Name == null)
            {
                subLayer.Name = $"{this.GetType().Assembly.GetName().Name} SubLayer";
            }

            // The provider key is pinned as bytes because the native structure stores a pointer to
            // the GUID; the pin must last until the add call returns.
            using (PinnedPrimitiveArray<byte> data = MemoryReference.Create(provider.Key.ToByteArray()))
            {
                UnsafeNativeMethods.FwpmSublayer0 unmanagedSubLayer = new UnsafeNativeMethods.FwpmSublayer0();
                unmanagedSubLayer.subLayerKey = subLayer.Key;
                unmanagedSubLayer.displayData.name = subLayer.Name;
                unmanagedSubLayer.displayData.description = subLayer.Description;
                unmanagedSubLayer.providerKey = data;

                // Weight is always within the ushort range, since the SubLayer setter enforces it.
                unmanagedSubLayer.weight = (ushort)subLayer.Weight;

                UnsafeNativeMethods.FwpmSubLayerAdd0(this.handle, ref unmanagedSubLayer, null).ToHRESULT().ThrowIfFailed();
            }

            subLayer.Seal(this, provider);
        }

        /// <summary>
        /// Adds a new filter within current provider and sub-layer layer.
        /// </summary>
        /// <param name="subLayer">A container for filters.</param>
        /// <param name="filter">An object that represents a packet-filtering object that is installed in the Base Filtering Engine (BFE).</param>
        internal void AddFilter(SubLayer subLayer, Filter filter)
        {
            this.ThrowIfNotSealed();
            subLayer.ThrowIfNotSealed();
            filter.ThrowIfSealed();

            if (filter.Name == null)
            {
                filter.Name = $"{this.GetType().Assembly.GetName().Name} Filter";
            }

            // The pinned provider key must outlive the add call below, so the call stays inside
            // this using block.
            using (PinnedPrimitiveArray<byte> data = MemoryReference.Create(subLayer.Provider.Key.ToByteArray()))
            {
                UnsafeNativeMethods.FwpmFilter0 unmanagedFilter = new UnsafeNativeMethods.FwpmFilter0();
                unmanagedFilter.filterKey = filter.Key;
                unmanagedFilter.displayData.name = filter.Name;
                unmanagedFilter.displayData.description = filter.Description;
                unmanagedFilter.providerKey = data;
                unmanagedFilter.layerKey = UnsafeNativeMethods.GetLayerGuid(filter.Layer);

                unmanagedFilter.subLayerKey = subLayer.Key;

                filter.Weight.GetValue(ref unmanagedFilter.weight);

                // The condition array is freed when this block ends, which is after the add call
                // that reads it; without a condition the filter matches every packet on its layer.
                using (FwpmConditionPtr conditionPtr = filter.Condition?.CreateConditionPtr())
                {
                    if (conditionPtr != null)
                    {
                        unmanagedFilter.numFilterConditions = (uint)conditionPtr.Count;
                        unmanagedFilter.filterCondition = conditionPtr.Address;
                    }

                    unmanagedFilter.action = new UnsafeNativeMethods.FwpmAction0
                    {
                        type = GetActionType(filter.Action)
                    };

                    ulong filterId;
                    // The id returned by the engine is discarded; this class deletes filters by
                    // key only.
                    UnsafeNativeMethods.FwpmFilterAdd0(this.handle, ref unmanagedFilter, null, out filterId)
                        .ToHRESULT().ThrowIfFailed();
                }
            }

            // The filter is sealed only after a successful add, so its Delete can reach the engine
            // through this session.
            filter.Seal(this);
        }

        /// <summary>
        /// Deletes the WFP filter from Base Filtering Engine.
        /// </summary>
        /// <param name="filter">An object that represents a packet-filtering object that is installed in the Base Filtering Engine (BFE).</param>
        internal void DeleteFilter(Filter filter)
        {
            this.ThrowIfNotSealed();
            filter.ThrowIfNotSealed();

            // A copy of the key is taken because the native call needs it by reference.
            Guid key = filter.Key;

            UnsafeNativeMethods.FwpmFilterDeleteByKey0(this.handle, ref key).ToHRESULT().ThrowIfFailed();
        }

        protected override bool IsSealed()
        {
            return this.handle != null;
        }

        private static uint GetActionType(FilterAction action)
        {
            switch (action)
            {
                // Only block and permit actions are supported; any other action throws before the
                // engine is called.
                case FilterAction.Block: return 0x00001001;
                case FilterAction.Permit: return 0x0001002;
                default: throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "Filter action {0:G} is not supported.", action));
            }
        }
    }
}
