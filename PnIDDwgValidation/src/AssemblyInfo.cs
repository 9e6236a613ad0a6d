using System.Runtime.CompilerServices;

// The tests reach the rule registry and the rule set the plug-in keeps internal.
[assembly: InternalsVisibleTo("Tests")]
