using System.Runtime.CompilerServices;

// The grid's view state and per-part state are internal; the tests reach them.
[assembly: InternalsVisibleTo("Tests")]
