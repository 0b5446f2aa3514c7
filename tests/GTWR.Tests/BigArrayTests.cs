/*
 * Runs CreateBigArray and checks that its text starts with a power of two of at least 2^20,
 * directly followed by the OutOfMemory or Overflow exception it ended on.
 */
using Dll_try_bigarray;
using Xunit;

namespace GTWR.Tests
{
    public class BigArrayTests
    {
        [Fact]
        public void CreateBigArrayReportsTheLastLengthAndTheExceptionItEndsOn()
        {
            string result = new CreateArray().CreateBigArray();

            int end = result.IndexOf("System.");
            long length = long.Parse(result.Substring(0, end));
            Assert.True(length >= 1 << 20 && (length & (length - 1)) == 0, result);
            Assert.Matches("^System\\.(OutOfMemory|Overflow)Exception", result.Substring(end));
        }
    }
}
