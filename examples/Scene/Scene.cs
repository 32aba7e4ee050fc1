// Stand-in for the Unity editor's Play: builds the scene in code (what the editor's scene file holds),
// runs Start and the frames, and reads `click X Y` and `frames N` lines from standard input.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.MLAgents;
using Unity.MLAgents.Sensors;
using UnityEngine;
using UnityEngine.InputSystem;
using Object = UnityEngine.Object;

/// <summary>
/// Objects that have already been sent Start. HashSet.Add returns false for one seen before, so
/// StartNew starts nothing twice. It is cleared on each Build so every object of the new scene gets
/// Start.
/// </summary>
public static class Scene
{
    private static readonly HashSet<GameObject> started = new HashSet<GameObject>();

    // Screen point (x, y) is world (x, z): square (Row y, Col x); move buttons at (9, (int)MoveType);
    // the Stepping box at (11, 0) and the PersonIsPlaying box at (11, 1).
    public static WorldController Build(bool playTests)
    {
        // Clears any earlier scene so Build can run again, as each test's constructor does.
        // Destroy takes each object out of GameObject.All, and only active objects are found here.
        foreach (GameObject old in Object.FindObjectsOfType<GameObject>())
        {
            Object.Destroy(old);
        }
        started.Clear();

        // Universe is made before World, so it comes first in the scene list and in each Frame.
        // Its Update therefore copies the option boxes into WorldController's statics before
        // WorldController.Update reads them.
        GameObject universe = new GameObject("Universe");
        UniverseController universeController = universe.AddComponent<UniverseController>();
        GameObject world = new GameObject("World");
        world.transform.parent = universe.transform;
        WorldController worldController = world.AddComponent<WorldController>();

        // Both prefabs are filled in before StartNew, because WorldController.Start clones them at
        // once. Instantiate copies component fields shallowly, so the piece clones start with
        // references to these same four Material objects.
        worldController.SquarePrefab = Prefab<SquareController>("Square");
        worldController.CheckerPrefab = Prefab<CheckersController>("Checker");
        CheckersController checker = worldController.CheckerPrefab.GetComponent<CheckersController>();
        checker.RedPawnMaterial = new Material { name = "RedPawn" };
        checker.RedKingMaterial = new Material { name = "RedKing" };
        checker.WhitePawnMaterial = new Material { name = "WhitePawn" };
        checker.WhiteKingMaterial = new Material { name = "WhiteKing" };

        worldController.RedAgent = Agent(world, AgentController.SideEnum.Red);
        worldController.WhiteAgent = Agent(world, AgentController.SideEnum.White);
        worldController.RedAgent.otherAgent = worldController.WhiteAgent;
        worldController.WhiteAgent.otherAgent = worldController.RedAgent;

        new GameObject("Input").AddComponent<InputController>();
        // ScreenPointToRay takes the camera's height as the ray's origin y. Raycast ignores it and
        // picks the highest collider under the point.
        new GameObject("Main Camera").AddComponent<Camera>().transform.position = new Vector3(0, 10, 0);
        // The loop includes Reset: nine buttons, from screen (9, 0) for FwdLeft to (9, 8) for
        // Reset, each holding its MoveType.
        for (WorldController.MoveType type = WorldController.MoveType.FwdLeft; type <= WorldController.MoveType.Reset; type++)
        {
            ButtonController button = Clickable<ButtonController>("Button" + type, 9, (int)type);
            button.WorldController = worldController;
            button.MoveType = type;
        }
        // A Click at screen (11, 0) or (11, 1) hits these boxes.
        universeController.SteppingBox = Box("Stepping", 0);
        universeController.PersonIsPlayingBox = Box("PersonIsPlaying", 1);
        // Made before StartNew, so PlayTests gets its Start within this Build.
        if (playTests)
        {
            new GameObject("PlayTests").AddComponent<PlayTests>();
        }
        // Runs World's Start, which lays out the board. The board is therefore set when Build
        // returns, and Board(world) shows it without a Frame.
        StartNew();
        return worldController;
    }

    /// <summary>
    /// Placed at world (x, 0, y), which is screen point (x, y). The Collider lets Raycast hit it,
    /// and the Renderer gives Box something to colour.
    /// </summary>
    private static T Clickable<T>(string name, float x, float y) where T : Component, new()
    {
        GameObject gameObject = new GameObject(name);
        gameObject.transform.position = new Vector3(x, 0, y);
        T component = gameObject.AddComponent<T>();
        gameObject.AddComponent<Renderer>();
        gameObject.AddComponent<Collider>();
        return component;
    }

    // A prefab asset: active, as its clones must be, and out of the scene.
    private static GameObject Prefab<T>(string name) where T : Component, new()
    {
        // Out of GameObject.All, the prefab is never found, started, updated, hit or sensed. It
        // stays active, so Instantiate's copies start active too.
        GameObject prefab = Clickable<T>(name, 0, 0).gameObject;
        GameObject.All.Remove(prefab);
        return prefab;
    }

