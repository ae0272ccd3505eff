// Stand-in for the Unity engine's SerializeField attribute, not Unity's code: a private field marked with it
// is serialized (copied by Instantiate, written by JsonUtility) like a public one.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }
}
