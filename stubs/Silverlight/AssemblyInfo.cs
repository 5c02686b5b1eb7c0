// The Liquid replacement's controls list their own parts to the host, as the stand-in's do.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Liquid")]
