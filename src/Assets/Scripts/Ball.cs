/*
 * Passes input to Game.instance.MoveBall: a bounce event from the plugin singleton passes true,
 * and a new screen touch passes false. Start subscribes the handlers to the plugin's events and
 * caches the Rigidbody. Connection-state changes either start a device scan or log the device
 * address.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Ball : MonoBehaviour
{
    public Text text;
    public Rigidbody rb;
    private float previousTouch;

    void Start()
    {
        Singleton<WRLDSBallPlugin>.Instance.OnConnectionStateChange += new WRLDSBallPlugin.WRLDSAndroidPluginCallback.ConnectionStateChangeDelegate(ConnectionStateChangeHandler);
        Singleton<WRLDSBallPlugin>.Instance.OnBounce += new WRLDSBallPlugin.WRLDSAndroidPluginCallback.BounceDelegate(BounceHandler);
        Singleton<WRLDSBallPlugin>.Instance.OnFifoData += new WRLDSBallPlugin.WRLDSAndroidPluginCallback.FifoDataDelegate(FifoData);
        this.rb = this.GetComponent<Rigidbody>();
	}

    IEnumerator ExecuteAfterTime(float time)
    {
        yield return new WaitForSeconds(time);

        Singleton<WRLDSBallPlugin>.Instance.ScanForDevices();
    }
    void Update()
    {
        // Fires only when the touch count rises above last frame's, so a held touch moves the ball
        // once: going from 0 to 1 triggers it, while staying at 1 does not.
        if (Input.touchCount > previousTouch)
        {
            Game.instance.MoveBall(false);
        }
        this.previousTouch = Input.touchCount;
    }

    void BounceHandler(int type, float sumG)
    {
        Game.instance.MoveBall(true);
    }

    void FifoData(AndroidJavaObject fifoDataObject)
    {
    }

    void ConnectionStateChangeHandler(int connectionState, string stateMessage)
    {
        Debug.Log("ConnectionStateChange: " + connectionState);

        // State 2 starts a device scan and state 6 logs the device address; other states are only
        // logged above.
        switch (connectionState)
        {
            case 2:
            {
                    Singleton<WRLDSBallPlugin>.Instance.ScanForDevices();
                    break;
                }
            case 6:
                {
                    string deviceAddress = Singleton<WRLDSBallPlugin>.Instance.GetDeviceAddress();
                    Debug.Log("Device Address: " + deviceAddress);
                    break;
                }
        }
    }

}
