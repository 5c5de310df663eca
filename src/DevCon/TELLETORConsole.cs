/*
 * Console component that derives from ConsoleBase and adds no members.
 */
using UnityEngine;

namespace DevCon
{
    public class TELLETORConsole : ConsoleBase  { }
}
