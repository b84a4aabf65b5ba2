/*
 * Cancel pops the top of the focus stack to leave the awards modal.
 */
using UnityEngine;
using UnityEngine.UI;
using Samoyed.UI;

public class AwardsModal : MonoBehaviour {
	public void Cancel() {
		FocusStack.Pop();
	}
}
