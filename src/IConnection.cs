/// <summary>
/// A connection with a numeric Id that sends raw bytes.
/// </summary>
public interface IConnection
{
    uint Id { get; }
    int SendMessage(byte[] data);
    long UserData { get; }
}
