/*
 * Holds one integer argument on a game object, defaulting to zero.
 */
using UnityEngine;

public class nguiArg : MonoBehaviour {

public int nguiArgument = 0;
}
