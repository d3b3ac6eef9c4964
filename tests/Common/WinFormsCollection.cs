using Xunit;

namespace Torleren.Common.Tests
{
    /// <summary>Mono's WinForms is not safe to drive from several threads at once: form tests run alone.</summary>
    [CollectionDefinition("WinForms", DisableParallelization = true)]
    public class WinFormsCollection
    {
    }
}
