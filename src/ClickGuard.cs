/*
 * Runs the assigned onClick once on the next pointer press on this object, then clears it, so
 * later presses do nothing until it is assigned again.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ClickGuard : MonoBehaviour ,IPointerDownHandler{

	public System.Action onClick;

	void Start () {
	
	}
	
	void Update () {
	
	}
	#region IPointerDownHandler implementation

	public void OnPointerDown (PointerEventData eventData)
	{
		if(onClick!=null){
			onClick();
			onClick = null;
		}
	}
	#endregion

}
