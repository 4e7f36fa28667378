using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("WelteTra.Tests")]
