/*
 * A Unity component holding a list of element types; Check returns true only when the given type
 * appears in that list.
 */
using UnityEngine;
using CIGEnums = CIG.Enums;

public class AttachedElementTypeList : MonoBehaviour {
    public CIGEnums.ElementType[] elementTypes;

    public bool Check(CIGEnums.ElementType tileType)
    {
        foreach (CIGEnums.ElementType attachedType in elementTypes)
        {
            if (tileType == attachedType)
                return true;
        }
        return false;
    }
}
