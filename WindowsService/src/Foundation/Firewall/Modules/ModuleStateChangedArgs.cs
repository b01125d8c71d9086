/*
 * Event data carrying the State a module changed to, fixed at construction.
 */
using System;

namespace WindowsService.Foundation.Firewall.Modules
{
    internal class ModuleStateChangedArgs : EventArgs
    {
        internal ModuleStateChangedArgs(State state)
        {
            State = state;
        }

        internal State State { get; }
    }
}
