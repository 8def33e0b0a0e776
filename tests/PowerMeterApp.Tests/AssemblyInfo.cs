using Xunit;

// WinForms under Mono wants its forms on one thread, one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
