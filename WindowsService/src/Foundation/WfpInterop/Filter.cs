using System;


namespace WindowsService.Foundation.WfpInterop
{
    /// <summary>
    /// Represents a packet-filtering object that is installed in the Base Filtering Engine (BFE). 
    /// </summary>
    /// <remarks>See <a href="https://msdn.microsoft.com/en-us/library/windows/desktop/aa364882.aspx">FWPM_FILTER0</a></remarks>
    internal sealed class Filter : WfpObject
    {
        /// <summary>
        /// Each new filter gets a fresh random key, so two filters built without an explicit key
        /// never collide in the engine.
        /// </summary>
        private Guid key = Guid.NewGuid();
        private Layer layer;
        /// <summary>
        /// Automatic weight leaves the choice of weight to the filter engine unless a caller sets
        /// one.
        /// </summary>
        private WfpValue weight = FilterWeight.Automatic();
        private Condition condition;
        private FilterAction action;

        /// <summary>
        /// Gets or sets a globally unique identifier for the filter. 
        /// </summary>
        internal Guid Key
        {
            get { return this.key; }
            set
            {
                // The key can change only before the filter is added, because the engine later
                // deletes the filter by this key.
                if (this.IsSealed())
                {
                    throw new InvalidOperationException(ErrorMessages.YouCantModifyFilterKeyAfterItHasBeenAdded);
                }

                this.key = value;
            }
        }

        /// <summary>
        /// Gets or sets the filter layer, that defines the different processing stages of packet filtering, 
        /// network events, and state transitions occurred at the network and transport layers.
        /// </summary>
        internal Layer Layer
        {
            get { return this.layer; }
            set
            {
                this.ThrowIfSealed();
                this.layer = value;
            }
        }

        /// <summary>
        /// Gets or sets the weight value of filter within current <see cref="WfpValue" /> sub-layer. 
        /// The weight is represented as a hexadecimal and it can be a range value of 4 bits.
        /// See <a href="https://msdn.microsoft.com/en-us/library/windows/desktop/aa366199.aspx">FWP_VALUE0</a>
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        internal WfpValue Weight
        {
            get { return this.weight; }
            set
            {
                // The weight is checked before the sealed check, so an out-of-range value throws
                // ArgumentOutOfRangeException even on a sealed filter.
                FilterWeight.Verify(value);
                this.ThrowIfSealed();
                this.weight = value;
            }
        }

        /// <summary>
        /// Specifies condition for filtering packets.
        /// </summary>
        internal Condition Condition
        {
            get { return this.condition; }
            set
            {
                this.ThrowIfSealed();
                this.condition = value;
            }
        }

        /// <summary>
        /// Specifies filtering action, such as <see cref="FilterAction"/>.
        /// </summary>
        internal FilterAction Action
        {
            get { return this.action; }
            set
            {
                this.ThrowIfSealed();
                this.action = value;
            }
        }

        internal Session Session { get; set; }



        /// <summary>
        /// Deletes the WFP filter from Base Filtering Engine.
        /// </summary>
        internal void Delete()
        {
            // Session is set only by Seal, so calling this on a filter that was never added fails
            // on a null session.
            this.Session.DeleteFilter(this);
        }

        /// <summary>
        /// Marks the filter as added to the engine; after this the key, layer, weight, condition
        /// and action can no longer change.
        /// </summary>
        internal void Seal(Session session)
        {
            this.ThrowIfSealed();
            this.Session = session;
        }

        /// <summary>
        /// A filter counts as sealed exactly when it has a session, so assigning Session directly
        /// also locks the filter.
        /// </summary>
        protected override bool IsSealed()
        {
            return this.Session != null;
        }


    }
}
