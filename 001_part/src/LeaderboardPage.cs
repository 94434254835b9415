/*
 * Fills a fixed set of Text rows, taken from rowparent's children at Start, with the packets
 * invoked through packetdatas. Back returns to the main page.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lists the leaderboard rows it is sent, highest maxhit first.
/// </summary>
public class LeaderboardPage : TargetBaseViewer<LeaderboardPage>
{
	public System.Action<List<LeaderboardPacket>> packetdatas = (a) => { };

	[SerializeField]
	private GameObject rowparent;
	[SerializeField]
	private Button backbutton;

	private List<Text> rows = new List<Text>();

	void Start()
	{
		Utils.BuildTransformList(rowparent, rows);
		packetdatas += ShowRows;
		backbutton.onClick.AddListener(BackOperation);
	}

	void ShowRows(List<LeaderboardPacket> packets)
	{
		// Rows past the packet count are hidden and blanked, and packets past the row count are
		// not shown. For example, 3 packets on 5 rows fill rows 1 to 3 and hide 4 and 5.
		List<LeaderboardPacket> ordered = packets.OrderByDescending(p => p.maxhit).ToList();
		for (int i = 0; i < rows.Count; i++)
		{
			bool used = i < ordered.Count;
			rows[i].gameObject.SetActive(used);
			rows[i].text = used ? (i + 1) + ". " + ordered[i].username + " " + ordered[i].maxhit : string.Empty;
		}
	}

	void BackOperation()
	{
		SoundManager.instance.PlayButton();
		Displayer.Instance.Display(typeof(MainPage));
		Hide();
	}
}
