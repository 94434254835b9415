using System;

/// <summary>
/// Raises an event delegate; a null delegate is skipped.
/// </summary>
public static class EventSender
{
	public static void SendEvent(Action handler)
	{
		if (handler != null) handler();
	}

	public static void SendEvent<T>(this Action<T> handler, T a)
	{
		if (handler != null) handler(a);
	}

	public static void SendEvent<T1, T2>(Action<T1, T2> handler, T1 a, T2 b)
	{
		if (handler != null) handler(a, b);
	}

	public static void SendEvent<T1, T2, T3>(Action<T1, T2, T3> handler, T1 a, T2 b, T3 c)
	{
		if (handler != null) handler(a, b, c);
	}
}
