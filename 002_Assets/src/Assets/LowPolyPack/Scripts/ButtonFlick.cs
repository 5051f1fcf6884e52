/*
 * Every 0.7 seconds, swaps the first two serialized colours and applies the new first one, so the
 * button image flashes between them. buttonColors needs at least two entries.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class ButtonFlick : MonoBehaviour {

	private Image buttonImage;

	[SerializeField]
	private Color[] buttonColors;
	private Color temp;

    void Start () {
	
		buttonImage = GetComponent<Image>();

		StartCoroutine(ColorChanger());
	}

	IEnumerator ColorChanger(){
		while(true){
      			if(gameObject.activeInHierarchy){

					 temp = buttonColors[0];


					 buttonColors [0] = buttonColors [1];
					 buttonColors [1] = temp;

					 buttonImage.color = buttonColors [0];
					 // The wait goes through TimeScaleIndependentCoroutine.WaitForRealSeconds, and
					 // this coroutine resumes only after it finishes.
					 yield return StartCoroutine(TimeScaleIndependentCoroutine.WaitForRealSeconds(.7f));

				}
		}

	}

}
