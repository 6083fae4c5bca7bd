// The manager program (003) hosts this editor and opens its licence dialogs.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Talvotra.Ape.Manager")]
