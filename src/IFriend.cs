/// <summary>
/// A user with a numeric Id and Name, flagged by IsMe.
/// </summary>
public interface IFriend
{
    ulong Id { get; }
    string Name { get; }
    bool IsMe { get; }
}
