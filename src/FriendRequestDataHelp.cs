using System;

// The object the server answers with instead of an array when there are no requests; its fields
// are not read.
[Serializable]
public struct FriendRequestDataHelp
{
}