    private static AgentController Agent(GameObject world, AgentController.SideEnum side)
    {
        GameObject gameObject = new GameObject(side + "Agent");
        gameObject.transform.parent = world.transform;
        AgentController agent = gameObject.AddComponent<AgentController>();
        agent.World = world;
        agent.side = side;
        // One discrete branch of 12 * 8 = 96 actions, where 8 matches the MoveType values before
        // Reset. The Academy step draws one action from those the agent's mask leaves enabled.
        agent.BranchSize = 12 * 8;
        // A piece's tag must be one of these four to be marked; its place in this array is its
        // slot in the cell's one-hot.
        gameObject.AddComponent<GridSensorComponent>().DetectableTags = new[] { "redPawn", "redKing", "whitePawn", "whiteKing" };
        return agent;
    }

    private static CheckBox Box(string name, float y)
    {
        CheckBox box = Clickable<CheckBox>(name, 11, y);
        box.InactiveColor = new Material { name = name + "Off" };
        box.ActiveColor = new Material { name = name + "On" };
        // Each box starts showing its Off material.
        box.GetComponent<Renderer>().material = box.InactiveColor;
        return box;
    }

    // Start on each object made since the last call, and on those that their Start makes.
    private static void StartNew()
    {
        List<GameObject> fresh;
        // Where(started.Add) passes only unseen objects and records them, and ToList runs it once
        // before any Start is sent. Starts can create objects: World's Start makes 64 squares and
        // the pieces, and a later pass starts those. The loop ends on a pass that finds nothing
        // new.
        while ((fresh = Object.FindObjectsOfType<GameObject>().Where(started.Add).ToList()).Count > 0)
        {
            fresh.ForEach(gameObject => gameObject.SendMessage("Start"));
        }
    }

    public static void Frame()
    {
        // Objects made since the last frame, such as pieces from a Reset, get Start before their
        // first Update.
        StartNew();
        // The array is taken once, in scene-list order, so objects made during these Updates wait
        // for the next frame.
        foreach (GameObject gameObject in Object.FindObjectsOfType<GameObject>())
        {
            if (gameObject.activeSelf)
            {
                gameObject.SendMessage("Update");
            }
        }
        // Runs last, so a decision requested during Update gets its random action in this same
        // frame; an agent's first step also calls OnEpisodeBegin.
        Academy.Instance.EnvironmentStep();
    }

    // The Input System's Fire action, then OnMouseUp on what lies under the pointer, then a frame.
    public static void Click(float x, float y)
    {
        // Set before OnFire, so anything reading Mouse.current sees this point.
        Mouse.current.position.Value = new Vector2(x, y);
        Object.FindObjectOfType<InputController>().OnFire(new InputAction.CallbackContext { phase = InputActionPhase.Performed });
        // A piece at height 1 is hit before its square at height 0. A click on empty space hits
        // nothing and sends no OnMouseUp.
        if (Physics.Raycast(Camera.main.ScreenPointToRay(new Vector2(x, y)), out RaycastHit hit))
        {
            hit.collider.gameObject.SendMessage("OnMouseUp");
        }
        // The frame after the click lets an option box take effect and an agent's answer be played
        // before Click returns.
        Frame();
    }

    // In BoardData's notation: the first line is Row 7; r/w pawns, R/W kings, '-' empty.
    public static string Board(WorldController world)
    {
        return string.Join("\n", Enumerable.Range(0, 8).Select(line => new string(world.Squares.Skip((7 - line) * 8).Take(8)
            .Select(square => square.Checkers == null ? '-' : "-RrwW"[(int)square.Checkers.Type]).ToArray())));
    }

    public static void Main(string[] args)
    {
        // Any argument equal to "playtests" adds the PlayTests object.
        WorldController world = Build(args.Contains("playtests"));
        Console.WriteLine(Board(world));
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Only whole-number coordinates are accepted; "click 3 5" is screen (3, 5), which is
            // Row 5, Col 3.
            if (words.Length == 3 && words[0] == "click" && int.TryParse(words[1], out int x) && int.TryParse(words[2], out int y))
            {
                Click(x, y);
            }
            else if (words.Length == 2 && words[0] == "frames" && int.TryParse(words[1], out int frames))
            {
                // An N of zero or less runs no frame but still prints the board.
                for (int i = 0; i < frames; i++)
                {
                    Frame();
                }
            }
            else
            {
                Console.WriteLine("Lines: click X Y | frames N");
                // Skips the board print for any line that is not a command, blank lines included.
                continue;
            }
            Console.WriteLine(Board(world));
        }
    }
}
