using UnityEngine;

/// <summary>
/// Simple animation of the fill amount for UIWidgets.
/// </summary>

[ExecuteInEditMode]
[RequireComponent(typeof(UIWidget))]
public class AnimatedFill : MonoBehaviour
{
	UISprite mWidget;

	[Range(0f, 1f)]
	public float fillAmount = 1.0f;

	void Awake ()
	{
		mWidget = GetComponent<UISprite>();
	}

	/// <summary>
	/// Runs in edit mode too. The inspector value overwrites the sprite's fill every frame,
	/// including fills set elsewhere.
	/// </summary>
	void Update ()
	{
		mWidget.fillAmount = fillAmount;
	}
}
