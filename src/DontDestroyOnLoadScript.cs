/*
 * Keeps its GameObject alive across scene loads, starting from Awake.
 */
using IXBERO.Core;

using UnityEngine;

public class DontDestroyOnLoadScript : MonoBehaviour
{
    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }
}
