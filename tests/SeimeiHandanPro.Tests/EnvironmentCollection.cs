namespace SeimeiHandanPro.Tests;

/// <summary>Tests that set process environment variables run in this collection, one at a time.</summary>
[CollectionDefinition("Environment", DisableParallelization = true)]
public sealed class EnvironmentCollection;
