/*
 * Every 5 seconds, LateUpdate runs CheckAndSpawn, which refills destroyed entries of
 * diamondspawners in place and then appends diamonds until the list holds MAXLIMIT. Each new
 * diamond lands at a random point within 50 units of control on x and z, parented under
 * parentobject.
 */
using UnityEngine;
using System.Collections.Generic;

public class DiamondSpawner : MonoBehaviour 
{
	[SerializeField]
	private GameObject diamondprefab;
	
	public List<GameObject> diamondspawners;
	private float checkspawnertime;
	public GameObject parentobject;
	public HelicopterControl control;
	
	private float MAXTIMER = 5;
	public int MAXLIMIT = 500;
	// Use this for initialization
	void Start () 
	{
		checkspawnertime = Time.time;
	}
	
	
	// Update is called once per frame
	void LateUpdate () 
	{
		if(Time.time - checkspawnertime > MAXTIMER)
		{
			// Resetting to now rather than adding MAXTIMER lets a late frame push later checks
			// back.
			checkspawnertime = Time.time;
			CheckAndSpawn();	
		}
	}
	
	void CheckAndSpawn()
	{
		if(diamondspawners.Count > 0)
		{
			for(int i  = 0; i < diamondspawners.Count; i++)
			{
				// A picked-up diamond leaves an entry that compares equal to null under Unity's
				// overload; each such entry spawns a new diamond that takes its place.
				if(diamondspawners[i] == null)
				{					
					// With control at x 10, randomx falls between -40 and 60.
					float randomx = UnityEngine.Random.Range(control.transform.position.x-50, control.transform.position.x+50);
					float randomz = UnityEngine.Random.Range(control.transform.position.z-50,control.transform.position.z +50);
					GameObject spawneritem = Instantiate(diamondprefab, new Vector3(randomx, 3.600001f, randomz), Quaternion.identity) as GameObject;	
					spawneritem.transform.parent = parentobject.transform;
					spawneritem.SetActive(true);
					diamondspawners[i] = spawneritem;
				}
			}
		}
			// The count check makes this loop append only the shortfall: with 480 entries and
			// MAXLIMIT 500, 20 diamonds are added and the other 480 passes do nothing.
			for(int i  = 0; i < MAXLIMIT; i++)
			{
				if(diamondspawners.Count < MAXLIMIT)
				{
					float randomx = UnityEngine.Random.Range(control.transform.position.x-50, control.transform.position.x+50);
					float randomz = UnityEngine.Random.Range(control.transform.position.z-50,control.transform.position.z +50);
					GameObject spawneritem = Instantiate(diamondprefab, new Vector3(randomx, 3.600001f, randomz), Quaternion.identity) as GameObject;		
					spawneritem.transform.parent = parentobject.transform;
					spawneritem.SetActive(true);
					diamondspawners.Add(spawneritem);
				}
			}
	}
}
