/*
 * Throws a NullReferenceException ten seconds after Start, via Invoke.
 */
using UnityEngine;

public class CrashOnPurpose : MonoBehaviour
{
	void Start ()
	{
		Invoke("Crash", 10f);
	}

	void Crash()
	{
		throw new System.NullReferenceException();
	}
}
