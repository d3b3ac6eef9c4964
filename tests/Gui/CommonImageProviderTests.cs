/*
 * Checks that the shared image provider resolves a known icon name to a 16-pixel-wide image and an
 * unknown name to null.
 */
using Torleren.Common.Gui.Hierarchical;
using Xunit;

namespace Torleren.Common.Gui.Tests
{
    public class CommonImageProviderTests
    {
        [Fact]
        public void ReturnsTheEmbeddedIconOrNull()
        {
            var icon = CommonImageProvider.Instance.ResolveImage("Copy");

            Assert.NotNull(icon);
            Assert.Equal(16, icon.Width);
            Assert.Null(CommonImageProvider.Instance.ResolveImage("NoSuchIcon"));
        }
    }
}
