/*
 * Plays the logoAnimationStart clip on the assigned Animation component at startup.
 */
using UnityEngine;

public class LogoAnimCtrl : MonoBehaviour {

	public Animation animation;
	void Start () 
	{
		playAnimation ("logoAnimationStart");
	}
	
	public void playAnimation(string animName){
		animation.Play( animName );
	}
}
