// Stand-in for the NEE engine services: NeEditingEngineInitializerClass (engine start) and NeMemoryControlCenterClass (memory budget): plain.
namespace NEE
{
    public interface NeEditingEngineInitializer
    {
    }

    public class NeEditingEngineInitializerClass : NeEditingEngineInitializer
    {
    }

    public interface INeMemoryControl
    {
        void AdjustThresholdByTimeLine(NeTimeline timeline);
        void SetRemainMemorySize(int remainMegabytes, out int allocatedMegabytes);
    }

    /// <summary>
    /// Grants the memory budget it is given whole; the managed stand-in caches nothing, so the
    /// timeline does not change the threshold.
    /// </summary>
    public class NeMemoryControlCenterClass : INeMemoryControl
    {
        public void AdjustThresholdByTimeLine(NeTimeline timeline)
        {
        }

        public void SetRemainMemorySize(int remainMegabytes, out int allocatedMegabytes)
        {
            allocatedMegabytes = remainMegabytes;
        }
    }
}
