/*
 * Runs the client side of the network game. On wake it connects over TCP to the stored host on
 * port 55555, starts a lobby thread for the handshake and clock sync, and preloads the game scene.
 * The lobby thread hands over to a game thread that relays rounds. Both threads signal the main
 * thread only through the changeScene and goToTitleScreen flags, which coroutines poll each frame
 * to fade and switch scenes. The answer time that CommitAnswer stores on the main thread is picked
 * up and sent by the game thread.
 */
using System.Net;
using System.Net.Sockets;
using System;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Client : MonoBehaviour
{
    public static Client instance;

    /// <summary>
    /// Set by the game thread and read on the main thread to allow an answer. It stays true until a
    /// round starts.
    /// </summary>
    public bool blocked = true;

    private string hostIp;
    private string nickname;
    private TcpClient server;
    private Thread lobbyThread;
    private Thread gameThread;
    private AsyncOperation loadGame;
    private bool changeScene = false;
    /// <summary>
    /// Answer time for the current round. Null means no answer yet, and the game thread clears it
    /// at the start of each round.
    /// </summary>
    private double? timestamp = null;

    private bool goToTitleScreen;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            nickname = (string)Bunker.GetObject("NICKNAME");
            hostIp = (string)Bunker.GetObject("HOSTNAME");

            server = new TcpClient();
            Debug.Log("Connecting");
            try
            {
                // IPAddress.Parse accepts only a literal address, not a host name. On failure the
                // method returns early, so no thread, scene preload or coroutine is started.
                server.Connect(IPAddress.Parse(hostIp), 55555);

            } catch(Exception e)
            {
                Debug.Log(e);
                return;

            }
            Debug.Log("Connected");
            lobbyThread = new Thread(LobbyThread);
            lobbyThread.Start();

            loadGame = SceneManager.LoadSceneAsync("cl_game_scene");
            // The game scene is held back until WaitForGameStart has faded the overlay in.
            loadGame.allowSceneActivation = false;

            StartCoroutine(WaitForGameStart());
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public IEnumerator WaitForGameStart()
    {
        while (!changeScene && !goToTitleScreen)
            yield return null;
        // A failed handshake or time sync sends the player back to the title screen.
        if (goToTitleScreen)
        {
            StartCoroutine(WaitForTitleScreen());
            yield break;
        }
        Black_Canvas.FadeIn();
        while (Black_Canvas.IsFading)
            yield return null;
        loadGame.allowSceneActivation = true;
        goToTitleScreen = false;
        // The same object persists into the game scene and keeps waiting for the game to end.
        StartCoroutine(WaitForTitleScreen());

    }

    public IEnumerator WaitForTitleScreen()
    {
        while (!goToTitleScreen)
            yield return null;
        Black_Canvas.FadeIn();
        while (Black_Canvas.IsFading)
            yield return null;
        SceneManager.LoadScene("cl_title_scene");

        // Destroying the client runs OnDestroy, which stops the threads and closes the socket. A
        // destroyed object compares equal to null in Unity, so a later Client can take the static
        // slot.
        Destroy(gameObject);
    }

    public static void CommitAnswer()
    {
        // Only stamps the synced clock. The game thread sends the value if the round is still
        // open.
        instance.timestamp = Timestamp.Timer;
        Debug.Log(instance.timestamp.Value);
    }

    private void OnDestroy()
    {
        // Either thread may still be spinning on Available, so both are aborted before the socket
        // is closed.
        if(lobbyThread != null)
            lobbyThread.Abort();

        if (gameThread != null)
            gameThread.Abort();

        if(server != null)
            server.Close();
    }

    /// <summary>
    /// Each message but the clock and the round trip is taken as everything available at once, so
    /// the protocol relies on the other sends arriving separately.
    /// </summary>
    public void LobbyThread()
    {
        try
        {
            byte[] buffer;
            string message;

            NetworkStream ns = server.GetStream();

            // Busy-waits for the first reply. Only a reply starting with ACCEPT lets the handshake
            // continue.
            while (server.Available == 0){ }

            buffer = new byte[server.Available];
            ns.Read(buffer, 0, buffer.Length);
            message = System.Text.Encoding.UTF8.GetString(buffer);

            if (!message.StartsWith("ACCEPT"))
            {
                Debug.Log("Closing connection");
                server.Close();
                goToTitleScreen = true;
                return;
            }

            Debug.Log("Send nickname");

            // The nickname is sent as raw UTF-8 bytes with no length prefix or terminator.
            message = nickname;
            buffer = System.Text.Encoding.UTF8.GetBytes(message);
            ns.Write(buffer, 0, buffer.Length);

            while (true)
            {
                while (server.Available == 0){ }

                buffer = new byte[server.Available];
                ns.Read(buffer, 0, buffer.Length);
                message = System.Text.Encoding.UTF8.GetString(buffer);
                
                // Each CONCHECK is answered with CONOK until SYNCTIME ends the lobby phase. Any
                // other message is ignored.
                if (message.Equals("CONCHECK"))
                {
                    message = "CONOK";
                    buffer = System.Text.Encoding.UTF8.GetBytes(message);
                    ns.Write(buffer, 0, buffer.Length);
                }
                else if (message.Equals("SYNCTIME"))
                {
                    break;
                }
            }

            Debug.Log("SYNCTIME");
            while (server.Available == 0) ;
            // Replies B to the server's first sync message before reading the clock and the round
            // trip.
            buffer = new byte[server.Available];
            ns.Read(buffer, 0, buffer.Length);
            Debug.Log("A -> " + System.Text.Encoding.UTF8.GetString(buffer));
            buffer = System.Text.Encoding.UTF8.GetBytes("B");
            ns.Write(buffer, 0, buffer.Length);

            while (server.Available == 0) ;
            // The clock and the round trip are read by their sizes, as they may arrive together.
            buffer = new byte[8];
            ns.Read(buffer, 0, buffer.Length);
            Debug.Log("double bytes sent: " + buffer.Length);
            // The eight bytes are read as the server's clock value, a double.
            double serverTime = BitConverter.ToDouble(buffer, 0);
            Debug.Log("timestamp " + serverTime);

            while (server.Available == 0) ;
            buffer = new byte[4];
            Debug.Log("ping read " + ns.Read(buffer, 0, buffer.Length));
            // The four bytes are read as an int round trip, which the division below treats as
            // milliseconds.
            int ping = BitConverter.ToInt32(buffer, 0);

            Debug.Log(serverTime + " " + ping + " " + server.Available);
            // Adds half the round trip. Example: ping 40 gives serverTime + 0.02.
            Timestamp.Timer = serverTime + ping / 2000d;

            Debug.Log("SYNC DONE");

            // The game thread reuses the same stream and takes over reading from it.
            gameThread = new Thread(GameThread);
            gameThread.Start();
        } catch (Exception e)
        {
            Debug.Log(e);
            goToTitleScreen = true;
        }
    }

    public void GameThread()
    {
        try
        {
            NetworkStream ns = server.GetStream();

            while (server.Available == 0){ }

            byte[] buffer = new byte[server.Available];
            ns.Read(buffer, 0, buffer.Length);
            string message = System.Text.Encoding.UTF8.GetString(buffer);

            Debug.Log(message);

            // The first message after sync must be exactly STARTGAME. It sets changeScene, so the
            // main thread fades into the game scene.
            if (message.Equals("STARTGAME"))
            {
                changeScene = true;
                Debug.Log("STARTGAME");
            }
            else
            {
                Debug.Log("UNEXPECTED MESSAGE: " + message.Length + " " + message);
                server.Close();
                return;
            }

            bool playing = true;
            blocked = true;

            // Alternates between two states. While blocked it waits for STARTROUND or ENDGAME, and
            // while open it waits for BLOCK or a local answer.
            while (playing)
            {
                if (!server.Connected)
                {
                    playing = false;
                    break;
                }

                if (blocked)
                {
                    // While blocked, any message other than STARTROUND or ENDGAME is read and
                    // dropped.
                    if (server.Available == 0)
                        continue;
                    buffer = new byte[server.Available];
                    ns.Read(buffer, 0, buffer.Length);
                    message = System.Text.Encoding.UTF8.GetString(buffer);
                    Debug.Log(message);
                    if (message.Equals("STARTROUND"))
                    {
                        // Clearing the timestamp before unblocking stops an answer from an earlier
                        // round from being sent.
                        timestamp = null;
                        blocked = false;
                    }
                    else if(message.Equals("ENDGAME"))
                    {
                        playing = false;
                    }

                }
                else
                {
                    if(server.Available > 0)
                    {
                        buffer = new byte[server.Available];
                        ns.Read(buffer, 0, buffer.Length);
                        message = System.Text.Encoding.UTF8.GetString(buffer);

                        // BLOCK closes the round without sending an answer.
                        if (message.Equals("BLOCK"))
                        {
                            blocked = true;
                            continue;
                        }
                    }
                    // Spins until CommitAnswer stores a time, checking the socket on each pass.
                    if (!timestamp.HasValue)
                        continue;

                    // Blocking before the send means each round sends at most one answer, the
                    // 8-byte double from the synced clock.
                    blocked = true;

                    buffer = BitConverter.GetBytes(timestamp.Value);
                    ns.Write(buffer, 0, buffer.Length);
                }
            }
        } catch(Exception e)
        {
            Debug.Log(e);
        }
        // When the loop ends or an exception is caught, the socket is closed and
        // WaitForTitleScreen is signalled to return to the title.
        server.Close();
        goToTitleScreen = true;
    }
}
