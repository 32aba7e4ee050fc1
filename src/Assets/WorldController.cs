/*
 * Holds a checkers board of 64 squares and lays its pieces out from BoardData on Start, on the
 * Reset move and when a game ends. Check works out a move's target and jumped square and judges
 * the move; MovePiece applies it, and Move adds crowning for CurrentPiece. Each square's Checkers
 * and each piece's CurrentSquare point at each other and change together in Place, MovePiece and
 * LayOut. PassTurn flips the side to move after an agent's or a person's move, and while no person
 * plays, Update asks that side's agent for a decision every frame.
 */
using System.Collections.Generic;
using UnityEngine;

// The board: its squares and pieces, the move rules and the turns of the Red and White sides.
public class WorldController : MonoBehaviour
{
    /// <summary>
    /// Check relies on this order. It reads (int)type % 4 &gt;= 2 as back and an even value as
    /// left, and treats values from JumpFwdLeft on as two-square jumps; the loops over moves stop
    /// before Reset, the one value that is not a move.
    /// </summary>
    public enum MoveType
    {
        FwdLeft,
        FwdRight,
        BackLeft,
        BackRight,
        JumpFwdLeft,
        JumpFwdRight,
        JumpBackLeft,
        JumpBackRight,
        Reset
    }

    public enum MoveReturn
    {
        OK,
        MoveOffBoard,
        PieceAlreadyThere,
        MustBeKing,
        NothingToJump
    }

    /// <summary>
    /// Static, so shared by every WorldController and kept across a rebuilt scene.
    /// UniverseController.Update copies the boxes into them each frame.
    /// </summary>
    public static bool Stepping;
    public static bool PersonIsPlaying;

    public GameObject SquarePrefab;
    public GameObject CheckerPrefab;
    /// <summary>
    /// Index into BoardData.TheBoards, read by LayOut.
    /// </summary>
    public int BoardIndex = 0;
    /// <summary>
    /// The side to move after each LayOut; with White here, White's agent moves in the first frame.
    /// </summary>
    public AgentController.SideEnum FirstSide = AgentController.SideEnum.White;
    public AgentController RedAgent;
    public AgentController WhiteAgent;

    [HideInInspector]
    public List<SquareController> Squares = new List<SquareController>();
    [HideInInspector]
    public List<CheckersController> Checkers = new List<CheckersController>();
    [HideInInspector]
    public CheckersController CurrentPiece;
    [HideInInspector]
    public int RedScoreCount;
    [HideInInspector]
    public int WhiteScoreCount;
    /// <summary>
    /// The side to move: set to FirstSide by LayOut and flipped by PassTurn.
    /// </summary>
    private AgentController.SideEnum turn;

    void Start()
    {
        // Each square sits at world (Col, 0, Row), which matches screen point (Col, Row) for
        // clicks and the grid sensor's cell.
        for (int i = 0; i < 64; i++)
        {
            SquareController square = Instantiate(SquarePrefab, this.transform).GetComponent<SquareController>();
            square.Row = i / 8;
            square.Col = i % 8;
            square.name = "Square" + i;
            square.transform.position = new Vector3(square.Col, 0, square.Row);
            this.Squares.Add(square);
        }
        // LayOut reads Squares, so it must run after they exist.
        this.LayOut();
    }

    void Update()
    {
        // RequestDecision only sets a flag, so asking again every frame is harmless. The Academy
        // step at the end of the frame answers it.
        if (!PersonIsPlaying)
        {
            this.AgentOf(this.turn).RequestDecision();
        }
    }

    // Lays out BoardData.TheBoards[BoardIndex]: its first string is Row 7; r/w pawns, R/W kings.
    private void LayOut()
    {
        // Destroy takes every old piece, taken ones included, out of the scene list.
        foreach (CheckersController piece in this.Checkers)
        {
            Destroy(piece.gameObject);
        }
        this.Checkers.Clear();
        this.CurrentPiece = null;
        this.RedScoreCount = 0;
        this.WhiteScoreCount = 0;
        this.turn = this.FirstSide;

        string[] board = BoardData.TheBoards[this.BoardIndex];
        foreach (SquareController square in this.Squares)
        {
            // The first string is Row 7, so Row r reads board[7 - r]; square 0 (Row 0, Col 0)
            // reads board[7][0].
            char c = board[7 - square.Row][square.Col];
            // Every square is cleared, occupied or not, so no link to an old piece survives.
            square.Checkers = null;
            if (c == '-')
            {
                continue;
            }
            CheckersController piece = Instantiate(CheckerPrefab, this.transform).GetComponent<CheckersController>();
            // Lower-casing counts both 'r' and 'R' as Red.
            piece.IsRed = char.ToLower(c) == 'r';
            // Type is the character's place in "-RrwW", e.g. 'R' is 1 and 'w' is 3; Scene.Board
            // prints it back with the same string.
            piece.Type = (CheckersController.PieceType)"-RrwW".IndexOf(c);
            // Count is read before Add, so names number pieces across both sides: Checkers[12], if
            // White, is White12.
            piece.name = piece.Side.ToString() + this.Checkers.Count;
            this.Place(piece, square);
            this.Checkers.Add(piece);
        }
    }

