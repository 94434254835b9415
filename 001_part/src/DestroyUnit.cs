/*
 * Destroys its own GameObject destroytime seconds after Start, via Invoke.
 */
using UnityEngine;

public class DestroyUnit : MonoBehaviour 
{
	public float destroytime;
	
	void Start()
	{
		Invoke("Destroy",destroytime);	
	}
	
	
	void Destroy()
	{
		Destroy(this.gameObject);	
	}
}
