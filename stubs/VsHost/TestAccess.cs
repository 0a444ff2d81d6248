// The package's tests site the package with this host's services in their own process.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Debugger.Tests")]
