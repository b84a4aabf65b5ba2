/*
 * Platform services contract: named file storage with timestamps, achievements, integer stats that
 * are added to or raised to a maximum, and a multiplayer check.
 */
using System;

public interface ISDK
{
    void DeleteFile(string name);
    void WriteFile(string name, byte[] contents);
    System.Collections.Generic.IEnumerable<string> ListFile();
    byte[] ReadFile(string name);
    void SetAchievement(string name);
    void AddStatInt(string stat, int added);
    void MaxStatInt(string stat, int value);
    DateTime FileTime(string path);
    bool CanMultiplay();
}
