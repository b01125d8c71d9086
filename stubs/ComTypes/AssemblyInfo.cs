// Stands in for the interop declarations of the engine's type library (melrador.tlb); the engine itself is not rebuilt.

using System.Runtime.InteropServices;

// The type library id (LIBID) of melrador.tlb; MelraDor reads it to find the library.
[assembly: Guid("1b74b640-8ca3-4dc2-a814-249d31ebabbe")]
