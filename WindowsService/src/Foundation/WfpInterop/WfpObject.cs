/*
 * Base for WFP objects that can be configured until they are registered, after which they are
 * sealed. Subclasses define sealing through IsSealed. The Name and Description setters and the
 * ThrowIf helpers use it to reject changes after registration, or operations before it. Display
 * text lives in a DisplayData that is created on first set.
 */
#region Using Directives

using System;

using WindowsService.Foundation.Common.Interop;

#endregion

namespace WindowsService.Foundation.WfpInterop
{
    internal abstract class WfpObject
    {
        private DisplayData? displayData;

        /// <summary>
        /// Reads null until a name or description has been set.
        /// </summary>
        internal string? Name
        {
            get => this.displayData?.Name;
            set
            {
                this.ThrowIfSealed();

                if (this.displayData == null)
                {
                    this.displayData = new DisplayData(value);
                }
                else
                {
                    this.displayData.Name = value;
                }
            }
        }

        internal string? Description
        {
            get => this.displayData?.Description;
            set
            {
                this.ThrowIfSealed();

                if (this.displayData == null)
                {
                    this.displayData = new DisplayData(value, value);
                }
                else
                {
                    this.displayData.Description = value;
                }
            }
        }

        protected DisplayData? DisplayData => this.displayData;

        /// <summary>
        /// Wraps FwpmGetAppIdFromFileName0; the Win32 error is converted to an HRESULT and passed
        /// to ThrowIfFailed before the app id is returned.
        /// </summary>
        internal static FwpmMemory GetAppId(string path)
        {
            Win32Error error = UnsafeNativeMethods.FwpmGetAppIdFromFileName0(path, out FwpmMemory appId);
            error.ToHRESULT().ThrowIfFailed();
            return appId;
        }

        protected abstract bool IsSealed();

        protected internal void ThrowIfSealed()
        {
            if (this.IsSealed())
            {
                throw new InvalidOperationException(this.GetType().Name + " has already been registered.");
            }
        }

        protected internal void ThrowIfNotSealed()
        {
            if (!this.IsSealed())
            {
                throw new InvalidOperationException(this.GetType().Name + " is not yet registered.");
            }
        }
    }
}
