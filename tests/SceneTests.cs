/*
 * Drives the scene that Scene.Build makes through Scene.Click and Scene.Frame, then checks the
 * board, piece positions, option statics, console log and trace file. The constructor captures
 * console output, deletes trace.txt and builds a fresh scene. So each test starts from the
 * laid-out board with no frame run yet.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

// What a person and the agents do, through the scene that examples/Scene builds and its clicks and frames.
public class SceneTests
{
    /// <summary>
    /// The first board joined by newlines, which is what Scene.Board prints for a fresh layout.
    /// </summary>
    private static readonly string LaidOut = string.Join("\n", BoardData.TheBoards[0]);
    private readonly StringWriter log = new StringWriter();
    private readonly WorldController world;

    public SceneTests()
    {
        // Debug.Log writes to the console, so messages such as "Game over" land in log.
        Console.SetOut(log);
        // Each test then reads only the trace lines its own run writes.
        File.Delete("trace.txt");
        world = Scene.Build(false);
    }

    private string Positions(AgentController.SideEnum side)
    {
        // A taken piece has no CurrentSquare and shows as an empty entry, so the string changes
        // when any piece of that side moves or is taken.
        return string.Join(",", world.ColorCheckers(side).Select(piece => piece.CurrentSquare?.Index));
    }

    [Fact]
    public void LaysOutTheBoardAtStartAndOnReset()
    {
        Assert.Equal(LaidOut, Scene.Board(world));
        // With no person playing, this frame lets White's agent move, so the board then differs
        // from the layout.
        Scene.Frame();
        // With person mode on from this frame, no agent moves, so after the Reset click the board
        // is exactly as laid out.
        Scene.Click(11, 1);
        Assert.NotEqual(LaidOut, Scene.Board(world));
        Scene.Click(9, (int)WorldController.MoveType.Reset);
        Assert.Equal(LaidOut, Scene.Board(world));
    }

    [Fact]
    public void MovesTheSelectedPieceWithAMoveButton()
    {
        Scene.Click(11, 1);
        // Screen (1, 5) hits the piece at Row 5, Col 1 before its square; White's FwdLeft leads to
        // Row 4, Col 2.
        Scene.Click(1, 5);
        Scene.Click(9, (int)WorldController.MoveType.FwdLeft);
        Assert.Null(world.Squares[5 * 8 + 1].Checkers);
        Assert.Equal("White12", world.Squares[4 * 8 + 2].Checkers.name);
    }

    [Fact]
    public void PlayTestsPass()
    {
        Scene.Build(true);
        // The assertion looks for the tally line in the captured console output.
        Scene.Frame();
        Assert.Contains("Tests passed=39 failed=0", log.ToString());
    }

    [Fact]
    public void AgentsTakeTurnsUntilTheGameEnds()
    {
        string red = Positions(AgentController.SideEnum.Red), white = Positions(AgentController.SideEnum.White);
        // White moves first, so after one frame only White's positions differ, and after the next
        // only Red's.
        Scene.Frame();
        Assert.Equal(red, Positions(AgentController.SideEnum.Red));
        Assert.NotEqual(white, Positions(AgentController.SideEnum.White));
        white = Positions(AgentController.SideEnum.White);
        Scene.Frame();
        Assert.NotEqual(red, Positions(AgentController.SideEnum.Red));
        Assert.Equal(white, Positions(AgentController.SideEnum.White));
        // Random moves go on until a game ends, for at most 50000 frames. The frame that ends the
        // game also lays the board out again, which the last assert checks.
        for (int i = 0; i < 50000 && !log.ToString().Contains("Game over"); i++)
        {
            Scene.Frame();
        }
        Assert.Contains("Game over", log.ToString());
        Assert.DoesNotContain("MOVE:", log.ToString());
        Assert.Equal(LaidOut, Scene.Board(world));
    }

    [Fact]
    public void APersonsMoveIsAnsweredByTheAgent()
    {
        string red = Positions(AgentController.SideEnum.Red);
        Scene.Click(11, 1);
        Scene.Click(3, 5);
        // Row 4, Col 3 is straight ahead of the piece at Row 5, Col 3, a square no diagonal move
        // reaches, so nothing moves.
        Scene.Click(3, 4);
        Assert.Equal(LaidOut, Scene.Board(world));
        // Row 4, Col 2 is White's FwdRight from Row 5, Col 3. The move passes the turn, and Red's
        // agent answers in the same frame.
        Scene.Click(2, 4);
        Assert.Equal("White13", world.Squares[4 * 8 + 2].Checkers.name);
        Assert.NotEqual(red, Positions(AgentController.SideEnum.Red));
        Assert.StartsWith("Red", File.ReadAllLines("trace.txt").Single());
    }

    [Fact]
    public void SteppingTracesMovesAndPrintsWhitesGrid()
    {
        // Turning Stepping on while agents play lets White's agent move in this same frame with
        // the grids written, and the one trace line is White's.
        Scene.Click(11, 0);
        Assert.Contains("GRID:     /WP/    /WP/    /WP/    /WP/", log.ToString());
        Assert.Contains("GRID: RP/    /RP/    /RP/    /RP/    /", log.ToString());
        Assert.StartsWith("White", File.ReadAllLines("trace.txt").Single());
    }

    [Fact]
    public void OptionBoxesTurnOnAndOff()
    {
        // Each box is clicked twice, and both options are checked after each round. Universe's
        // Update copies the boxes into the statics in the frame of each click.
        Scene.Click(11, 0);
        Scene.Click(11, 1);
        Assert.True(WorldController.Stepping && WorldController.PersonIsPlaying);
        Scene.Click(11, 0);
        Scene.Click(11, 1);
        Assert.False(WorldController.Stepping || WorldController.PersonIsPlaying);
    }

    [Fact]
    public void RulesRefuseAJumpOverNoPieceOfTheOtherSideAndAMoveOfNoPiece()
    {
        // At the start, the jumps of Checkers[8] and Checkers[4] both report NothingToJump.
        world.CurrentPiece = world.Checkers[8];
        Assert.Equal(WorldController.MoveReturn.NothingToJump, world.Move(WorldController.MoveType.JumpFwdRight));
        world.CurrentPiece = world.Checkers[4];
        Assert.Equal(WorldController.MoveReturn.NothingToJump, world.Move(WorldController.MoveType.JumpFwdRight));
        // With no CurrentPiece, Check reports MoveOffBoard and Move neither moves nor crowns, so
        // the board stays as laid out.
        world.CurrentPiece = null;
        world.Move(WorldController.MoveType.FwdLeft);
        Assert.Equal(LaidOut, Scene.Board(world));
    }
}
