/*
 * Maps each page type to the page that registered under it. Display and Hide throw for a type
 * never registered, while GetTargetViewer returns null.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Shows and hides the pages by their type.
/// </summary>
public class Displayer : Singleton<Displayer>
{
	readonly Dictionary<Type, TargetBaseViewer> viewers = new Dictionary<Type, TargetBaseViewer>();

	public void Register(Type pagetype, TargetBaseViewer viewer)
	{
		// A second registration for the same type replaces the first.
		viewers[pagetype] = viewer;
	}

	public void Display(Type pagetype)
	{
		viewers[pagetype].DisplayPage();
	}

	public void Hide(Type pagetype)
	{
		viewers[pagetype].HidePage();
	}

	public TargetBaseViewer GetTargetViewer(Type pagetype)
	{
		TargetBaseViewer viewer;
		viewers.TryGetValue(pagetype, out viewer);
		return viewer;
	}
}
