/*
 * Plays the animation clip named CoachTalk whenever coachTalk is called.
 */
using UnityEngine;

public class BbbleTalk : MonoBehaviour 
{
    public Animation coachTalkAnim;
	public BbbleTalk () {}

    public void coachTalk(){
        coachTalkAnim.Play("CoachTalk");
    }
}
