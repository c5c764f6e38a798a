/*
 * Streams microphone audio over the WebSocket of a sibling WebConnection and plays back audio it
 * receives. Start opens the first microphone into a looping one-second clip and schedules Send
 * every 0.075 s. On each tick while a discussion is chosen, the newest 2048 samples are packed
 * into VoiceData JSON and sent. Bytes passed to DecodeData collect in ReceivedAudioBuffer, and
 * once _receivedPlay is set a later tick plays them and clears the buffer.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Android;
using UnityEngine.Networking;

public class AudioTransmitter : MonoBehaviour
{
    private int _sampleRate = 16000;
    private int _bufferSize = 2048;
    /// <summary>
    /// At 16000 Hz a tick every 0.075 s covers 1200 samples, fewer than the 2048 sent, so
    /// consecutive windows overlap.
    /// </summary>
    private float _sendInterval = 0.075f;

    private WebConnection _webConnection;
    private AudioClip _microphoneClip;
    private bool _isRecording;

    private AudioSource _audioSource;
    private float[] _playBuffer;
    private string _microphoneName;
    private float[] _samples;


    private AudioClip _audioClip;

    public bool _receivedPlay;

    /// <summary>
    /// Reused for every packet; targetChatId is overwritten from MessageSender.CurrentId before
    /// each send.
    /// </summary>
    private VoiceData _voiceData = new()
    {
        targetChatId = -1
    };


    public List<float> ReceivedAudioBuffer { get; private set; } = new();

    private void Start()
    {
        _samples = new float[_bufferSize];
        _playBuffer = new float[_bufferSize];

        _webConnection = GetComponent<WebConnection>();

        InitializeMicrophone();

        _audioSource = GetComponent<AudioSource>();

        if (_audioSource == null)
        {
            _audioSource = gameObject.AddComponent<AudioSource>();
        }

        // Sized from _playBuffer at this point, so the clip holds 2048 mono samples at 16000 Hz.
        _audioClip = AudioClip.Create("ReceivedAudio", _playBuffer.Length, 1, _sampleRate, false);
        _audioSource.clip = _audioClip;

        InvokeRepeating(nameof(Send), 0, _sendInterval);
    }

    private void Send()
    {
        if (!_webConnection.WasChoiceDiscussion)
            return;

        if (_isRecording && _webConnection.WebSocket != null && _webConnection.WebSocket.IsAlive)
        {

            SendMicrophoneData();
        }

        if (!_receivedPlay)
            return;

        if (ReceivedAudioBuffer.Count > 0)
        {
            PlayReceivedAudio();
        }
    }

    private void PlayReceivedAudio()
    {
        // Each playback writes the clip from offset 0 and restarts it, then drops the samples just
        // played.
        _playBuffer = ReceivedAudioBuffer.ToArray();

        _audioClip.SetData(_playBuffer, 0);
        _audioSource.Play();

        ReceivedAudioBuffer.Clear();
    }

    private void SendMicrophoneData()
    {
        if (_microphoneClip != null)
        {
            int micPosition = Microphone.GetPosition(_microphoneName);
            // The window has to end at the write position without wrapping, so nothing is sent
            // during the first 2048 samples (0.128 s) of each one-second loop.
            if (micPosition > _bufferSize)
            {
                _microphoneClip.GetData(_samples, micPosition - _bufferSize);

                // Four bytes per float, so 2048 samples become 8192 bytes; Newtonsoft writes the
                // byte array as a Base64 string.
                byte[] bytes = FloatsToBytes(_samples);


                _voiceData.audioBytes = bytes;
                _voiceData.targetChatId = MessageSender.CurrentId;

                string json = JsonConvert.SerializeObject(_voiceData);

                _webConnection.WebSocket.Send(json);
            }
            else
            {
                Debug.Log("Недостаточно данных в буфере микрофона");
            }
        }
        else
        {
            Debug.Log("_microphoneClip is null");
        }
    }


    public void DecodeData(byte[] encodedData)
    {
        float[] converted = BytesToFloats(encodedData);

        ReceivedAudioBuffer.AddRange(converted);
    }

    private void InitializeMicrophone()
    {
        if (Microphone.devices.Length == 0)
        {
            Debug.LogError("Микрофон не удалось подключить");
            _isRecording = false;
            return;
        }
        _microphoneName = Microphone.devices[0];
        _microphoneClip = Microphone.Start(_microphoneName, true, 1, _sampleRate);
        if (_microphoneClip != null)
        {
            Debug.Log($"Микрофон {_microphoneName} подключен");
            _isRecording = true;
        }
        else
        {
            Debug.LogError("Микрофон не удалось подключить");
            _isRecording = false;
        }
    }

    private byte[] FloatsToBytes(float[] floats)
    {
        byte[] bytes = new byte[floats.Length * 4];
        Buffer.BlockCopy(floats, 0, bytes, 0, bytes.Length);
        return bytes;
    }

    public float[] BytesToFloats(byte[] bytes)
    {
        // Expects a length that is a multiple of four; 8192 bytes give 2048 floats, the reverse of
        // FloatsToBytes.
        float[] floats = new float[bytes.Length / 4];
        Buffer.BlockCopy(bytes, 0, floats, 0, bytes.Length);
        return floats;
    }
}
