/*
 * A scripted rules check that runs once, on the first Update, against the scene's WorldController.
 * Each MoveTest selects a checker by its position in WorldController.Checkers and applies a move
 * type through the single-argument Move. It then compares the returned MoveReturn with the
 * expected one, counting passes and failures. All calls share one board, so each expectation
 * depends on every earlier move, and the totals are logged at the end.
 */
using UnityEngine;

public class PlayTests : MonoBehaviour
{
    bool first = true;
    int testsPassed = 0;
    int testsFailed = 0;
    private WorldController worldController;

    void Update()
    {
        // Once this to work
        if (first)
        {
            // Cleared first so every later frame skips the whole block.
            first = false;
            // Looked up in Update rather than Start, so every object's Start has already run
            // before any move is applied.
            worldController = FindObjectOfType<WorldController>();

            /*
            0  X  1  X  2  X  3  X   
            X  4  X  5  X  6  X  7       
            8  X  9  X  10 X  11 X       FwdLeft=left FwdRight=right 
            X  12 X  13 X  14 X  15      BackLeft=right BackRight=left       
            */

            this.MoveTest(0, WorldController.MoveType.FwdLeft, WorldController.MoveReturn.MoveOffBoard);
            this.MoveTest(0, WorldController.MoveType.FwdRight, WorldController.MoveReturn.PieceAlreadyThere);
            this.MoveTest(0, WorldController.MoveType.BackLeft, WorldController.MoveReturn.MustBeKing);
            // Order matters: checker 8 moves right twice successfully, so the third identical
            // request expects an occupied target.
            this.MoveTest(8, WorldController.MoveType.FwdRight, WorldController.MoveReturn.OK);
            this.MoveTest(8, WorldController.MoveType.FwdRight, WorldController.MoveReturn.OK);
            this.MoveTest(8, WorldController.MoveType.FwdRight, WorldController.MoveReturn.PieceAlreadyThere);
            this.MoveTest(8, WorldController.MoveType.BackLeft, WorldController.MoveReturn.MustBeKing);

            this.MoveTest(11, WorldController.MoveType.FwdLeft, WorldController.MoveReturn.OK);
            this.MoveTest(11, WorldController.MoveType.FwdRight, WorldController.MoveReturn.OK);
            this.MoveTest(11, WorldController.MoveType.FwdLeft, WorldController.MoveReturn.PieceAlreadyThere);
            this.MoveTest(11, WorldController.MoveType.BackLeft, WorldController.MoveReturn.MustBeKing);

            this.MoveTest(4, WorldController.MoveType.FwdLeft, WorldController.MoveReturn.OK);
            this.MoveTest(4, WorldController.MoveType.FwdRight, WorldController.MoveReturn.OK);
            this.MoveTest(4, WorldController.MoveType.FwdLeft, WorldController.MoveReturn.OK);
            this.MoveTest(4, WorldController.MoveType.BackLeft, WorldController.MoveReturn.MustBeKing);

            // A Reset move is expected to return OK; the tests after it depend on the board state
            // it leaves.
            this.MoveTest(0, WorldController.MoveType.Reset, WorldController.MoveReturn.OK);
            this.MoveTest(12, WorldController.MoveType.FwdLeft, WorldController.MoveReturn.OK);
            this.MoveTest(12, WorldController.MoveType.FwdRight, WorldController.MoveReturn.OK);
            this.MoveTest(12, WorldController.MoveType.JumpFwdRight, WorldController.MoveReturn.MoveOffBoard);
            this.MoveTest(12, WorldController.MoveType.JumpFwdLeft, WorldController.MoveReturn.PieceAlreadyThere);
            this.MoveTest(12, WorldController.MoveType.BackLeft, WorldController.MoveReturn.MustBeKing);

            this.MoveTest(17, WorldController.MoveType.FwdRight, WorldController.MoveReturn.OK);
            this.MoveTest(17, WorldController.MoveType.FwdLeft, WorldController.MoveReturn.OK);
            this.MoveTest(17, WorldController.MoveType.FwdLeft, WorldController.MoveReturn.OK);
            this.MoveTest(17, WorldController.MoveType.FwdRight, WorldController.MoveReturn.PieceAlreadyThere);
            this.MoveTest(17, WorldController.MoveType.BackLeft, WorldController.MoveReturn.MustBeKing);

            // Test a double double jump maxxing
            this.MoveTest(9, WorldController.MoveType.JumpFwdLeft, WorldController.MoveReturn.OK);
            this.MoveTest(9, WorldController.MoveType.FwdRight, WorldController.MoveReturn.OK);
            this.MoveTest(9, WorldController.MoveType.FwdRight, WorldController.MoveReturn.OK);
            this.MoveTest(9, WorldController.MoveType.FwdRight, WorldController.MoveReturn.PieceAlreadyThere);
            this.MoveTest(10, WorldController.MoveType.JumpFwdLeft, WorldController.MoveReturn.OK);
            this.MoveTest(13, WorldController.MoveType.JumpFwdRight, WorldController.MoveReturn.OK);
            this.MoveTest(8, WorldController.MoveType.JumpFwdRight, WorldController.MoveReturn.OK);
            this.MoveTest(18, WorldController.MoveType.FwdRight, WorldController.MoveReturn.OK);
            this.MoveTest(21, WorldController.MoveType.FwdLeft, WorldController.MoveReturn.OK);
            this.MoveTest(9, WorldController.MoveType.FwdRight, WorldController.MoveReturn.OK);
            // Expects OK where earlier backward moves by pawns returned MustBeKing, so by this
            // point checker 9 is expected to be a king.
            this.MoveTest(9, WorldController.MoveType.BackLeft, WorldController.MoveReturn.OK);
            this.MoveTest(9, WorldController.MoveType.JumpBackRight, WorldController.MoveReturn.OK);
            this.MoveTest(14, WorldController.MoveType.JumpFwdRight, WorldController.MoveReturn.OK);

            UnityEngine.Debug.Log("Tests passed=" + this.testsPassed + " failed=" + testsFailed);

        }
    }

    /// <summary>
    /// Maps row and col to row*4+col and returns null for results outside 0..31; for example, row
    /// 2, col 3 gives square 11.
    /// </summary>
    private SquareController GetSquare(int row, int col)
    {
        int index = row * 4 + col;
        if (index < 0 || index > 31) { return null; }

        return worldController.Squares[index];
    }


    /// <summary>
    /// index selects from WorldController.Checkers, not from Squares. A mismatch is logged with
    /// both the expected and the actual result, and the outcome is also returned.
    /// </summary>
    private bool MoveTest(int index, WorldController.MoveType moveType, WorldController.MoveReturn moveReturn)
    {
        worldController.CurrentPiece = worldController.Checkers[index];
        WorldController.MoveReturn ret = worldController.Move(moveType);
        if (ret == moveReturn)
        {
            this.testsPassed++;
            return true;
        }
        else
        {
            UnityEngine.Debug.Log("FAILED: index=" + index + " moveType = " + moveType + " expMoveRet=" + moveReturn + " actMoveRet=" + ret);
            this.testsFailed++;
            return false;
        }

    }


}
