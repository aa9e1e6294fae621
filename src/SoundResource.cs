/*
 * One clip loaded on demand from Resources at path plus a two-digit index. Path "Sfx/Step" with
 * index 3 requests "Sfx/Step03".
 */
using UnityEngine;

public class SoundResource
{
	public ResourceRequest resourceRequest
	{
		get
		{
			// The async load starts on first access and the request is cached, so later reads
			// share it.
			if (this._resourceRequest == null)
			{
				this._resourceRequest = Resources.LoadAsync(this.path + this.index.ToString("D2"));
			}
			return this._resourceRequest;
		}
	}

	public AudioClip audioClip
	{
		get
		{
			return this.resourceRequest.asset as AudioClip;
		}
	}

	public int index;

	public string path;

	public float chance;

	private ResourceRequest _resourceRequest;
}
