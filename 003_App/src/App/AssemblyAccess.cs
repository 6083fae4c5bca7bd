// The tests drive the window as Main creates it.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Talvotra.Tests")]
