/*
 * Shows the avatar for avatarURL on an Image, which Update checks for changes. Two special keys
 * pick built-in icons. Any other non-empty value is downloaded with WWW, and defaultSprite is
 * shown until it arrives and if it fails.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SocialAvatarIcon : MonoBehaviour
{
	public void Awake()
	{
		// The Image's first sprite becomes the fallback only when none was assigned.
		this.target = base.gameObject.GetOrCreateComponent<Image>();
		if (this.target != null && this.defaultSprite == null)
		{
			this.defaultSprite = this.target.sprite;
		}
	}

	public void Update()
	{
		// hasAttemptedForURL makes each new value be handled once. string.Equals copes with either
		// side being null.
		if (!string.Equals(this.hasAttemptedForURL, this.avatarURL))
		{
			this.hasAttemptedForURL = this.avatarURL;
			if (this.avatarURL == SocialAvatarIcon.LocalPlayerKey)
			{
				this.target.sprite = GlobalReferences.Instance.DefaultLocalPlayerIcon;
			}
			else if (this.avatarURL == SocialAvatarIcon.OpponentPlayerKey)
			{
				this.target.sprite = GlobalReferences.Instance.DefaultOpponentPlayerIcon;
			}
			else
			{
				this.target.sprite = this.defaultSprite;
				if (this.avatarURL.IsNotNullOrEmpty())
				{
					base.StartCoroutine(this.GetWWWTexture(this.avatarURL));
				}
			}
		}
	}

	public IEnumerator GetWWWTexture(string url)
	{
		if (this.target == null)
		{
			yield break;
		}
		WWW www = new WWW(url);
		yield return www;
		// Applies the download only if avatarURL has not changed since, so a slow older request
		// cannot overwrite a newer image.
		if (this.hasAttemptedForURL == url)
		{
			Sprite sprite = this.defaultSprite;
			if (www.error != null)
			{
				Debug.Log(www.error);
			}
			else
			{
				Texture2D texture = www.texture;
				if (texture)
				{
					sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
				}
			}
			this.target.sprite = sprite;
		}
		www.Dispose();
		yield break;
	}

	public string avatarURL;

	public Image target;

	public Sprite defaultSprite;

	public static string LocalPlayerKey = "localPlayer";

	public static string OpponentPlayerKey = "opponentPlayer";

	private string hasAttemptedForURL;
}
