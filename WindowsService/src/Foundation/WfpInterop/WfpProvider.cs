/*
 * A WFP provider that is sealed once Seal attaches it to a Session. Its Key can be changed only
 * before that, and sub-layers can be added only after.
 */
#region Using Directives

using System;

#endregion

namespace WindowsService.Foundation.WfpInterop
{
    internal sealed class WfpProvider : WfpObject
    {
        /// <summary>
        /// A fresh random GUID is used unless a key is assigned before sealing.
        /// </summary>
        private Guid key = Guid.NewGuid();

        internal Session? Session { get; set; }

        internal Guid Key
        {
            get => this.key;
            set
            {
                if (this.IsSealed())
                {
                    throw new InvalidOperationException(ErrorMessages.YouCantModifyProviderKeyAfterItHasBeenRegistered);
                }

                this.key = value;
            }
        }

        internal void AddSubLayer(SubLayer subLayer)
        {
            this.ThrowIfNotSealed();
            // ThrowIfNotSealed guarantees Session is non-null here.
            this.Session!.AddSubLayer(this, subLayer);
        }

        /// <summary>
        /// A second Seal call throws, because the first call already set Session.
        /// </summary>
        internal void Seal(Session session)
        {
            this.ThrowIfSealed();
            this.Session = session;
        }

        protected override bool IsSealed() => this.Session != null;
    }
}
