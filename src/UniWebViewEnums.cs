/*
 * Serializable enums for web view orientation and for the screen edge a transition uses.
 */
using System;

[Serializable]
public enum UniWebViewOrientation {
	Portrait,
	LandScape
}

[Serializable]
public enum UniWebViewTransitionEdge
{
	None,
	Top,
	Left,
	Bottom,
	Right
}
