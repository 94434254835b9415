using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A held button: handler(true) when pressed, handler(false) when released.
/// </summary>
public class BulletButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
	public System.Action<bool> handler = (a) => { };

	public void OnPointerDown(PointerEventData eventData)
	{
		handler(true);
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		handler(false);
	}
}
