using Xunit;

namespace Print2PDF
{
    public class CompareHashTests
    {
        [Fact]
        public void CompareHashIsTrueOnlyForEqualBytes()
        {
            MyCerts certs = new MyCerts();

            Assert.True(certs.CompareHash(new byte[] { 1, 2, 3 }, new byte[] { 1, 2, 3 }));
            Assert.False(certs.CompareHash(new byte[] { 1, 2, 3 }, new byte[] { 1, 9, 3 }));
            // A shorter array that is a prefix of the longer one must not match.
            Assert.False(certs.CompareHash(new byte[] { 1, 2 }, new byte[] { 1, 2, 3 }));
            Assert.True(certs.CompareHash(new byte[0], new byte[0]));
        }
    }
}
