/// <summary>
/// Data for one candidate move: the side, the index of the square the moving checker stands on, and
/// its move type; Printable gives "index-type".
/// </summary>
public class Move
{
    public AgentController.SideEnum side;
    public int squareIndex;
    public WorldController.MoveType moveType;

    public Move(AgentController.SideEnum side, int squareIndex, WorldController.MoveType moveType)
    {
        this.side = side;
        this.squareIndex = squareIndex;
        this.moveType = moveType;
    }

    public string Printable()
    {
        return this.squareIndex + "-" + this.moveType;
    }
}
