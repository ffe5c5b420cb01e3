using System.Runtime.CompilerServices;

// The console runner starts the add-in's service through SqlSafeAddIn.RunFromConsole, which is internal.
[assembly: InternalsVisibleTo("SQLInventoryManagerAddIn")]
