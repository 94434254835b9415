using UnityEngine;

/// <summary>
/// What Displayer shows and hides, whatever the page's type.
/// </summary>
public abstract class TargetBaseViewer : MonoBehaviour
{
	/// <summary>
	/// The page's root: active while the page is shown.
	/// </summary>
	public GameObject hidedobject;

	internal abstract void DisplayPage();
	internal abstract void HidePage();
}

/// <summary>
/// A page. It registers itself with Displayer when the scene starts; Show and Hide turn its root on
/// and off, and pages that override them call base.
/// </summary>
public abstract class TargetBaseViewer<T> : TargetBaseViewer where T : TargetBaseViewer<T>
{
	protected virtual void Awake()
	{
		Displayer.Instance.Register(typeof(T), this);
	}

	protected virtual void Show(T page)
	{
		hidedobject.SetActive(true);
	}

	protected virtual void Hide()
	{
		hidedobject.SetActive(false);
	}

	internal override void DisplayPage()
	{
		Show((T)this);
	}

	internal override void HidePage()
	{
		Hide();
	}
}
