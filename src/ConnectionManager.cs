/*
 * Subscribe starts a background loop on the thread pool, which connects, subscribes to the current
 * room and reads until the socket closes, then waits and tries again. Received messages are
 * rebuilt from their frames and posted to the main loop, where Dispatch parses each one and picks
 * its event. The lock guards the loop's token source and the open socket, which both threads
 * touch. The semaphore lets only one send run on the socket at a time.
 */
using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using LitJson;

/// <summary>
/// The live-events connection: one socket to the live server (Main.Settings.apis["live"]), one
/// room (match) subscribed at a time. Every event the server sends is handed to its static event
/// as {"room": ..., "data": ...} on the main loop. A dropped connection is opened again, the last
/// room subscribed again and OnReconnected raised with {"subscribe": {"room": ...}}.
/// </summary>
public class ConnectionManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, and cleared in OnDestroy only while it still points to this object.
    /// </summary>
    public static ConnectionManager Instance { get; private set; }

    public static event Action<string> OnGameEvent;
    public static event Action<string> OnSegmentEvent;
    public static event Action<string> OnUpdatedEvent;
    public static event Action<string> OnMessageReceived;
    public static event Action<string> OnCardLostEvent;
    public static event Action<string> OnCardWonEvent;
    public static event Action<string> OnStatsEvent;
    public static event Action<string> OnFinalized;
    public static event Action<string> OnCardResumedEvent;
    public static event Action<string> OnPresetActivated;
    public static event Action<string> OnReconnected;
    public static event Action<string> OnMatchReload;

    // Seconds between two connection attempts after the socket is lost
    public float reconnectDelay = 2f;

    /// <summary>
    /// Read by the loop on each connection, so a room set while the loop is connecting is still
    /// joined.
    /// </summary>
    string lastRoom;
    ClientWebSocket socket;
    /// <summary>
    /// Non-null exactly while a loop runs; cancelling it ends that loop.
    /// </summary>
    CancellationTokenSource running;
    readonly SemaphoreSlim sending = new SemaphoreSlim(1, 1);
    readonly object sync = new object();

    void Awake()
    {
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    void OnDestroy()
    {
        Close();
        if (Instance == this)
        {
            Instance = null;
            // Dropping every subscriber keeps no handlers of destroyed screens alive past this
            // object.
            OnGameEvent = OnSegmentEvent = OnUpdatedEvent = OnMessageReceived = OnCardLostEvent = OnCardWonEvent = null;
            OnStatsEvent = OnFinalized = OnCardResumedEvent = OnPresetActivated = OnReconnected = OnMatchReload = null;
        }
    }

    /// <summary>
    /// Joins a match's room; the connection is opened on the first subscription.
    /// </summary>
    public void Subscribe(string room)
    {
        lastRoom = room;
        // When this call starts the loop, the loop subscribes to lastRoom itself; a running loop
        // gets the message now.
        if (!EnsureConnection())
            Send(new JsonData { ["subscribe"] = room }.ToJson());
    }

    public void Unsubscribe(string room)
    {
        // Forgetting the room only when it is the current one keeps a reconnect from rejoining it.
        if (lastRoom == room)
            lastRoom = null;
        Send(new JsonData { ["unsubscribe"] = room }.ToJson());
    }

    /// <summary>
    /// Leaves every room and closes the connection (logout); nothing reconnects it until the next
    /// Subscribe.
    /// </summary>
    public static void DisconnectUser()
    {
        if (Instance == null)
            return;
        Instance.lastRoom = null;
        Instance.Close();
    }

    // Starts the connection loop when none runs; true when the loop was started (it subscribes
    // to lastRoom itself once connected).
    bool EnsureConnection()
    {
        lock (sync)
        {
            if (running != null)
                return false;
            string address = Main.Settings != null && Main.Settings.apis != null && Main.Settings.apis.ContainsKey("live") ? Main.Settings.apis["live"] : null;
            if (string.IsNullOrEmpty(address))
            {
                Debug.LogWarning("No live events address in the settings");
                // Returning true stops Subscribe from sending; running stays null, so the next
                // Subscribe tries again.
                return true;
            }
            running = new CancellationTokenSource();
            CancellationToken token = running.Token;
            // The token is captured here, so a later Close cancels this loop even after running is
            // replaced.
            Task.Run(() => Run(new Uri(address), token));
            return true;
        }
    }

    void Close()
    {
        lock (sync)
        {
            if (running == null)
                return;
            running.Cancel();
            running = null;
            // Aborting makes a pending receive or connect throw, so the loop leaves at once.
            try { socket?.Abort(); } catch (Exception) { }
            socket = null;
        }
    }

    async Task Run(Uri address, CancellationToken token)
    {
        // Stays false for the first connection, so OnReconnected is raised only on later ones.
        bool connectedBefore = false;
        while (!token.IsCancellationRequested)
        {
            ClientWebSocket ws = new ClientWebSocket();
            try
            {
                await ws.ConnectAsync(address, token);
                lock (sync)
                {
                    // Close may have run while ConnectAsync awaited; checking under the lock keeps
                    // a cancelled loop from publishing its socket.
                    if (token.IsCancellationRequested) { ws.Abort(); return; }
                    socket = ws;
                }
                string room = lastRoom;
                if (room != null)
                    await SendAsync(ws, new JsonData { ["subscribe"] = room }.ToJson());
                // Handlers get the room nested as {"subscribe": {"room": "42"}}, unlike the flat
                // message sent to the server.
                if (connectedBefore && room != null)
                {
                    string lastsub = new JsonData { ["subscribe"] = new JsonData { ["room"] = room } }.ToJson();
                    Player.Post(() => OnReconnected?.Invoke(lastsub));
                }
                connectedBefore = true;
                await Receive(ws, token);
            }
            catch (Exception e)
            {
                if (!token.IsCancellationRequested)
                    Player.Post(() => Debug.Log("Live connection lost: " + e.Message));
            }
            finally
            {
                ws.Dispose();
            }
            if (token.IsCancellationRequested)
                return;
            // Close cancels the wait and ends the loop; otherwise, with reconnectDelay 2, a lost
            // connection is retried about every 2 seconds.
            try { await Task.Delay(TimeSpan.FromSeconds(reconnectDelay), token); } catch (OperationCanceledException) { return; }
        }
    }

    async Task Receive(ClientWebSocket ws, CancellationToken token)
    {
        byte[] buffer = new byte[8192];
        List<byte> message = new List<byte>();
        // A Close frame returns normally to Run, which then waits and reconnects like after an
        // error.
        while (ws.State == WebSocketState.Open)
        {
            WebSocketReceiveResult result = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), token);
            if (result.MessageType == WebSocketMessageType.Close)
                return;
            // Frames pile up until EndOfMessage: a 20000-byte message arrives as chunks of 8192,
            // 8192 and 3616 bytes.
            message.AddRange(new ArraySegment<byte>(buffer, 0, result.Count));
            if (!result.EndOfMessage)
                continue;
            // Decoding only the whole message keeps a multi-byte UTF-8 character split across
            // frames intact.
            string text = Encoding.UTF8.GetString(message.ToArray());
            message.Clear();
            Player.Post(() => Dispatch(text));
        }
    }

    // Runs on the main loop: hands one server message to its event.
    void Dispatch(string text)
    {
        JsonData message;
        try { message = JsonMapper.ToObject(text); }
        catch (JsonException) { Debug.LogWarning("Bad live message: " + text); return; }
        // Messages that are not objects or carry no event name are dropped without a log.
        if (!message.IsObject || !message.ContainsKey("event"))
            return;

        // A message without a room gives handlers an empty room string.
        string room = message.ContainsKey("room") && message["room"] != null ? message["room"].ToString() : string.Empty;
        JsonData payload = new JsonData { ["room"] = room };
        payload["data"] = message.ContainsKey("data") ? message["data"] : null;
        string json = payload.ToJson();

        switch (message["event"].ToString())
        {
            case "GameEvent": OnGameEvent?.Invoke(json); break;
            case "SegmentEvent": OnSegmentEvent?.Invoke(json); break;
            case "UpdatedEvent": OnUpdatedEvent?.Invoke(json); break;
            case "MessageReceived": OnMessageReceived?.Invoke(json); break;
            case "CardLostEvent": OnCardLostEvent?.Invoke(json); break;
            case "CardWonEvent": OnCardWonEvent?.Invoke(json); break;
            case "StatsEvent": OnStatsEvent?.Invoke(json); break;
            case "Finalized": OnFinalized?.Invoke(json); break;
            case "CardResumedEvent": OnCardResumedEvent?.Invoke(json); break;
            case "PresetActivated": OnPresetActivated?.Invoke(json); break;
            // This handler gets the bare room, not the JSON payload.
            case "MatchReload": OnMatchReload?.Invoke(room); break;
            default: Debug.Log("Unknown live event " + message["event"]); break;
        }
    }

    void Send(string text)
    {
        // A local copy, since Close may null the field at any moment from another call.
        ClientWebSocket ws = socket;
        // Nothing is sent while the socket is missing or not open; the message is not queued.
        if (ws == null || ws.State != WebSocketState.Open)
            return;
        // Posted to the thread pool so the caller never waits on the socket.
        Task.Run(() => SendAsync(ws, text));
    }

    async Task SendAsync(ClientWebSocket ws, string text)
    {
        await sending.WaitAsync();
        try
        {
            // Any send error is swallowed, so the message is simply lost.
            await ws.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, true, CancellationToken.None);
        }
        catch (Exception) { }
        finally
        {
            // Released in finally so a failed send never blocks later ones.
            sending.Release();
        }
    }
}
