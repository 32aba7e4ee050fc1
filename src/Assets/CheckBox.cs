/*
 * A two-state toggle: each mouse release flips On and shows ActiveColor or InactiveColor to match.
 * It starts off, and the material changes only on clicks, never in Start.
 */
using UnityEngine;

public class CheckBox : MonoBehaviour
{
    public Material InactiveColor;
    public Material ActiveColor;
    public bool On = false;

    private Renderer rend;

    void Start()
    {
        rend = gameObject.GetComponent<Renderer>();
    }

    private void OnMouseUp()
    {
        if (On == false)
        {
            On = true;
            rend.material = this.ActiveColor;
        }
        else
        {
            On = false;
            rend.material = this.InactiveColor;
        }
    }
}
