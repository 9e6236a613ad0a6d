using Xunit;

// The host's stand-ins keep static state (the open documents, the roaming folder), and WinForms under Mono
// (its font code in libgdiplus) crashes when used from several threads: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
