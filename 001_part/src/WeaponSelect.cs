using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lets the player pick the plane that others see; the index goes out with SendDetail.
/// </summary>
public class WeaponSelect : TargetBaseViewer<WeaponSelect>
{
	public int currentIndex;

	[SerializeField]
	private List<Button> planebuttons;

	void Start()
	{
		for (int i = 0; i < planebuttons.Count; i++)
		{
			int index = i;
			planebuttons[i].onClick.AddListener(() => ChoosePlane(index));
		}
	}

	void ChoosePlane(int index)
	{
		SoundManager.instance.PlayButton();
		currentIndex = index;
		Displayer.Instance.Display(typeof(MainPage));
		Hide();
	}
}
