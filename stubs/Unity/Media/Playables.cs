// Stand-in for UnityEngine.Playables: the scripts only import the namespace; PlayState is its smallest real member.
namespace UnityEngine.Playables
{
    public enum PlayState { Paused, Playing, Delayed }
}
