// The manager program (003) hosts this editor and opens its licence dialogs; the tests drive it.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Talvotra.Ape.Manager")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Talvotra.Tests")]
