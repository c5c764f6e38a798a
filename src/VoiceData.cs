using System;

// A microphone chunk for a chat.
[Serializable]
public class VoiceData
{
    public byte[] audioBytes;
    public int targetChatId;
}
