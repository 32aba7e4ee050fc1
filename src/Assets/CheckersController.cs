/*
 * One checker piece. Assigning Type also swaps the renderer's material and the GameObject tag to
 * match, so promotion only needs to set Type. IsRed is a separate flag that alone decides Side and
 * IsWhite; changing Type doesn't update it. A click routed by InputController makes this piece
 * WorldController's CurrentPiece.
 */
using UnityEngine;

public class CheckersController : MonoBehaviour, InputController.IMouseDown
{
    private WorldController worldController;
    public enum PieceType
    {
        None = 0,
        RedKing = 1,
        RedPawn = 2,
        WhitePawn = 3,
        WhiteKing = 4
    }
    /// <summary>
    /// Counts every enum name, None included, so the value is 5.
    /// </summary>
    public static readonly int PieceTypeLength = System.Enum.GetNames(typeof(PieceType)).Length;

    [HideInInspector]
    public SquareController CurrentSquare;

    public Material WhitePawnMaterial;
    public Material WhiteKingMaterial;
    public Material RedPawnMaterial;
    public Material RedKingMaterial;
    private PieceType _type;

    public bool IsRed = false;

    public void Start()
    {
        this.worldController = this.GetComponentInParent<WorldController>();
    }

    public PieceType Type
    {
        get { return _type; }
        set
        {
            _type = value;
            // None matches no case, so material and tag keep their previous values.
            switch (_type)
            {
                case PieceType.RedKing:
                    this.gameObject.GetComponent<Renderer>().material = RedKingMaterial;
                    this.gameObject.tag = "redKing";
                    break;
                case PieceType.WhiteKing:
                    this.gameObject.GetComponent<Renderer>().material = WhiteKingMaterial;
                    this.gameObject.tag = "whiteKing";
                    break;
                case PieceType.RedPawn:
                    this.gameObject.GetComponent<Renderer>().material = RedPawnMaterial;
                    this.gameObject.tag = "redPawn";
                    break;
                case PieceType.WhitePawn:
                    this.gameObject.GetComponent<Renderer>().material = WhitePawnMaterial;
                    this.gameObject.tag = "whitePawn";
                    break;
            }
        }
    }
    public bool IsWhite
    {
        get { return !this.IsRed; }
    }

    public AgentController.SideEnum Side
    {
        get { return this.IsRed ? AgentController.SideEnum.Red : AgentController.SideEnum.White; }
    }

    public  void  OnMouseDown()
    {
        this.worldController.CurrentPiece = this;
    }

}
