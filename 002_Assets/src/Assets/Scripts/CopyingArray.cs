/*
 * Runs in edit mode but only holds two inspector references, with no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

[ExecuteInEditMode]
public class CopyingArray : MonoBehaviour {
	public SOForCopyQuestArray so;
    public GameManager scrollrect;
}
