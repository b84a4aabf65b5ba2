/*
 * Holds platform constants: a drive name, an 8 MiB save-data size, a 1 MiB prefs size and a shared
 * thread reference.
 */
using System.Threading;
using UnityEngine;

public class NintendoHandler : MonoBehaviour
{
    private static NintendoHandler Instance;

    public const string Drive = "TFM";

    private void Awake() { }

    private void OnDestroy() { }

    public static Thread Main;

    public const int SaveDataSize = 8388608;
    public const int PrefsDataSize = 1048576;
}
