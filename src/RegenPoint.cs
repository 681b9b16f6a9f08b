/*
 * Marker whose transform gives a point where far-off enemies are repositioned.
 */
using UnityEngine;

public class RegenPoint : MonoBehaviour {
}
