/*
 * Streams audio bytes from a file to a NOAHlink player in 1500-byte packets, keeping the device
 * FIFO topped up. StartPlaying resets the device, reads the FIFO capacity and sends the first
 * data. KeepPlaying is then called repeatedly to refill the FIFO until the stream runs out, after
 * which it waits for the device to report STOPPED. StopPlaying halts at once and rewinds
 * DataStream to the first unplayed byte. bufferSize and bufferFree hold byte counts from the
 * device's latest reply and drive both refilling and position math.
 */
using System;
using System.IO;
using himsa;

/// <summary>
/// Class for streaming audio data.
/// </summary>
public class AudioPlayer
{
    #region Member

    /// <summary>
    /// STOPPING means the whole stream has been sent but the device is still draining; State
    /// reports it as PLAYING.
    /// </summary>
    private enum INTERNAL_STATE
    {
        STOPPED = 0,
        PLAYING = 1,
        STOPPING = 2
    };
    public enum STATE
    {
        STOPPED = 0,
        PLAYING = 1
    };

    private const int LEFT = 0;
    private const int RIGHT = 1;

    private INOAHlink noahlink;
    private byte noahlinkHandle;
    private int bufferSize;
    /// <summary>
    /// Free FIFO space in bytes, taken from the device's latest reply.
    /// </summary>
    private int bufferFree;

    private INTERNAL_STATE state;
    private int[] volume;

    /// <summary>
    /// An empty payload lets a package query state and free space without queuing audio.
    /// </summary>
    private byte[] zeroArray;
    private byte[] dataBlock;

    private FileStream dataStream;

    #endregion Member

    #region Public

    /// <summary>
    /// Constructor.
    /// </summary>
    public AudioPlayer()
    {
        this.volume = new int[2];
        // 8388607 is the largest signed 24-bit value, so both channels start at full scale (0 dB).
        this.volume[LEFT] = this.volume[RIGHT] = 8388607;

        this.zeroArray = new byte[0];
        this.dataBlock = new byte[1500];

        // Starting at 1 keeps FIFOState from dividing by zero before StartPlaying sets the real
        // capacity.
        this.bufferSize = 1;
        this.bufferFree = 1;

        this.noahlink = new NOAHlinkClass();
    }

    /// <summary>
    /// Maps dB to a linear 24-bit gain. For example, -6 dB gives 8388607 * 10^(-0.3), about
    /// 4,204,000. Below -138.47 dB the gain would fall under 1, so it is clamped to 0, and values
    /// above 0 dB are clamped to full scale.
    /// </summary>
    private int ConvertVolume(double volume)
    {
        if (volume >= 0)
        {
            return 8388607;
        }
        else if (volume < -138.47)
        {
            return 0;
        }
        else
        {
            return (int)(8388607 * Math.Pow(10, volume / 20));
        }
    }

    /// <summary>
    /// Inverse of the dB conversion; a gain of 0 yields negative infinity.
    /// </summary>
    private double ConvertVolume(int volume)
    {
        return 20 * Math.Log10(volume / 8388607.0);
    }

    /// <summary>
    /// Volume for left channel.
    /// [0..-138.47] dB
    /// </summary>
    public double VolumeLeft
    {
        get
        {
            return ConvertVolume(volume[LEFT]);
        }
        set
        {
            volume[LEFT] = ConvertVolume(value);
        }
    }

    /// <summary>
    /// Volume for right channel.
    /// [0..-138.47] dB
    /// </summary>
    public double VolumeRight
    {
        get
        {
            return ConvertVolume(volume[RIGHT]);
        }
        set
        {
            volume[RIGHT] = ConvertVolume(value);
        }
    }

    /// <summary>
    /// Stream for audio source.
    /// </summary>
    public FileStream DataStream
    {
        get
        {
            return dataStream;
        }
        set
        {
            dataStream = value;
        }
    }

    /// <summary>
    /// NOAHlink Pointer
    /// </summary>
    public byte NOAHlinkHandle
    {
        get
        {
            return noahlinkHandle;
        }
        set
        {
            noahlinkHandle = value;
        }
    }

    /// <summary>
    /// FIFO state
    /// [0..100] %
    /// </summary>
    public int FIFOState
    {
        get
        {
            // Queued bytes as a percentage of capacity, e.g. size 6000 and free 1500 give 75.
            return (bufferSize - bufferFree) * 100 / bufferSize;
        }
    }

