/*
 * Collects notification messages into a queue through a static Show, which uses the instance set
 * in Awake. Each entry keeps its text and a good flag. Show marks the queue as playing on the
 * first entry and returns early while it is already marked.
 */
using System.Collections.Generic;
using UnityEngine;

public class UserNotificationsModule : MonoBehaviour {

    public static UserNotificationsModule instance;
    List<userNotification> Queue = new List<userNotification>();
    bool queuePlaying;

    public void Awake( )
    {
        instance = this;
    }

    public static void Show( string text, bool good = true )
    {
        instance.Queue.Add( new userNotification( text, good ) );

        if( instance.queuePlaying)
            return;

        instance.queuePlaying = true;
    }
    
}

public class userNotification
{
    string text;
    bool good;
    public userNotification( string text, bool good )
    {
        this.text = text;
        this.good = good;
    }
}
