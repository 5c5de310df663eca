/*
 * Sets the app's target frame rate to 30 when this component wakes.
 */
using UnityEngine;

public class FramerateController : MonoBehaviour
{
    private void Awake()
    {
        Application.targetFrameRate = 30;
    }
}
