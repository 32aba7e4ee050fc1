/*
 * On mouse release, asks its WorldController to apply this button's configured MoveType through
 * the single-argument Move.
 */
using UnityEngine;

public class ButtonController : MonoBehaviour
{
    public WorldController WorldController;
    public WorldController.MoveType MoveType;

    void Start()
    {
    }

    private void OnMouseUp()
    {
        this.WorldController.Move(MoveType);
    }
}
