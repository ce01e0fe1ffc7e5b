// Plays the Unity engine's part for the host and the player: builds the scenes that the scripts
// load, runs the frame loop of the stand-in and carries out one typed command a frame.
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Program
{
    /// <summary>
    /// Filled by the reader thread and drained by the frame loop on the main thread, so it must be
    /// a concurrent queue.
    /// </summary>
    static readonly ConcurrentQueue<string> commands = new ConcurrentQueue<string>();

    /// <summary>
    /// `Example.exe host` starts at sv_title_scene, `Example.exe player` at cl_title_scene.
    /// </summary>
    public static void Main(string[] args)
    {
        // Only an exact first argument "host" picks the host; no arguments or any other word
        // starts the player.
        bool host = args.Length > 0 && args[0] == "host";
        // Both title scenes share one builder: the host's title leads on to sv_create_scene, the
        // player's to cl_search_scene, and only the host gets background music.
        Engine.AddScene("sv_title_scene", () => Title("sv_create_scene", true));
        Engine.AddScene("cl_title_scene", () => Title("cl_search_scene", false));
        Engine.AddScene("sv_create_scene", Create);
        Engine.AddScene("sv_lobby_scene", Lobby);
        Engine.AddScene("sv_game_scene", Game);
        Engine.AddScene("sv_result_scene", Results);
        Engine.AddScene("cl_search_scene", Search);
        // Scene builders run while Awake is held back, so fields set after Add, such as lobby.ip,
        // are in place before any Awake runs.
        Engine.AddScene("cl_lobby_scene", () =>
        {
            ClLobby lobby = Add<ClLobby>("ClLobby");
            lobby.ip = Add<Text>("ip", lobby.transform);
            lobby.panel = Add<CanvasGroup>("panel", lobby.transform);
            Add<Client>("Client");
        });
        Engine.AddScene("cl_game_scene", () => Add<ClGame>("ClGame"));

        // ReadLine blocks, so input is read on its own thread and the frame loop never waits for
        // it; the loop ends when input closes and ReadLine gives null.
        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                commands.Enqueue(line);
        });
        // As a background thread it never keeps the process alive on its own.
        reader.IsBackground = true;
        reader.Start();

        // At most one command runs a frame, so three lines typed at once take three frames. Run
        // wraps this in Guard, so an exception from a bad command is logged and the loop goes on.
        Engine.Run(host ? "sv_title_scene" : "cl_title_scene", () =>
        {
            string command;
            if (commands.TryDequeue(out command))
                Execute(command);
        });
    }

    static void Execute(string command)
    {
        // The split stops at three parts so the last one keeps its spaces: "click files My
        // Song.ogg" gives words "click", "files" and "My Song.ogg".
        string[] words = command.Split(new[] { ' ' }, 3);
        // With fewer than three words rest is empty, as for "click up".
        string rest = words.Length > 2 ? words[2] : string.Empty;
        switch (words[0])
        {
            case "key":
                // Enum.Parse needs a KeyCode member name in matching case, such as "key Return";
                // any other name throws.
                Engine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
                break;
            case "type":
                Find<InputField>(words[1]).text = rest;
                break;
            case "pick":
                // rest is the option index as a number, such as "pick startAt 2".
                Find<Dropdown>(words[1]).value = int.Parse(rest);
                break;
            case "click":
                Click(words[1], rest);
                break;
            case "show":
                StringBuilder screen = new StringBuilder("scene " + Engine.SceneName + "\n");
                // Only active objects are listed, in depth-first order, and only those with a
                // Text; newlines are escaped so each label stays on one line.
                foreach (GameObject go in Engine.ActiveObjects())
                {
                    Text text = go.GetComponent<Text>();
                    if (text != null)
                        screen.Append("  " + go.name + ": " + text.text.Replace("\n", "\\n") + "\n");
                }
                // One write, closed by a blank line, so the screen reaches a reader whole.
                Console.WriteLine(screen);
                break;
            default:
                Debug.Log("Unknown command: " + command);
                break;
        }
    }

    /// <summary>
    /// button names a fixed action; label is read only by the list cases, which pick a row by its
    /// text.
    /// </summary>
    static void Click(string button, string label)
    {
        switch (button)
        {
            case "up":
                Object.FindObjectOfType<FileBrowser>().MoveUp();
                break;
            case "export":
                Object.FindObjectOfType<Playlist>().ExportCurrentList();
                break;
            case "start":
                // SvCreate exists only in the create scene; when it is not active the start goes
                // to the lobby's Server.
                SvCreate create = Object.FindObjectOfType<SvCreate>();
                if (create != null)
                    create.StartGame();
                else
                    Object.FindObjectOfType<Server>().StartGame();
                break;
            case "right":
            case "wrong":
                // Both words share one call, with true for "right" and false for "wrong".
                Object.FindObjectOfType<GameInterface>().SetAnswer(button == "right");
                break;
            case "continue":
                Object.FindObjectOfType<SvResults>().ProcessClick();
                break;
            case "connect":
                Object.FindObjectOfType<ClSearch>().ProcessClick();
                break;
            case "files":
                Row<FileBrowserElement>(Object.FindObjectOfType<FileBrowser>(), label).ProcessClick();
                break;
            case "playlist":
                Row<PlaylistElement>(Object.FindObjectOfType<Playlist>(), label).ProcessClick();
                break;
            case "saved":
                Row<PlaylistBrowserElement>(Object.FindObjectOfType<PlaylistBrowser>(), label).ProcessClick();
                break;
            default:
                Debug.Log("Unknown button: " + button);
                break;
        }
    }

    /// <summary>
    /// The active row of the list's content whose label reads label.
    /// </summary>
    static T Row<T>(Component list, string label) where T : Component
    {
        // Only the direct children of content are checked, each by its first Text in depth-first
        // order. An inactive row yields no Text and is skipped, and with duplicate labels the
        // first row wins.
        foreach (Transform row in list.GetComponent<ScrollRect>().content)
        {
            Text text = row.GetComponentInChildren<Text>();
            if (text != null && text.text == label)
                return row.GetComponent<T>();
        }
        // This exception, like the one from Find, is logged by the frame loop's Guard.
        throw new ArgumentException("No row labelled " + label);
    }

    static T Find<T>(string name) where T : Component
    {
        // An object with the right name but without a T is passed over, and the search goes on to
        // the next active object.
        foreach (GameObject go in Engine.ActiveObjects())
            if (go.name == name && go.GetComponent<T>() != null)
                return go.GetComponent<T>();
        throw new ArgumentException("No " + typeof(T).Name + " named " + name);
    }

    static GameObject Make(string name, Transform parent)
    {
        GameObject go = new GameObject(name);
        // Without a parent the object stays a root, which is what lets DontDestroyOnLoad and scene
        // loads handle it.
        if (parent != null)
            go.transform.SetParent(parent);
        return go;
    }

    static T Add<T>(string name, Transform parent = null) where T : Component, new()
    {
        // Outside a scene build the new component wakes at once; inside one it waits until the
        // builder returns.
        return Make(name, parent).AddComponent<T>();
    }

    static AudioClip Blank(string name)
    {
        // 44100 samples at 44100 Hz on one channel makes a silent clip one second long.
        return AudioClip.Create(name, 44100, 1, 44100, false);
    }

    static void Title(string targetScene, bool host)
    {
        Black_Canvas canvas = Add<Black_Canvas>("Black_Canvas");
        canvas.mainCanvas = Add<CanvasGroup>("mainCanvas", canvas.transform);
        canvas.secondCanvas = Add<CanvasGroup>("secondCanvas", canvas.transform);
        Add<Bunker>("Bunker");
        Add<Timestamp>("Timestamp");
        Add<TitleScreen>("TitleScreen").targetScene = targetScene;
        if (host)
        {
            AudioSource music = Add<AudioSource>("BackgroundMusic");
            music.clip = Blank("music");
            music.gameObject.AddComponent<BackgroundMusic>();
        }
    }

    /// <summary>
    /// A list with a ScrollRect whose content holds the rows.
    /// </summary>
    static T List<T>(string name) where T : Component, new()
    {
        T list = Add<T>(name);
        // Rows go under the child named content, not under the list itself, which is where Row
        // looks.
        list.gameObject.AddComponent<ScrollRect>().content = Make("content", list.transform).transform;
        return list;
    }

    /// <summary>
    /// A row with its label, a child Text named after the list that shows it.
    /// </summary>
    static T Template<T>(string list, Transform parent, bool active) where T : Component, new()
    {
        // The row is named after its type and its label Text after the list, so the files template
        // has a child Text named files.
        T row = Add<T>(typeof(T).Name, parent);
        Add<Text>(list, row.transform);
        // An inactive template is left out of ActiveObjects, so show, Find and Row never see it.
        row.gameObject.SetActive(active);
        return row;
    }

    static void Create()
    {
        SvCreate create = Add<SvCreate>("SvCreate");
        create.maxClients = Add<InputField>("maxClients", create.transform);
        create.startAt = Add<Dropdown>("startAt", create.transform);
        create.playFor = Add<Dropdown>("playFor", create.transform);

        Playlist playlist = List<Playlist>("Playlist");
        FileBrowser files = List<FileBrowser>("FileBrowser");
        PlaylistBrowser saved = List<PlaylistBrowser>("PlaylistBrowser");
        create.playlist = playlist;
        files.playlist = playlist;
        // The template sits under the list object, not under content, so it is never counted as a
        // row.
        files.prefab = Template<FileBrowserElement>("files", files.transform, false);
        // Playlist looks its rows up among its children, so its template stands apart; it sets a
        // row's label before it activates the row, so the template is active.
        playlist.prefab = Template<PlaylistElement>("playlist", null, true);
        playlist.browser = saved;
        // The Clear row goes straight into content and is active, so "click saved Clear" reaches
        // it.
        PlaylistBrowserElement clear = Template<PlaylistBrowserElement>("saved",
            saved.GetComponent<ScrollRect>().content, true);
        clear.GetComponentInChildren<Text>().text = "Clear";
        clear.playlist = playlist;
        saved.prefab = Template<PlaylistBrowserElement>("saved", saved.transform, false);
        // Set on the template so that each copy made from it starts with the same playlist.
        saved.prefab.playlist = playlist;
    }

    static void Lobby()
    {
        CanvasInterface canvas = Add<CanvasInterface>("CanvasInterface");
        canvas.mainLocalIp = Add<Text>("mainLocalIp", canvas.transform);
        canvas.scndLocalIp = Add<Text>("scndLocalIp", canvas.transform);
        canvas.scndPlayerCount = Add<Text>("scndPlayerCount", canvas.transform);
        canvas.mainPlayerList = Add<PlayerList>("mainPlayerList", canvas.transform);
        // The player template is hidden so that it shows neither on screen nor in show.
        canvas.mainPlayerList.prefab = Add<Text>("player", canvas.transform);
        canvas.mainPlayerList.prefab.gameObject.SetActive(false);
        Add<Server>("Server");
    }

    static GameTimer Timer(string name, Transform parent)
    {
        // The timer's Text carries the timer's own name, so two timers under one parent show as
        // gameTimer and mainTimer.
        GameTimer timer = Add<GameTimer>(name, parent);
        Add<Text>(name, timer.transform);
        Add<Image>("fill", timer.transform);
        return timer;
    }

    static void Game()
    {
        GameInterface game = Add<GameInterface>("GameInterface");
        game.gameTimer = Timer("gameTimer", game.transform);
        game.mainTimer = Timer("mainTimer", game.transform);
        game.gameLabel = Add<CanvasGroup>("gameLabel", game.transform);
        // The label starts fully transparent.
        game.gameLabel.alpha = 0;
        game.gameLabel.gameObject.AddComponent<Image>();
        Add<Text>("gameLabelText", game.gameLabel.transform);
        game.results = Add<Text>("results", game.transform);
        game.winner = Add<Text>("winner", game.transform);
        game.song = Add<Text>("song", game.transform);

        GameAudio audio = Add<GameAudio>("GameAudio");
        // GameAudio and its AudioSource sit on one object.
        audio.gameObject.AddComponent<AudioSource>();
        audio.correct = Blank("correct");
        audio.wrong = Blank("wrong");
    }

    static void Results()
    {
        SvResults results = Add<SvResults>("SvResults");
        results.mainPlayers = Add<Text>("mainPlayers", results.transform);
        results.mainPoints = Add<Text>("mainPoints", results.transform);
        results.secondPlayers = Add<Text>("secondPlayers", results.transform);
        results.secondPoints = Add<Text>("secondPoints", results.transform);
    }

    static void Search()
    {
        ClSearch search = Add<ClSearch>("ClSearch");
        search.nickname = Add<InputField>("nickname", search.transform);
        search.ip = Add<InputField>("ip", search.transform);
    }
}
