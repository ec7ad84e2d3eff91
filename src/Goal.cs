/*
 * Swaps this object's sprite for a Resources image named by a status string.
 */
using UnityEngine;

public class Goal : MonoBehaviour {

	private SpriteRenderer sr;

	private void Awake () {
		sr = GetComponent<SpriteRenderer>();
	}

	public void SetStatus (string status) {
		// Loads "Goals/Goal-" plus status; an unmatched name leaves the sprite null.
		sr.sprite = Resources.Load<Sprite>("Goals/Goal-" + status);
	}
}
