/*
 * Wraps an activation context created from a manifest. Activate switches it on and returns a
 * handle whose Dispose switches it off again using the cookie from that activation, so callers
 * should wrap it in a using block. Disposing ActCtx releases the context itself.
 */
using System;

namespace WindowsService.Foundation.Common.Interop
{
    internal sealed class ActCtx : IDisposable
    {
        readonly SafeActCtx safeActCtx;


        internal ActCtx(string manifest)
        {
            this.safeActCtx = SafeActCtx.Create(manifest);
        }


        public IDisposable Activate()
            => new ScopedActivation(this.safeActCtx, this.safeActCtx.Activate());


        public void Dispose() => this.safeActCtx.Dispose();


        sealed class ScopedActivation : IDisposable
        {
            public ScopedActivation(SafeActCtx owner, nuint cookie)
            {
                this.Owner = owner;
                this.Cookie = cookie;
            }


            SafeActCtx Owner { get; }


            nuint Cookie { get; }


            /// <summary>
            /// Deactivates by cookie alone, so the handles from nested activations should be
            /// disposed in the reverse order of their Activate calls.
            /// </summary>
            public void Dispose() => SafeActCtx.Deactivate(this.Cookie);
        }
    }
}
