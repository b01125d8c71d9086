using System;
using System.Globalization;


namespace WindowsService.Foundation.WfpInterop
{
    /// <summary>
    /// Represents a sub-layer that is container for filters.
    /// </summary>
    /// <remarks>See <a href="https://msdn.microsoft.com/en-us/library/windows/desktop/ee918073.aspx">FWPM_SUBLAYER0</a>.</remarks>
    internal sealed class SubLayer : WfpObject
    {
        private Guid key = Guid.NewGuid();
        /// <summary>
        /// Defaults to zero until set; Session.AddSubLayer passes it to the engine as an unsigned
        /// 16-bit value.
        /// </summary>
        private int weight;

        internal Session Session { get; set; }

        /// <summary>
        /// Gets or sets an object that represents a more easy way to manage Windows Filtering Platform (WFP) objects. 
        /// The objects are grouped by their associated providers, and can be deleted by provider, 
        /// which is useful for clean up by an uninstaller.
        /// </summary>
        internal WfpProvider Provider { get; set; }

        /// <summary>
        /// Gets or sets a globally unique identifier for the sublayer object. 
        /// It is used to uniquely identify the sublayer object when applying filters using the AddFilter function. 
        /// The key can be preset or auto-generated in <see cref="AddFilter"/>.
        /// </summary>
        internal Guid Key
        {
            get { return this.key; }
            set
            {
                if (this.IsSealed())
                {
                    throw new InvalidOperationException(ErrorMessages.YouCantModifySubLayerKeyAfterItHasBeenAdded);
                }

                this.key = value;
            }
        }

        /// <summary>
        /// Gets or sets a placeholder for the relative weight of this 
        /// sub-layer compared to other sub-layers installed by this provider only.
        /// </summary>
        internal int Weight
        {
            get { return this.weight; }
            set
            {
                this.ThrowIfSealed();

                // The range check keeps the later ushort cast in Session.AddSubLayer from losing
                // bits; for example 70000 is rejected rather than becoming 4464.
                if (value < ushort.MinValue || value > ushort.MaxValue)
                {
                    string message = string.Format(
                        CultureInfo.InvariantCulture, "{0} must be in the range [{1}, {2}].", nameof(Weight), ushort.MinValue, ushort.MaxValue);

                    throw new ArgumentOutOfRangeException("value", message);
                }

                this.weight = value;
            }
        }



        /// <summary>
        /// Adds a new filter within current provider and sub-layer layer.
        /// </summary>
        /// <param name="filter">An object that represents a packet-filtering object that is installed in the Base Filtering Engine (BFE).</param>
        internal void AddFilter(Filter filter)
        {
            // Works only after the sub-layer has been added, because Session is assigned by Seal.
            this.Session.AddFilter(this, filter);
        }

        internal void Seal(Session session, WfpProvider provider)
        {
            this.ThrowIfSealed();

            this.Session = session;
            // The provider is stored so that filters added later use the same provider key as this
            // sub-layer.
            this.Provider = provider;
        }

        protected override bool IsSealed()
        {
            return this.Session != null;
        }
    }
}
