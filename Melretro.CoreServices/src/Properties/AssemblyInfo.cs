using System.Runtime.CompilerServices;

// The tests reach the internal repository helpers.
[assembly: InternalsVisibleTo("Melretro.Tests")]
