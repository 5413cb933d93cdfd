using Xunit;

namespace NetworkConfigurator.Tests
{
    /// <summary>
    /// IDGenerator keeps its state in static fields, so all its tests stay in this one class,
    /// which xunit runs one test at a time.
    /// </summary>
    public class IDGeneratorTests
    {
        public IDGeneratorTests()
        {
            IDGenerator.FreeAll();
        }

        [Fact]
        public void NextID_HandsOutTheLowestFreeID_AndAFreedIDFirst()
        {
            Assert.Equal(0, IDGenerator.NextID());
            Assert.Equal(1, IDGenerator.NextID());
            Assert.Equal(2, IDGenerator.NextID());

            IDGenerator.FreeID(1);

            Assert.Equal(1, IDGenerator.NextID());
            Assert.Equal(3, IDGenerator.NextID());
        }

        [Fact]
        public void FreeAll_StartsAgainAtZero()
        {
            IDGenerator.NextID();
            IDGenerator.NextID();

            IDGenerator.FreeAll();

            Assert.Equal(0, IDGenerator.NextID());
        }
    }
}
