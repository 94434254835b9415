/*
 * Destroys entering objects whose name contains "Sphere"; unless this object's name contains "AI",
 * each also adds 5 to the collected total, which goes to the MainPage and GamePlay viewers.
 */
using UnityEngine;

public class ColliderTrigger : MonoBehaviour
{

	// Use this for initialization
	void Start () {
	
	}
	
	void OnTriggerEnter(Collider other)
	{
		if(this.transform.name.Contains("AI"))
		{
			if(other.transform.name.Contains("Sphere"))
			{
				Destroy(other.transform.gameObject);
			}
		}
		else
		{
			if(other.transform.name.Contains("Sphere"))
			{
				Destroy(other.transform.gameObject);	
				// Each sphere is worth 5: three pickups from 0 give 15.
				PlayerProfile.Instance.NumberOfCollected += 5;
				GamePlay gp = Displayer.Instance.GetTargetViewer(System.Type.GetType("GamePlay")) as GamePlay;
				MainPage mp = Displayer.Instance.GetTargetViewer(System.Type.GetType("MainPage")) as MainPage;
				
					mp.destroyobject = PlayerProfile.Instance.NumberOfCollected;
				EventSender.SendEvent<int>(gp.playerscoreaction,PlayerProfile.Instance.NumberOfCollected);
			}
		}
		
	}	
}
