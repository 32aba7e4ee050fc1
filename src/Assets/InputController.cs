/*
 * Turns a performed fire action into a click. It casts a ray from the main camera through the
 * mouse position and calls OnMouseDown on the hit object's IMouseDown component, such as a checker
 * or a square.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class InputController : MonoBehaviour
{
    public void OnFire(InputAction.CallbackContext ctx)
    {
        // Only the Performed phase acts, so the other callback phases of one press do nothing.
        if (ctx.phase == InputActionPhase.Performed)
        {
            RaycastHit raycastHit;
            Ray rayOnScreen = Camera.main.ScreenPointToRay(Mouse.current.position.ReadValue());
            if (Physics.Raycast(rayOnScreen, out raycastHit))
            {
                GameObject target = raycastHit.collider.gameObject;
                IMouseDown cb = target.gameObject.GetComponent<IMouseDown>();
                Debug.LogFormat("You hit {0} with cb={1}", target.name, cb);
                if (cb != null)
                {
                    cb.OnMouseDown();
                }
            }
        }
    }

    public interface IMouseDown
    {
        void OnMouseDown();
    }
}
