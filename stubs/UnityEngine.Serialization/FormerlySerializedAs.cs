// Stands in for the Unity engine's UnityEngine.Serialization namespace, which the scripts import;
// they use nothing in it. Written for this project.
namespace UnityEngine.Serialization
{
    public class FormerlySerializedAsAttribute : System.Attribute
    {
    }
}
