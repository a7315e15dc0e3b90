using Xunit;

// Tests set WINDIR, the current folder and the registry, which the whole process shares
[assembly: CollectionBehavior(DisableTestParallelization = true)]
