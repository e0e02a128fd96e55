/*
 * Stand-in for the WRLDS smart ball's device plugin. There is no ball and no Bluetooth here:
 * the start plays the ball's part with Bounce and ChangeConnectionState, which raise the plugin's events.
 */

using UnityEngine;

/// <summary>
/// One T, made on first use.
/// </summary>
public class Singleton<T> where T : new()
{
    private static T instance;

    public static T Instance
    {
        get { return instance == null ? instance = new T() : instance; }
    }
}

public class WRLDSBallPlugin
{
    public class WRLDSAndroidPluginCallback
    {
        public delegate void ConnectionStateChangeDelegate(int connectionState, string stateMessage);
        public delegate void BounceDelegate(int type, float sumG);
        public delegate void FifoDataDelegate(AndroidJavaObject fifoDataObject);
    }

    /// <summary>
    /// The state in which the ball is connected.
    /// </summary>
    public const int Connected = 6;
    private const string BallAddress = "WRLDS-STAND-IN-BALL";
    private int connectionState;

    public event WRLDSAndroidPluginCallback.ConnectionStateChangeDelegate OnConnectionStateChange;
    public event WRLDSAndroidPluginCallback.BounceDelegate OnBounce;
    public event WRLDSAndroidPluginCallback.FifoDataDelegate OnFifoData;

    /// <summary>
    /// Finds the stand-in ball and reports it connected.
    /// </summary>
    public void ScanForDevices()
    {
        this.ChangeConnectionState(Connected, "Connected");
    }

    public string GetDeviceAddress()
    {
        return this.connectionState == Connected ? BallAddress : null;
    }

    public void ChangeConnectionState(int state, string message)
    {
        this.connectionState = state;
        this.OnConnectionStateChange?.Invoke(state, message);
    }

    public void Bounce(int type, float sumG)
    {
        this.OnBounce?.Invoke(type, sumG);
    }
}
