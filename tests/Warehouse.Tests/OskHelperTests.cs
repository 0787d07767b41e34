using System.Reflection;
using Xunit;

namespace Warehouse.Tests
{
    public class OskHelperTests
    {
        [Fact]
        public void MainReportsMissingKeyboardAndReturnsZero ()
        {
            MethodInfo main = Assembly.Load ("OskHelper").GetType ("Warehouse.OskHelper.Program")
                .GetMethod ("Main", BindingFlags.NonPublic | BindingFlags.Static);
            var output = new StringWriter ();
            TextWriter old = Console.Out;
            Console.SetOut (output);
            try {
                Assert.Equal (0, main.Invoke (null, new object [] { new string [0] }));
            } finally {
                Console.SetOut (old);
            }
            Assert.NotEqual (string.Empty, output.ToString ().Trim ());
        }
    }
}
