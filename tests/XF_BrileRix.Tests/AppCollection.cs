using Xunit;

namespace XF_BrileRix.Tests
{
    /// <summary>Tests that start the app share Forms' process-wide state, so they run one at a time.</summary>
    [CollectionDefinition("App", DisableParallelization = true)]
    public class AppCollection
    {
    }
}
