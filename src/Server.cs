/*
 * Runs a timed song-answering game over TCP. A lobby thread accepts up to maxClients connections
 * on port 55555, and each connection gets a ClientName thread that reads the name, runs keep-alive
 * checks until StartGame, then sends clock-sync data and marks itself ready. GameThread waits
 * until every client is ready, sends STARTGAME and raises startGame, which makes
 * WaitForSceneChange start GameCoroutine. The coroutine plays each song, while GameThread uses the
 * shared flags clientsCanAnswer, oneSecondDelta and endGame to signal rounds and collects answer
 * timestamps into results.
 */
using NAudio;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System.Threading;
using System.Collections;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class Server : MonoBehaviour
{
    /// <summary>
    /// startAt is the position passed to GameAudio.PlayClipFrom, and playFor is each answer window
    /// in seconds and also the base of the points award.
    /// </summary>
    List<string> playlist;
    int startAt;
    int playFor;
    int maxClients;
    /// <summary>
    /// Shared by the lobby, client and game threads; additions and removals from the lobby and
    /// client threads lock it.
    /// </summary>
    List<ClientName> clients;
    string localIp;
    string globalIp;
    /// <summary>
    /// Set once by StartGame; it ends LobbyThread's loop and each ClientThread's keep-alive loop.
    /// </summary>
    bool gameStarts;

    /// <summary>
    /// The single live Server; Awake destroys any later copy.
    /// </summary>
    static Server instance;

    Thread lobbyThread;
    Thread gameThread;
    TcpListener tcpserver;

    AsyncOperation loadGame;

    /// <summary>
    /// Raised by GameThread once STARTGAME is sent; WaitForSceneChange polls it.
    /// </summary>
    bool startGame;
    /// <summary>
    /// True during a song's answer window; GameThread switches protocol state on it.
    /// </summary>
    bool clientsCanAnswer;
    /// <summary>
    /// Set by GameThread when an answer arrives inside the window; GameCoroutine then plays one
    /// more second and clears it.
    /// </summary>
    bool oneSecondDelta;
    bool countdown;
    List<Result> results;
    /// <summary>
    /// 9 means no verdict is expected, 0 means GameCoroutine is waiting for one, 1 means right and
    /// -1 means wrong.
    /// </summary>
    int answerMode;
    bool endGame;

    public class ClientName
    {
        public TcpClient client;
        public string name;
        public Thread clientThread;
        public Server server;
        public bool ready;
        public int points;

        NetworkStream stream;

        /// <summary>
        /// The thread starts immediately, so the greeting goes out on accept; name stays empty
        /// until the client sends one.
        /// </summary>
        public ClientName(TcpClient client, string name, Server server)
        {
            points = 0;

            this.client = client;
            this.name = name;
            this.server = server;

            clientThread = new Thread(ClientThread);
            ready = false;
            clientThread.Start();
        }

        private void ClientThread()
        {
            // Receive name message from client.
            try
            {
                stream = client.GetStream();
                byte[] bytes = Encoding.UTF8.GetBytes("ACCEPT FROM " + server.localIp);
                stream.Write(bytes, 0, bytes.Length);

                // Spins until data arrives, then reads everything buffered at once; that text
                // becomes the player's name.
                while (client.Available == 0) {}
                bytes = new byte[client.Available];
                stream.Read(bytes, 0, bytes.Length);

                string data = Encoding.UTF8.GetString(bytes);
                name = data;
                CanvasInterface.instance.mainPlayerList.AddPlayer(data);

                DateTime previousCheck = DateTime.Now;
                // Keep-alive phase until gameStarts; each check sends CONCHECK and needs exactly
                // CONOK back, otherwise the client is dropped from the list and the UI.
                while (!server.gameStarts)
                {
                    // Seconds is the whole-seconds part, so a check waits two full seconds: 1.9 s
                    // gives 1 and waits, 2.0 s gives 2 and sends.
                    if ((DateTime.Now - previousCheck).Seconds > 1f)
                    {
                        Debug.Log("CONCHECK");
                        data = "CONCHECK";
                        bytes = Encoding.UTF8.GetBytes(data);
                        stream.Write(bytes, 0, bytes.Length);

                        previousCheck = DateTime.Now;

                        while (client.Available == 0)
                        {
                            if ((DateTime.Now - previousCheck).Seconds > 1f)
                            {
                                Debug.Log("CONNECTION LOST: " + name);
                                lock (server.clients)
                                    server.clients.Remove(this);
                                client.Close();
                                CanvasInterface.instance.mainPlayerList.RemovePlayer(name);
                                return;
                            }
                        }
                        bytes = new byte[client.Available];
                        stream.Read(bytes, 0, bytes.Length);
                        data = Encoding.UTF8.GetString(bytes);
                        if (data.Equals("CONOK"))
                        {
                            previousCheck = DateTime.Now;
                        }
                        else
                        {
                            Debug.Log("CONNECTION LOST: " + name);
                            lock (server.clients)
                                server.clients.Remove(this);
                            client.Close();
                            CanvasInterface.instance.mainPlayerList.RemovePlayer(name);
                            return;
                        }
                    }
                }

                Debug.Log("SYNCTIME");
                bytes = Encoding.UTF8.GetBytes("SYNCTIME");
                stream.Write(bytes, 0, bytes.Length);
                // The stream keeps no message boundaries, so the pauses separate consecutive
                // writes in time.
                Thread.Sleep(200);

                // Round trip: the one-byte "A" buffer also receives the one-byte reply, and a
                // reply after 40 ms gives miliDelta 40.
                previousCheck = DateTime.Now;
                bytes = Encoding.UTF8.GetBytes("A");
                stream.Write(bytes, 0, bytes.Length);
                while (client.Available == 0) { }
                stream.Read(bytes, 0, bytes.Length);
                Debug.Log("B -> " + Encoding.UTF8.GetString(bytes));
                DateTime now = DateTime.Now;
                int miliDelta = (int)(now - previousCheck).TotalMilliseconds;

                // The server clock goes out as an 8-byte double, then the round trip as a 4-byte
                // int, both in BitConverter's platform byte order.
                stream.Write(BitConverter.GetBytes(Timestamp.Timer), 0, 8);       //sent timer [double]
                Thread.Sleep(50);
                stream.Write(BitConverter.GetBytes(miliDelta), 0, 4);
                stream.Flush();
                Thread.Sleep(100);

                Debug.Log("SYNC DONE");
                ready = true;
            }
            catch (Exception e) when (e is ObjectDisposedException || e is IOException
                || e is SocketException)
            {
                // Socket failures remove the client; other exceptions are only logged and the
                // thread ends with ready still false.
                Debug.Log("CONNECTION LOST: " + name);
                lock (server.clients)
                    server.clients.Remove(this);
                client.Close();
                return;
            }
            catch (Exception e)
            {
                Debug.Log(e);
            }
        }
    }

    /// <summary>
    /// timeStamp is the client's reported value, compared against each song's startingTime.
    /// </summary>
    public struct Result
    {
        public ClientName client;
        public double timeStamp;
    }

    /// <summary>
    /// Only takes effect while answerMode is 0, during GameCoroutine's verdict wait, so the first
    /// call per round wins.
    /// </summary>
    public static void SetAnswerMode(bool isTrue)
    {
        if (instance.answerMode==0)
            instance.answerMode = isTrue ? 1 : -1;
    }

    /// <summary>
    /// Without ready settings in Bunker it returns to the title scene; otherwise it reads the lobby
    /// settings, binds the listener to the local address and starts the lobby thread.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;

            DontDestroyOnLoad(gameObject);

            if (!Bunker.IsReady)
            {
                instance = null;
                Destroy(gameObject);
                SceneManager.LoadScene("sv_title_scene");
                return;
            }

            // Each value is cast to its expected type, so a key holding another type throws here.
            maxClients = (int)Bunker.GetObjectAndRemove("MAX_CLIENTS");
            startAt = (int)Bunker.GetObjectAndRemove("START_AT");
            playFor = (int)Bunker.GetObjectAndRemove("PLAY_FOR");
            playlist = (List<string>)Bunker.GetObjectAndRemove("PLAYLIST");

            clients = new List<ClientName>();
            localIp = Networking.GetLocalIPAddress();

            CanvasInterface.instance.scndLocalIp.text = localIp;
            CanvasInterface.instance.mainLocalIp.text = localIp;

            tcpserver = new TcpListener(IPAddress.Parse(localIp), 55555);
            lobbyThread = new Thread(LobbyThread);
            lobbyThread.Start();


            startGame = false;
            StartCoroutine(WaitForSceneChange());
        }
        else
        {
            Destroy(gameObject);
        }        
    }

    /// <summary>
    /// Shows the lobby count each frame until startGame, then fades out and loads the game scene;
    /// the coroutine survives the load because the object persists.
    /// </summary>
    public IEnumerator WaitForSceneChange()
    {
        while (!startGame)
        {
            CanvasInterface.instance.scndPlayerCount.text = clients.Count + " / " + maxClients + " players";
            yield return null;
        }

        Black_Canvas.FadeIn();
        while (Black_Canvas.IsFading)
        {
            yield return null;
        }

        // GameCoroutine starts with a one-second wait, so its work runs after the load below.
        StartCoroutine(GameCoroutine());

        SceneManager.LoadScene("sv_game_scene");
    }

    /// <summary>
    /// Also runs when GameCoroutine destroys the object at game end.
    /// </summary>
    private void OnDestroy()
    {
        if (lobbyThread != null)
            lobbyThread.Abort();

        if (gameThread != null)
            gameThread.Abort();

        if (tcpserver != null)
            tcpserver.Stop();

        if (clients != null)
            foreach (ClientName client in clients)
            {
                client.clientThread.Abort();
                client.client.Close();
            }
    }

    /// <summary>
    /// gameStarts moves every client thread from keep-alive to clock sync and ends the lobby.
    /// </summary>
    public void StartGame()
    {
        Debug.Log("Start game");

        gameStarts = true;

        gameThread = new Thread(GameThread);
        gameThread.Start();
    }

    /// <summary>
    /// GameCoroutine polls countdown to know when the count is over.
    /// </summary>
    public IEnumerator GameCountdown(int seconds)
    {
        countdown = true;

        float timer = seconds;
        yield return null;

        while (timer > 0)
        {
            timer -= Time.deltaTime;
            GameInterface.instance.gameTimer.SetTime(timer, seconds);
            GameInterface.instance.mainTimer.SetTime(timer, seconds);
            yield return null;
        }

        countdown = false;
    }

    public struct PointTuple
    {
        public string name;
        public int points;
    }
    /// <summary>
    /// Ascending order puts the highest score last: 5 against 8 gives -1.
    /// </summary>
    public static int ComparePoints(PointTuple x, PointTuple y)
    {
        if (x.points == y.points)
        {
            return 0;
        }
        else if (x.points < y.points)
        {
            return -1;
        }
        return 1;
    }


    /// <summary>
    /// Each song is one round: countdown, playback from startAt, an answer window, a verdict on the
    /// earliest answer, then the title.
    /// </summary>
    public IEnumerator GameCoroutine()
    {
        yield return new WaitForSeconds(1f);

        BackgroundMusic.Stop();

        int currentSong = 0;
        results = new List<Result>();
        answerMode = 9;
        while (currentSong<playlist.Count)
        {
            // GameThread adds results from its own thread, so each access locks the list.
            lock (results)
                results.Clear();

            AudioClip song = Music.GetAudioClipFromFile(playlist[currentSong]);
            GameInterface.instance.song.text = new FileInfo(playlist[currentSong]).Name;
            GameInterface.instance.results.text = string.Empty;
            GameInterface.instance.winner.text = string.Empty;

            GameAudio.SetAudioClip(song);

            StartCoroutine(GameCountdown(3));
            while (countdown)
            {
                yield return null;
            }

            GameAudio.PlayClipFrom(startAt);

            // Answer timestamps are measured against this Timestamp clock value.
            double startingTime = Timestamp.Timer;

            clientsCanAnswer = true;

            float timer = playFor;
            while (true)
            {
                yield return null;

                timer -= Time.deltaTime;

                GameInterface.instance.gameTimer.SetTime(timer, playFor);
                GameInterface.instance.mainTimer.SetTime(timer, playFor);

                // The window ends when playFor runs out or GameThread reports an answer; the song
                // then plays one more second before answers close.
                if (timer <= 0 || oneSecondDelta)
                {
                    oneSecondDelta = true;

                    yield return new WaitForSeconds(1f);

                    GameAudio.StopClip();

                    clientsCanAnswer = false;

                    oneSecondDelta = false;

                    break;
                }
            }

            Result? fastest = null;
            string resultString = string.Empty;
            lock (results)
                foreach (Result item in results)
                {
                    // Elapsed time is cut to milliseconds: 2.34567 becomes 2345, shown as 2.345.
                    resultString += "\n" + item.client.name + " --- " + ((int)((item.timeStamp - startingTime) * 1000) / 1000.0);
                    // If timestamps are equal, the first received answer is kept.
                    if (fastest == null || item.timeStamp < fastest.Value.timeStamp)
                        fastest = item;
                }

            GameInterface.instance.results.text = resultString;
            if (fastest != null)
            {
                GameInterface.instance.winner.text = fastest.Value.client.name;
                GameInterface.instance.gameLabel.GetComponentInChildren<Text>().text = fastest.Value.client.name;

                while (GameInterface.instance.gameLabel.alpha < 1)
                {
                    GameInterface.instance.gameLabel.alpha = Mathf.Min(GameInterface.instance.gameLabel.alpha + Time.deltaTime, 1);
                    yield return null;
                }

                answerMode = 0;
                while (answerMode==0)
                {
                    yield return null;
                }

                if (answerMode==1)
                {
                    // With playFor 10 and an answer 3.7 s after start, (int)3.7 is 3, so 10 - 3 +
                    // 1 gives 8 points.
                    fastest.Value.client.points += playFor - (int)(fastest.Value.timeStamp - startingTime) + 1;
                    GameAudio.PlayRight();
                }
                else
                {
                    GameAudio.PlayWrong();
                }

                // The label shows green or red while fading at 1.5 per second, about two thirds of
                // a second, then gets its color back.
                Color backupColor = GameInterface.instance.gameLabel.GetComponent<Image>().color;
                Color targetColor = answerMode==1?Color.green:Color.red;
                GameInterface.instance.gameLabel.GetComponent<Image>().color = targetColor;

                while (GameInterface.instance.gameLabel.alpha > 0)
                {
                    GameInterface.instance.gameLabel.alpha = Mathf.Max(GameInterface.instance.gameLabel.alpha - 1.5f * Time.deltaTime, 0);
                    yield return null;
                }

                GameInterface.instance.gameLabel.GetComponent<Image>().color = backupColor;

                // Back to 9 so verdict calls between rounds are ignored.
                answerMode = 9;
            }
            else
            {
                GameInterface.instance.winner.text = "<Nobody>";
            }

            GameInterface.instance.gameLabel.GetComponentInChildren<Text>().text = new FileInfo(playlist[currentSong]).Name;

            while (GameInterface.instance.gameLabel.alpha < 1)
            {
                GameInterface.instance.gameLabel.alpha = Mathf.Min(GameInterface.instance.gameLabel.alpha + 2 * Time.deltaTime, 1);
                yield return null;
            }

            yield return new WaitForSeconds(3f);

            while (GameInterface.instance.gameLabel.alpha > 0)
            {
                GameInterface.instance.gameLabel.alpha = Mathf.Max(GameInterface.instance.gameLabel.alpha - 3 * Time.deltaTime, 0);
                yield return null;
            }

            ++currentSong;
        }
        // Scores are stored sorted under POINTS for the result scene; endGame lets GameThread send
        // ENDGAME between rounds.
        List<PointTuple> points = new List<PointTuple>();
        foreach (ClientName client in clients)
        {
            PointTuple point = new PointTuple() { name = client.name, points = client.points};
            points.Add(point);
        }
        endGame = true;
        points.Sort(ComparePoints);
        Bunker.AddObject("POINTS", points);

        yield return new WaitForSeconds(1f);

        Black_Canvas.FadeIn();
        while (Black_Canvas.IsFading)
        {
            yield return null;
        }
        
        SceneManager.LoadScene("sv_result_scene");

        BackgroundMusic.Play();

        Destroy(gameObject);
    }

    /// <summary>
    /// After STARTGAME, loops between two states: 0 drains stale input and waits for a round or the
    /// end, and 1 collects answers until the window closes.
    /// </summary>
    private void GameThread()
    {
        Debug.Log("Clienet count: " + clients.Count);

        bool start = false;
        // Busy-waits on the current list, so a removed client no longer holds it up.
        while (!start)
        {
            start = true;
            lock (clients)
                foreach (ClientName client in clients)
                {
                    if (!client.ready)
                    {
                        start = false;
                        break;
                    }
                }
        }

        Debug.Log("STARTGAME");
        byte[] bytes;
        foreach (ClientName client in clients)
        {
            bytes = Encoding.UTF8.GetBytes("STARTGAME");
            Debug.Log("STARTGAME length: " + bytes.Length);
            Debug.Log((char)bytes[0]);
            client.client.GetStream().Write(bytes, 0, bytes.Length);
        }

        Thread.Sleep(500);
        startGame = true;

        int currentProtocol = 0;
        bool blockWasSent = false;
        while (true)
        {
            try
            {
                // Clients whose sockets report disconnected are dropped at the start of each pass.
                LinkedList<ClientName> toRemove = new LinkedList<ClientName>();
                foreach (ClientName client in clients)
                {
                    if (!client.client.Connected)
                    {
                        Debug.Log("NOT CONNECTED " + client.name);
                        toRemove.AddLast(client);
                    }
                }

                foreach (ClientName client in toRemove)
                {
                    clients.Remove(client);
                }
                toRemove.Clear();
                toRemove = null;

                switch (currentProtocol)
                {
                    //STARTROUND
                    case 0:
                        //clear incoming before starting round
                        foreach (ClientName client in clients)
                        {
                            // Leftover bytes are discarded so they are not read as an answer next
                            // round.
                            if (client.client.Available>0)
                            {
                                bytes = new byte[client.client.Available];
                                client.client.GetStream().Read(bytes, 0, bytes.Length);
                            }
                        }

                        if (clientsCanAnswer)
                        {
                            currentProtocol = 1;
                            blockWasSent = false;
                            Debug.Log("STARTROUND");
                            foreach (ClientName client in clients)
                            {
                                bytes = Encoding.UTF8.GetBytes("STARTROUND");
                                client.client.GetStream().Write(bytes, 0, bytes.Length);
                            }
                        }
                        else if (endGame)
                        {
                            Debug.Log("ENDGAME");
                            foreach (ClientName client in clients)
                            {
                                bytes = Encoding.UTF8.GetBytes("ENDGAME");
                                client.client.GetStream().Write(bytes, 0, bytes.Length);

                                client.client.Close();
                            }
                            clients.Clear();
                            return;
                        }
                        break;
                    //ENDROUND
                    case 1:
                        foreach (ClientName client in clients)
                        {
                            // Reads only once a full 8-byte double is buffered; each further 8
                            // bytes adds another result.
                            if (client.client.Available >= 8)
                            {
                                bytes = new byte[8];
                                client.client.GetStream().Read(bytes, 0, bytes.Length);

                                double timeStamp = BitConverter.ToDouble(bytes, 0);
                                Debug.Log("RESULT: " + client.name + " " + timeStamp);

                                Result result = new Result() { client = client, timeStamp = timeStamp };
                                lock (results)
                                    results.Add(result);

                                // Answers after the window closes are recorded but do not shorten
                                // the song.
                                if (clientsCanAnswer)
                                {
                                    oneSecondDelta = true;
                                }                                
                            }
                        }
                        // BLOCK goes out once per round, after the first answer.
                        if (oneSecondDelta && !blockWasSent)
                        {
                            Debug.Log("BLOCK");
                            foreach (ClientName client in clients)
                            {
                                bytes = Encoding.UTF8.GetBytes("BLOCK");
                                client.client.GetStream().Write(bytes, 0, bytes.Length);
                            }
                            blockWasSent = true;
                        }

                        if (!clientsCanAnswer)
                        {                            
                            currentProtocol = 0;
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                Debug.Log(e);
            }

        }
    }

    /// <summary>
    /// Listens while fewer than maxClients are connected, stops when full and restarts if the count
    /// drops, until StartGame.
    /// </summary>
    private void LobbyThread()
    {
        bool listening = false;

        while (!gameStarts)
        {
            if (clients.Count == maxClients)
            {
                continue;
            }

            Debug.Log("Start server");

            try
            {
                tcpserver.Start();
            }
            catch (Exception exc)
            {
                Debug.Log(exc);
            }

            listening = true;
            Debug.Log("Start listening");
            while (listening)
            {
                // Polling Pending instead of blocking in AcceptTcpClient lets gameStarts end the
                // wait.
                while (!tcpserver.Pending() && !gameStarts)
                {}

                // A game started before the lobby filled takes no more players.
                if (gameStarts)
                    break;

                TcpClient client = tcpserver.AcceptTcpClient();

                Debug.Log("Client connected");
                lock (clients)
                    clients.Add(new ClientName(client, string.Empty, this));

                if (clients.Count == maxClients)
                {
                    listening = false;
                    tcpserver.Stop();
                }
            }
        }

        tcpserver.Stop();
    }
}