    /// <summary>
    /// Stream offset for audio source.
    /// </summary>
    public long PlayPosition
    {
        get
        {
            // The device counts in 3-byte words, so the queued amount can exceed what was read by
            // up to 2 bytes; the position never falls below the start of the stream.
            return Math.Max(0, dataStream.Position - (bufferSize - bufferFree));
        }
        set
        {
            if (State != STATE.STOPPED)
            {
                throw new Exception("Invalid audio state");
            }
        }
    }

    /// <summary>
    /// Get an external state.
    /// </summary>
    public STATE State
    {
        get
        {
            switch (state)
            {
                case INTERNAL_STATE.PLAYING:
                case INTERNAL_STATE.STOPPING:
                    return STATE.PLAYING;
                default:
                    return STATE.STOPPED;
            }
        }
    }

    #endregion Public

    #region Private

    private void SetPlayerState(PLAYER_STATE state)
    {
        noahlink.SetPlayerProperties(noahlinkHandle, volume[LEFT], 0, 0, volume[RIGHT], 0, 0, state, 0);
    }

    private void GetState(out PLAYER_STATE playerState, out int freeBytes)
    {
        SendData(zeroArray, out playerState, out freeBytes);
    }

    /// <summary>
    /// The device reports free space in 3-byte units, so it is scaled to bytes. numPlayedBytes is
    /// discarded.
    /// </summary>
    private void SendData(byte[] data, out PLAYER_STATE playerState, out int freeBytes)
    {
        int numPlayedBytes = 0;
        playerState = default(PLAYER_STATE);
        freeBytes = 0;

        noahlink.SendPlayerPackage(noahlinkHandle, ref data, ref playerState, ref freeBytes, ref numPlayedBytes);
        freeBytes *= 3;
    }

    /// <summary>
    /// Sends blocks while more than a full block fits, with each reply updating bufferFree. Returns
    /// true once the stream is exhausted and false when the FIFO is full.
    /// </summary>
    private bool FillBuffer()
    {
        for (; bufferFree > dataBlock.Length; )
        {
            PLAYER_STATE playerState;

            int len = dataStream.Read(dataBlock, 0, dataBlock.Length);
            // A short read is copied into an exact-length array so stale bytes from the previous
            // block are not sent.
            if (len < dataBlock.Length)
            {
                byte[] b = new byte[len];
                Array.Copy(dataBlock, b, len);
                SendData(b, out playerState, out bufferFree);
            }
            else
            {
                SendData(dataBlock, out playerState, out bufferFree);
            }

            if (len < dataBlock.Length)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// PLAY is sent on every refill. After the final data, STOPPING lets the device drain what is
    /// queued instead of cutting it off.
    /// </summary>
    private void RunPlayer()
    {
        bool done = FillBuffer();

        SetPlayerState(PLAYER_STATE.PLAY); // Start the decoder
        if (done) // Decoder data prepared?
        {
            state = INTERNAL_STATE.STOPPING;
            SetPlayerState(PLAYER_STATE.STOPPING);
        }
    }

    /// <summary>
    /// StartPlaying.
    /// </summary>
    public void StartPlaying()
    {
        SetPlayerState(PLAYER_STATE.START); // Reset the state machine

        PLAYER_STATE playerState;
        // Right after the reset the FIFO is empty, so the reported free space is its full
        // capacity.
        GetState(out playerState, out bufferSize); // Init bufferSize
        state = INTERNAL_STATE.PLAYING;
        bufferFree = bufferSize;

        RunPlayer();
    }

    /// <summary>
    /// KeepPlaying.
    /// </summary>
    public void KeepPlaying()
    {
        PLAYER_STATE playerState;

        // Must be polled. While PLAYING it refills; while STOPPING it only waits for the device to
        // report STOPPED.
        if (state == INTERNAL_STATE.PLAYING)
        {
            GetState(out playerState, out bufferFree);
            RunPlayer();
        }
        else if (state == INTERNAL_STATE.STOPPING)
        {
            GetState(out playerState, out bufferFree);
            if (playerState == PLAYER_STATE.STOPPED)
            {
                state = INTERNAL_STATE.STOPPED;
            }
        }
    }

    /// <summary>
    /// StopPlaying.
    /// </summary>
    public void StopPlaying()
    {
        PLAYER_STATE playerState;
        GetState(out playerState, out bufferFree); // Get playerState

        SetPlayerState(PLAYER_STATE.STOPPED); // Stop the decoder/FIFO/I2S output immediately
        SetPlayerState(PLAYER_STATE.RESET); // Reset the state machine
        state = INTERNAL_STATE.STOPPED;

        // This must run before bufferFree is reset, because PlayPosition subtracts the
        // still-queued bytes from the read position.
        dataStream.Position = PlayPosition; // Correct data offset
        bufferFree = bufferSize;
    }

    #endregion Private
}
