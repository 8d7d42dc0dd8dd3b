/*
 * Checks that StartAssembly, given this test assembly's name, calls ConstructWorkItem on its one
 * IWorkItem class exactly once.
 */
using LoadModule;
using RalsaRio.Interfaces;
using Xunit;

namespace RalsaRio.Tests
{
    public class ProbeWorkItem : IWorkItem
    {
        public static int Constructed;

        public void ConstructWorkItem()
        {
            Constructed++;
        }

        public void DestroyWorkItem()
        {
        }
    }

    public class LoadServiceTests
    {
        [Fact]
        public void StartAssemblyConstructsEachWorkItemOfTheNamedAssembly()
        {
            // The counter is static, so a count left by an earlier call would skew the assertion.
            ProbeWorkItem.Constructed = 0;

            new LoadService().StartAssembly("RalsaRio.Tests");

            Assert.Equal(1, ProbeWorkItem.Constructed);
        }
    }
}
