/*
 * Serializable packet that carries the name of a loaded scene.
 */
using Samoyed;
using System;

[Serializable]
public class SceneLoadedPacket : TFMPacket
{
    public string Scene;
}
