// The tests reach the package's internal classes.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Debugger.Tests")]
