/*
 * Profile panel that sets itself as Instance in Start and keeps the microphone and headset icons
 * in step by comparing sprite references.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProfileView: UserInfo
{
    public Image Microphone;
    public Image Headset;
    public Sprite MicrophoneOn;
    public Sprite MicrophoneOff;
    public Sprite HeadsetOn;
    public Sprite HeadsetOff;
    public static ProfileView Instance { get; private set; }

    private void Start()
    {
        Instance = this;
    }

    public override void Initialization(string text, Sprite icon, string status = "")
    {
        Username.text = text;
        Photo.sprite = icon;
    }

    public void MicrophoneTurn()
    {
        // Turning the microphone while the headset is off turns the headset back on first.
        if (Headset.sprite == HeadsetOff)
        {
            Headset.sprite = HeadsetOn;
        }

        Microphone.sprite = Microphone.sprite == MicrophoneOn ? MicrophoneOff : MicrophoneOn;
    }

    public void HeadsetTurn()
    {
        // The microphone follows the headset: it goes off with the headset and comes back on when
        // the headset returns.
        Microphone.sprite = Headset.sprite == HeadsetOn ? MicrophoneOff : MicrophoneOn;
        
        Headset.sprite = Headset.sprite == HeadsetOn ? HeadsetOff : HeadsetOn;
    }
}
