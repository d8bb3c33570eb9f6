/*
 * Holds five public UILabel fields for player details and defines no behaviour.
 */
using UnityEngine;


public class playerctrl : MonoBehaviour {
	
	public UILabel name;
	public UILabel born;
	public UILabel weight;
	public UILabel height;
	public UILabel number;
}
