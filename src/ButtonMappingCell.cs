/*
 * Holds a code string plus label, primary key and secondary key Text fields.
 */
using UnityEngine.UI;
using UnityEngine;

public class ButtonMappingCell : MonoBehaviour
{
	public string code;
	public Text label;
	public Text primaryKey;
	public Text secondaryKey;
}
