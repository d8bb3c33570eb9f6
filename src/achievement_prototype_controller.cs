/*
 * Holds the icon texture that each achievement row fills with an image.
 */
using UnityEngine;

public class achievement_prototype_controller : MonoBehaviour {
	public UITexture icon;
}
