// Stand-in for Unity's UnityEngine.UI and UnityEngine.Events, which can't be had here: only the members that src/ and example/ call.
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Text : Component
	{
		public string text;
		public int fontSize;

		public RectTransform rectTransform => (RectTransform)transform;
	}

	public class Image : Component
	{
		public Sprite sprite;
	}

	public class Button : Component
	{
		public UnityEvent onClick = new UnityEvent ();
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction ();

	public class UnityEvent
	{
		UnityAction calls;

		public void AddListener (UnityAction call)
		{
			calls += call;
		}

		public void Invoke ()
		{
			calls?.Invoke ();
		}
	}
}
