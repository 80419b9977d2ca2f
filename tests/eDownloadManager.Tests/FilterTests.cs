/*
 * Checks that Filter folds product names to lower case, lists a product once when it is named
 * again, and keeps the version given at its first naming.
 */
using System.Collections.Specialized;
using System.Linq;
using eDownloadManager;
using Xunit;

namespace eDownloadManager.Tests
{
    public class FilterTests
    {
        [Fact]
        public void ProductNamedAgainWithoutVersion()
        {
            Filter filter = new Filter(new StringCollection { "QUADATO;2.6.3009", "Viewer", "quadato" });

            Assert.Equal(new[] { "quadato", "viewer" }, filter.Products().Cast<string>());
            Assert.Equal(new[] { "2.6.3009" }, filter.Versions("QUADATO").Cast<string>());
        }
    }
}
