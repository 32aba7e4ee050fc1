/*
 * An ML-Agents agent that plays one side of a checkers game by driving a shared WorldController.
 * On each decision, CollectObservations supplies a side flag and both scores.
 * WriteDiscreteActionMask then enables only the legal checker and move pairs in a single 96-option
 * branch. OnActionReceived decodes the chosen option, applies it through WorldController.Move,
 * handles promotion, optional tracing and shaping rewards, and signals that this side is done.
 * Start resolves the WorldController and UniverseController from World, so both are null until
 * Start has run, and reflection helpers let WriteSensorGrid log the grid sensor's raw buffer as a
 * board.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;
using UnityEngine;




public class AgentController : Agent
{
    public GameObject World;
    public enum SideEnum
    {
        Red, 
        White
    };
    public SideEnum side;
    protected WorldController worldController;
    protected UniverseController universeController;
    public AgentController otherAgent;
    private GridSensorBase gridSensorBase;
    private readonly Queue<string> previousMoves = new Queue<string>();
    public SideEnum OtherSide
    {
        get { return side == SideEnum.Red ? SideEnum.White : SideEnum.Red; }
    }

    private void Start()
    {
        // World's parent must carry a UniverseController; if it doesn't, GetComponent returns null
        // and this field stays null.
        universeController = World.transform.parent.GetComponent<UniverseController>();
        // GetComponentInParent checks World itself first, then its ancestors.
        worldController = World.GetComponentInParent<WorldController>();
    }

    private void InitGrids()
    {
        // Takes the agent's first registered sensor, expects it to be a StackingSensor, and
        // unwraps it to the GridSensorBase it stacks; any other layout fails these casts with
        // InvalidCastException.
        gridSensorBase = (GridSensorBase)GetWrappedSensor((StackingSensor)GetSensors(this)[0]);
    }

    public void WriteSensorGrid()
    {
        // Red returns at once, so only the White agent logs the grid.
        if (side == SideEnum.Red)
        {
            return;
        }

        // Resolved on first use and cached for every later call.
        if (gridSensorBase == null) { InitGrids(); }

        float[] grid = GetPerceptionBuffer(gridSensorBase);

        WriteSensorSection(grid);
    }


    /// <summary>
    /// Reads the first 256 floats as 64 cells of four channels, 8 cells per logged row, then logs
    /// the count of non-zero values. Each cell's four values are joined as text and matched:
    /// 0,0,1,0 gives "0010" and prints "WP". Any other pattern, including "0000" or several
    /// channels set, prints four spaces. f must hold at least 256 entries.
    /// </summary>
    public void WriteSensorSection(float[] f)
    {
        int count = 0;
        string rowStr = "";
        string oneGrid = "";
        for (int i = 1; i <= 256; i++)
        {
            // A float 1 prints as "1" and 0 as "0", which is what the four-character patterns
            // need; a fractional value matches nothing.
            oneGrid += f[i-1].ToString();
            if (i % 4 == 0)
            {
                string shortPiece;
                if (oneGrid.Equals("1000")) {shortPiece = "RP";}
                else if (oneGrid.Equals("0100")) {shortPiece = "RK";}
                else if (oneGrid.Equals("0010")) {shortPiece = "WP";}
                else if (oneGrid.Equals("0001")) {shortPiece = "WK";}
                else {shortPiece ="    ";}
                rowStr += shortPiece + "/";
                oneGrid = "";
            }

            // Every 32 values close a row: 32 / 4 = 8 cells per row, and 256 / 32 = 8 rows.
            if (i % 32 == 0)
            {
                UnityEngine.Debug.Log("GRID: " + rowStr);
                rowStr = "";
            }

            // Counts non-zero channel values, not cells, so a cell with two channels set adds 2.
            if (f[i-1] != 0)
            {
                count++;
            }
        }
             
        UnityEngine.Debug.Log(side.ToString() + " count=" + count);
    }

    /// <summary>
    /// Reads GridSensorBase's private perception buffer via reflection; if no field has that name,
    /// GetField returns null and GetValue throws NullReferenceException.
    /// </summary>
    public static float[] GetPerceptionBuffer(GridSensorBase obj)
    {
        System.Type type = typeof(GridSensorBase);
        var field = type.GetField("m_PerceptionBuffer", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        return (float[])field.GetValue(obj);
    }

    /// <summary>
    /// Same reflection pattern, reading the Agent base class's private sensor list.
    /// </summary>
    public static List<ISensor> GetSensors(Agent obj)
    {
        System.Type type = typeof(Agent);
        var field = type.GetField("sensors", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        return (List<ISensor>)field.GetValue(obj);
    }

    
    /// <summary>
    /// Same pattern again, returning the sensor a StackingSensor wraps.
    /// </summary>
    public static ISensor GetWrappedSensor(StackingSensor obj)
    {
        System.Type type = typeof(StackingSensor);
        var field = type.GetField("m_WrappedSensor", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        return (ISensor)field.GetValue(obj);
    }

    /// <summary>
    /// Creates T through a non-public instance constructor whose parameters match args.
    /// Assembly.CreateInstance returns null when the type name isn't found in T's assembly.
    /// </summary>
    public static T CreateInstance<T>(params object[] args)
    {
        var type = typeof(T);
        var instance = type.Assembly.CreateInstance(
            type.FullName, false,
            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic,
            null, args, null, null);
        return (T)instance;
    }


    public override void OnEpisodeBegin()
    {
        base.OnEpisodeBegin();
        // Each episode starts with the queue emptied and then holding exactly the five entries "1"
        // to "5".
        previousMoves.Clear();
        previousMoves.Enqueue("1");
        previousMoves.Enqueue("2");
        previousMoves.Enqueue("3");
        previousMoves.Enqueue("4");
        previousMoves.Enqueue("5");

    }

    
    /// <summary>
    /// Two-branch mask. Branch 0 is indexed by square index and branch 1 by eight move types.
    /// Branch 0 is first disabled for every square, then re-enabled for squares that start a legal
    /// move. Branch 1 turns off a move type only when no legal move of that type exists anywhere,
    /// so the two branches are masked independently, not as pairs.
    /// </summary>
    public void WriteDiscreteActionMask2(IDiscreteActionMask actionMask)
    {
        int branch = 0;
        foreach (SquareController sq in this.worldController.Squares)
        {
            actionMask.SetActionEnabled(branch, sq.Index, false);
        }

        List<Move> moves = this.worldController.GetAllLegalMoves(this.side);
        foreach (Move move in moves)
        {
            actionMask.SetActionEnabled(branch, move.squareIndex, true);
        }

        // Now do move choices
        branch = 1;
        bool fl=false, fr=false, bl=false, br=false, jfl=false, jfr=false, jbl=false, jbr=false;
        foreach (Move move in moves)
        {
            switch (move.moveType)
            {
                case WorldController.MoveType.FwdLeft: fl = true; break;
                case WorldController.MoveType.FwdRight: fr = true; break;
                case WorldController.MoveType.BackLeft: bl = true; break;
                case WorldController.MoveType.BackRight: br = true; break;
                case WorldController.MoveType.JumpFwdLeft: jfl = true; break;
                case WorldController.MoveType.JumpFwdRight: jfr = true; break;
                case WorldController.MoveType.JumpBackLeft: jbl = true; break;
                case WorldController.MoveType.JumpBackRight: jbr = true; break;
            }
        }

        // Branch 1 options are fixed positions 0 to 7, in the order FwdLeft, FwdRight, BackLeft,
        // BackRight, then the four jumps.
        if (!fl) { actionMask.SetActionEnabled(branch, 0, false); }
        if (!fr) { actionMask.SetActionEnabled(branch, 1, false); }
        if (!bl) { actionMask.SetActionEnabled(branch, 2, false); }
        if (!br) { actionMask.SetActionEnabled(branch, 3, false); }
        if (!jfl) { actionMask.SetActionEnabled(branch, 4, false); }
        if (!jfr) { actionMask.SetActionEnabled(branch, 5, false); }
        if (!jbl) { actionMask.SetActionEnabled(branch, 6, false); }
        if (!jbr) { actionMask.SetActionEnabled(branch, 7, false); }
    }

    /// <summary>
    /// Single branch of 4*3*8 = 96 options, 12 checker slots times 8 move types. All options start
    /// disabled, and each legal move enables slot*8 + moveType, where slot is the moving checker's
    /// position in this side's ColorCheckers list. For example, the checker at position 2 with move
    /// type value 5 enables option 21. OnActionReceived decodes with the same /8 and %8, so the
    /// list order must stay the same between masking and acting.
    /// </summary>
    public override void WriteDiscreteActionMask(IDiscreteActionMask actionMask)
    {
        int branch = 0;

        // Make it all false
        for (int i = 0; i < (4*3*8); i++)
        {
            actionMask.SetActionEnabled(branch, i, false);
        }

        List<Move> moves = this.worldController.GetAllLegalMoves(this.side);
        foreach (Move move in moves)
        {
            // squareIndex is the square the moving checker stands on, so its Checkers field is the
            // piece that moves.
            SquareController sq = this.worldController.Squares[move.squareIndex];

            int index = this.worldController.ColorCheckers(this.side).IndexOf(sq.Checkers);
            index *= 8;
            index += (int)move.moveType;

            actionMask.SetActionEnabled(branch, index, true);
        }
    }


    /// <summary>
    /// Three observations: 1 for Red or 0 for White, then each side's score count divided by 12, so
    /// counts 0 to 12 map to 0..1.
    /// </summary>
    public override void CollectObservations(VectorSensor sensor)
    {
        sensor.AddObservation(side == SideEnum.Red);
        sensor.AddObservation(worldController.RedScoreCount / 12f);
        sensor.AddObservation(worldController.WhiteScoreCount / 12f);
    }

    public override void OnActionReceived(ActionBuffers actionBuffers)
    {
        // Inverse of the mask encoding: option 21 gives checkerIndex 21 / 8 = 2 and move 21 % 8 =
        // 5.
        int nnMove = actionBuffers.DiscreteActions[0];
        int checkerIndex = nnMove / 8;
        int move = nnMove % 8;
        CheckersController moverChecker = this.worldController.ColorCheckers(this.side)[checkerIndex];
        // Captured before the move so the trace line can show both the from and the to square.
        int currentSquare = moverChecker.CurrentSquare.Index;

        WorldController.MoveType mType = (WorldController.MoveType)move;
        // Count for OtherSide taken before the move; the same count taken after it decides the
        // -0.8 or +0.8 shaping below.
        int otherJumps = this.worldController.GetCountOfJumps(OtherSide);
        WorldController.MoveReturn retMove = this.worldController.Move(this.side, currentSquare, mType);
        // A rejected move is only logged; SignalAgentDone still runs at the end.
        if (retMove != WorldController.MoveReturn.OK)
        {
            UnityEngine.Debug.Log("MOVE: " + this.side.ToString() + " nnMove="+nnMove + " square=" + currentSquare + " move="+move + " move=" + mType.ToString() + " ret=" + retMove);
        }
        else
        {
            // Promotion: a red pawn ending on row 7, or a white pawn on row 0, becomes a king.
            // Assigning Type also swaps its material and tag, and 0.8 is passed to Reward.
            if (moverChecker.Type == CheckersController.PieceType.RedPawn && moverChecker.CurrentSquare.Row == 7)
            {
                moverChecker.Type = CheckersController.PieceType.RedKing;
                Reward(0.8f);
            }

            if (moverChecker.Type == CheckersController.PieceType.WhitePawn && moverChecker.CurrentSquare.Row == 0)
            {
                moverChecker.Type = CheckersController.PieceType.WhiteKing;
                Reward(0.8f);
            }

            // Appends "name from/to/type" to trace.txt in the working directory, only while
            // stepping or while a person plays. Red lines get a three-space indent and White lines
            // none.
            if (WorldController.Stepping || WorldController.PersonIsPlaying)
            {
                using (StreamWriter writer = File.AppendText("trace.txt"))
                {
                    string indent = "   ";
                    if (moverChecker.Side == SideEnum.White)
                    {
                        indent = "";
                    }
                    int newSquare = moverChecker.CurrentSquare.Index;
                    string moveStr = currentSquare + "/" + newSquare + "/" + mType.ToString();
                    writer.WriteLine(moverChecker.name + " " + indent + moveStr);
                }
            }

            // Both counts are for OtherSide. If the count rose, -0.8 is passed to Reward; if it
            // fell and this move was a plain, non-jump step, +0.8 is passed.
            int myJumps = this.worldController.GetCountOfJumps(OtherSide);
            if (myJumps > otherJumps)
            {
                Reward(-0.8f);
            }
            if (myJumps < otherJumps)
            {
                if (mType is WorldController.MoveType.FwdLeft or WorldController.MoveType.FwdRight or WorldController.MoveType.BackLeft or WorldController.MoveType.BackRight)
                {
                    Reward(0.8f);
                }
            }

            // On top of the above, each successful plain step passes -0.1 and each jump passes
            // 1.0. For example, a plain step that lowered the count passes +0.8 and then -0.1.
            if (mType is WorldController.MoveType.FwdLeft or WorldController.MoveType.FwdRight or WorldController.MoveType.BackLeft or WorldController.MoveType.BackRight)
            {
                Reward(-0.1f);
            }

            if (mType is WorldController.MoveType.JumpFwdLeft or WorldController.MoveType.JumpFwdRight or WorldController.MoveType.JumpBackLeft or WorldController.MoveType.JumpBackRight)
            {
                Reward(1.0f);
            }
        }

        // Runs whether or not the move succeeded.
        this.worldController.SignalAgentDone(this.side);
    }

    private void Reward(float reward)
    {
    }

    public override void Heuristic(in ActionBuffers actionsOut)
    {
    }

}
