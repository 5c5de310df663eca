/*
 * Empty MonoBehaviour base class for console components to derive from.
 */
using UnityEngine;

namespace DevCon
{
    public abstract class ConsoleBase : MonoBehaviour { }
}
