/*
 * A board square holding its row, column and any checker on it; Index is Row*8+Col, so row 2,
 * column 3 is 19. A routed click passes this square to WorldController.SignalPersonIsDone.
 */
using UnityEngine;

public class SquareController : MonoBehaviour, InputController.IMouseDown
{
    [HideInInspector]
    public CheckersController Checkers;
    [HideInInspector]
    public int Row;
    [HideInInspector]
    public int Col;

    private WorldController worldController;

    public void Start()
    {
        this.worldController = this.GetComponentInParent<WorldController>();
    }

    public int Index
    {
        get { return (Row * 8) + Col;  }
    }

    public void OnMouseDown()
    {
        this.worldController.SignalPersonIsDone(this);
    }


}
