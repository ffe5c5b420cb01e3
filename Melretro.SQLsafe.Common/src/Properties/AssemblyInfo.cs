using System.Runtime.CompilerServices;

// The service contracts use the internal enum extensions (EnumExtensions); the tests reach the internal helpers.
[assembly: InternalsVisibleTo("Melretro.SQLsafe.Services.Contracts")]
[assembly: InternalsVisibleTo("Melretro.Tests")]
