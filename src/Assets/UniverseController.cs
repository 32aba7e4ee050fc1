using UnityEngine;

// Above the World: sets its options from the two option boxes.
public class UniverseController : MonoBehaviour
{
    public CheckBox SteppingBox;
    public CheckBox PersonIsPlayingBox;

    /// <summary>
    /// Read every frame, so a click on a box takes effect at the next Update.
    /// </summary>
    void Update()
    {
        WorldController.Stepping = this.SteppingBox.On;
        WorldController.PersonIsPlaying = this.PersonIsPlayingBox.On;
    }
}
