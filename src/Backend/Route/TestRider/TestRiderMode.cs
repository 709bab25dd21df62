/*
 * TestRiderMode holds per-rider modes; TestRidersMode holds set-wide modes such as distributions,
 * group splits and merges.
 */
namespace Sydenor.Backend.Route.TestRider
{
    public enum TestRiderMode
    {
        Constant, 
        ConstantRandom, 
        Attack
    }
    public enum TestRidersMode
    {
        OnTheStart, 
        UniformDistribution, 
        RandomDistribution, 
        StartSort, 
        GroupSplit1, 
        GroupSplit2, 
        GroupMerge1,  
        GroupMerge2,
        ConstantTesting
    }
}
