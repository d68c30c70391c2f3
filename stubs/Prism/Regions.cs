// Stand-in for Prism's regions (Prism.Regions), which are not served. The program imports the namespace and uses
// no region; this type only gives the namespace a member.
namespace Prism.Regions
{
    public interface IRegionManager
    {
    }
}
