/*
 * Turns presses on UI objects tagged LeftButton or RightButton into steering calls on the car:
 * pressing starts turning that way and releasing stops it. CarControllerMobile.instance must be
 * set before the first press.
 */
using UnityEngine;
using UnityEngine.EventSystems;
public class PlayerMovementScript : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IUpdateSelectedHandler {
    public void OnPointerDown(PointerEventData eventData) {
        if (gameObject.CompareTag("LeftButton")) {
            CarControllerMobile.instance.MovePlayerLeft();
        }
        else if (gameObject.CompareTag("RightButton")) {
            CarControllerMobile.instance.MovePlayerRight();
        }
    }

    public void OnPointerUp(PointerEventData eventData) {
        if (gameObject.CompareTag("LeftButton")) {
            CarControllerMobile.instance.StopMovingLeft();
        }
        else if (gameObject.CompareTag("RightButton")) {
            CarControllerMobile.instance.StopMovingRight();
        }
    }

    public void OnUpdateSelected(BaseEventData eventData) {}
}
