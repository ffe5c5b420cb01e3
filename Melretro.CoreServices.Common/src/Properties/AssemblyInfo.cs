using System.Runtime.CompilerServices;

// The core services use the internal ObjectLogger; the tests reach the internal helpers.
[assembly: InternalsVisibleTo("Melretro.CoreServices")]
[assembly: InternalsVisibleTo("Melretro.Tests")]