    private void Place(CheckersController piece, SquareController square)
    {
        piece.CurrentSquare = square;
        square.Checkers = piece;
        // Height 1 puts the piece above its square, so Raycast hits the piece first.
        piece.transform.position = new Vector3(square.Col, 1, square.Row);
    }

    // Red moves up, White down; Left is Col-1 for Red and Col+1 for White, also going back.
    private MoveReturn Check(CheckersController piece, MoveType moveType, out SquareController target, out SquareController jumped)
    {
        target = null;
        jumped = null;
        // A null piece, or a taken one whose CurrentSquare is null, counts as off the board. So
        // GetAllLegalMoves skips taken pieces, and Move with no CurrentPiece changes nothing.
        if (piece == null || piece.CurrentSquare == null)
        {
            return MoveReturn.MoveOffBoard;
        }
        bool back = (int)moveType % 4 >= 2;
        // Tested before the board edge, so a pawn's back move reports MustBeKing even when it
        // would leave the board.
        if (back && (piece.Type == CheckersController.PieceType.RedPawn || piece.Type == CheckersController.PieceType.WhitePawn))
        {
            return MoveReturn.MustBeKing;
        }
        int forward = piece.IsRed ? 1 : -1;
        int distance = moveType >= MoveType.JumpFwdLeft ? 2 : 1;
        int dRow = (back ? -forward : forward) * distance;
        int dCol = ((int)moveType % 2 == 0 ? -forward : forward) * distance;
        int row = piece.CurrentSquare.Row + dRow;
        int col = piece.CurrentSquare.Col + dCol;
        if (row < 0 || row > 7 || col < 0 || col > 7)
        {
            return MoveReturn.MoveOffBoard;
        }
        target = this.Squares[row * 8 + col];
        if (target.Checkers != null)
        {
            return MoveReturn.PieceAlreadyThere;
        }
        if (distance == 2)
        {
            // The middle square: half of each delta back from the target.
            jumped = this.Squares[(row - dRow / 2) * 8 + col - dCol / 2];
            // A jump over an empty square or over a piece of the mover's own side is refused.
            if (jumped.Checkers == null || jumped.Checkers.IsRed == piece.IsRed)
            {
                return MoveReturn.NothingToJump;
            }
        }
        return MoveReturn.OK;
    }

    private MoveReturn MovePiece(CheckersController piece, MoveType moveType)
    {
        MoveReturn ret = this.Check(piece, moveType, out SquareController target, out SquareController jumped);
        if (ret != MoveReturn.OK)
        {
            return ret;
        }
        if (jumped != null)
        {
            // The taken piece is deactivated, not destroyed. It drops out of finds, hits and the
            // grid sensor but keeps its place in Checkers, and its null CurrentSquare marks it as
            // taken.
            jumped.Checkers.gameObject.SetActive(false);
            jumped.Checkers.CurrentSquare = null;
            jumped.Checkers = null;
            // The mover's side gains a point for the capture.
            if (piece.IsRed) { this.RedScoreCount++; } else { this.WhiteScoreCount++; }
        }
        // The old square is emptied before Place links the new one.
        piece.CurrentSquare.Checkers = null;
        this.Place(piece, target);
        return MoveReturn.OK;
    }

