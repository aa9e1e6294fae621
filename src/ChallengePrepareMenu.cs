/*
 * While challengePrepareMenuAmount is above 0, LateUpdate refreshes both player panels from the
 * current challenge info every frame. It also slides the transition panel in as the menu amount
 * goes from 0.5 to 1. Each PlayerUI holds one player's avatar icon, name text and score anchor.
 */
using UnityEngine;

public class ChallengePrepareMenu:MonoBehaviour
{
	public RectTransform screenTransitionTransform;
	public PlayerUI localPlayerUI = new PlayerUI();
	public PlayerUI opponentPlayerUI = new PlayerUI();
	[System.Serializable]
	public class PlayerUI{
		public SocialAvatarIcon avatarIcon;
		public FontRenderer usernameText;
		public RectTransform scorePosition;
		
		/// <summary>
		/// An empty username falls back to the default local or opponent name key, and an empty
		/// avatar URL to the local or opponent avatar key. The text colour follows the same local
		/// or opponent choice.
		/// </summary>
		public void Update(SteppyChallenges.ChallengeInfo.Opponent opponent, bool isLocalPlayer)
		{
			if(usernameText != null)
			{
				if(opponent.username.IsNullOrEmpty())
				{
					usernameText.translationKey = isLocalPlayer ? Strings.DefaultLocalPlayerName : Strings.DefaultOpponentPlayerName;
				}
				else
				{
					usernameText.SetActualText(opponent.username);
				}
				usernameText.color = isLocalPlayer ? GlobalReferences.Instance.localPlayerTextColor : GlobalReferences.Instance.opponentPlayerTextColor;
			}
			if(avatarIcon != null)
			{
				if(opponent.avatarURL.IsNullOrEmpty())
				{
					avatarIcon.avatarURL = isLocalPlayer ? SocialAvatarIcon.LocalPlayerKey : SocialAvatarIcon.OpponentPlayerKey;
				}
				else
				{
					avatarIcon.avatarURL = opponent.avatarURL;
				}
			}
		}
	}

	public void LateUpdate()
	{
		if(Game.Instance.challengePrepareMenuAmount > 0)
		{
			localPlayerUI.Update(SteppyChallenges.currentChallengeInfo.localPlayer, true);
			opponentPlayerUI.Update(SteppyChallenges.currentChallengeInfo.opponentPlayer, false);

			if(screenTransitionTransform != null)
			{
				// The slide only starts once the menu amount passes 0.5. Anchors keep the panel
				// one screen tall: at slideAmount 0 it sits fully above the screen, and at 1 it covers
				// it.
				float slideAmount = Game.GetDistanceForTime(Mathf.InverseLerp(0.5f, 1, Game.Instance.challengePrepareMenuAmount));
				// For example, slideAmount 0.5 gives anchors from y 0.5 to 1.5.
				screenTransitionTransform.anchorMin = new Vector2(0, 1 - slideAmount);
				screenTransitionTransform.anchorMax = new Vector2(1, 1 + (1-slideAmount));
			}
		}
	}
}
