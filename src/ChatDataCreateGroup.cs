using System;

// A friend chat picked for a new group; equal by id and username so a second pick removes it.
[Serializable]
public struct ChatDataCreateGroup : IEquatable<ChatDataCreateGroup>
{
    public int id;
    public string username;

    public bool Equals(ChatDataCreateGroup other) => id == other.id && username == other.username;

    public override bool Equals(object obj) => obj is ChatDataCreateGroup other && Equals(other);

    public override int GetHashCode() => id;
}
