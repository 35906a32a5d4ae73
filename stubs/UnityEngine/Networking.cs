// Stand-in for UnityEngine.Networking (Unity's networking API): the game only imports the namespace, so it holds
// one empty placeholder type.
namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
    }
}
