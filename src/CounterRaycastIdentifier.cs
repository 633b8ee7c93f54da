/*
 * Attaches a public integer counterID to a GameObject for other code to read.
 */
using UnityEngine;

public class CounterRaycastIdentifier : MonoBehaviour {

	public int counterID;
	}
