// Stand-in for the Unity engine: the audio types the Sound Manager plug-in hands around (nothing plays).
namespace UnityEngine
{
    public class AudioClip : Object { }

    public class AudioSource : Behaviour { }
}
