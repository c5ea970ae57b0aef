/*
 * Plays the given clip once through the AudioSource on this object, and Awake publishes the newest
 * instance as Instance for other scripts.
 */
using UnityEngine;

public class sounds : MonoBehaviour
{
	public AudioClip click;
	public AudioClip wrong;
	public AudioClip cellDestroy;
	public AudioClip warn;
	public AudioClip WOl;
	public AudioClip money;
	public static sounds Instance { get; private set; }

	public void Awake ()
	{
		Instance = this;
	}

	public void playAudio (AudioClip clip)
	{
		GetComponent<AudioSource> ().PlayOneShot (clip);
	}
}
