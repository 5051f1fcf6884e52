/*
 * Every 0.3 seconds, swaps the renderer's first two materials, making the arrow alternate between
 * them. The renderer needs at least two materials.
 */
using UnityEngine;
using System.Collections;

public class ArrowMaterialChanger : MonoBehaviour {

	private Material[] arrowMats;
	private Material temp;

    void Start () {
	
		arrowMats = new Material[2];
		arrowMats = GetComponent<Renderer> ().materials;


		StartCoroutine(MaterialChanger());
	}

	IEnumerator MaterialChanger(){
		while(true){
      			if(gameObject.activeInHierarchy){

					 temp = arrowMats [0];


					 arrowMats [0] = arrowMats [1];
					 arrowMats [1] = temp;

					 // Renderer.materials returns an array copy, so the swapped array must be
					 // assigned back before it takes effect.
					 GetComponent<Renderer> ().materials = arrowMats;
					 yield return new WaitForSeconds (0.3f);

				}
		}

	}
}