    // Moves CurrentPiece, and crowns a pawn that reaches the far row.
    public MoveReturn Move(MoveType moveType)
    {
        if (moveType == MoveType.Reset)
        {
            // Reset lays the board out anew and reports OK without reaching MovePiece.
            this.LayOut();
            return MoveReturn.OK;
        }
        MoveReturn ret = this.MovePiece(this.CurrentPiece, moveType);
        if (ret == MoveReturn.OK)
        {
            // Reached only after an OK move, so CurrentPiece is not null here.
            if (this.CurrentPiece.Type == CheckersController.PieceType.RedPawn && this.CurrentPiece.CurrentSquare.Row == 7)
            {
                this.CurrentPiece.Type = CheckersController.PieceType.RedKing;
            }
            if (this.CurrentPiece.Type == CheckersController.PieceType.WhitePawn && this.CurrentPiece.CurrentSquare.Row == 0)
            {
                this.CurrentPiece.Type = CheckersController.PieceType.WhiteKing;
            }
        }
        return ret;
    }

    // The same move of the piece on that square; its caller crowns it.
    public MoveReturn Move(AgentController.SideEnum side, int squareIndex, MoveType moveType)
    {
        // An empty square gives a null piece, which Check reports as MoveOffBoard; an index
        // outside 0 to 63 throws from the list.
        return this.MovePiece(this.Squares[squareIndex].Checkers, moveType);
    }

    public List<Move> GetAllLegalMoves(AgentController.SideEnum side)
    {
        List<Move> moves = new List<Move>();
        foreach (CheckersController piece in this.ColorCheckers(side))
        {
            // Tries the eight move types of each piece in enum order, Reset excluded; jumps are
            // listed alongside plain moves.
            for (MoveType moveType = MoveType.FwdLeft; moveType < MoveType.Reset; moveType++)
            {
                if (this.Check(piece, moveType, out _, out _) == MoveReturn.OK)
                {
                    moves.Add(new Move(side, piece.CurrentSquare.Index, moveType));
                }
            }
        }
        return moves;
    }

    public int GetCountOfJumps(AgentController.SideEnum side)
    {
        // Moves from JumpFwdLeft on are the jumps, since Reset is never listed.
        return this.GetAllLegalMoves(side).FindAll(move => move.moveType >= MoveType.JumpFwdLeft).Count;
    }

    // That side's pieces in Checkers order, the taken ones too, so an index names one piece for the game.
    public List<CheckersController> ColorCheckers(AgentController.SideEnum side)
    {
        return this.Checkers.FindAll(piece => piece.Side == side);
    }

    private AgentController AgentOf(AgentController.SideEnum side)
    {
        return side == AgentController.SideEnum.Red ? this.RedAgent : this.WhiteAgent;
    }

    public void SignalAgentDone(AgentController.SideEnum side)
    {
        // With Stepping on, both agents write their sensor grids before the turn passes.
        if (Stepping)
        {
            this.RedAgent.WriteSensorGrid();
            this.WhiteAgent.WriteSensorGrid();
        }
        this.PassTurn(side);
    }

    // A person's click on a square: plays CurrentPiece there if that is a legal move of the side to move.
    public void SignalPersonIsDone(SquareController square)
    {
        // All loop conditions are rechecked on each pass. With no person playing, no CurrentPiece,
        // or a piece of the side not to move, only the log line below is written. Otherwise the
        // first move type in enum order whose target is the clicked square is played.
        for (MoveType moveType = MoveType.FwdLeft; PersonIsPlaying && this.CurrentPiece != null && this.CurrentPiece.Side == this.turn && moveType < MoveType.Reset; moveType++)
        {
            if (this.Check(this.CurrentPiece, moveType, out SquareController target, out _) == MoveReturn.OK && target == square)
            {
                this.Move(moveType);
                // PassTurn flips turn, so the request goes to the other side's agent, which the
                // Academy step at the end of the frame answers.
                this.PassTurn(this.turn);
                this.AgentOf(this.turn).RequestDecision();
                return;
            }
        }
        UnityEngine.Debug.Log("No move of " + this.turn + " to square " + square.Index);
    }

    // The other side moves; if it has no legal move, the game is over and the board is laid out again.
    private void PassTurn(AgentController.SideEnum side)
    {
        // side is the one that just moved; the turn goes to the other side.
        this.turn = side == AgentController.SideEnum.Red ? AgentController.SideEnum.White : AgentController.SideEnum.Red;
        // The side to move loses when it has no legal move, including when it has no pieces left.
        // The logged winner is the side that just moved, and LayOut sets turn back to FirstSide.
        if (this.GetAllLegalMoves(this.turn).Count == 0)
        {
            UnityEngine.Debug.Log("Game over: " + side + " won");
            this.RedAgent.EndEpisode();
            this.WhiteAgent.EndEpisode();
            this.LayOut();
        }
    }
}
