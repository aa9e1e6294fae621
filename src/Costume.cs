/*
 * Asset describing a costume: its model, title, pieces to blank or override, body properties and
 * lighting states. ActiveTitle reads the title of Instance and falls back to a fixed name whenever
 * Instance is null.
 */
using UnityEngine;
using System;
using SimpleJSON;

[CreateAssetMenu]
public class Costume : ScriptableObject 
{
	[Serializable]
	public class CharacterPieceOverrides
	{
		public string pieceToOverride;
		public CharacterPiece[] pieces;
	}
	
	public GameObject costumeModel;
	public string title;
	public string[] blankOverrideEveryPieceExcept;
	public Character.NamedBodyProperties[] bodyProperties;
	public CharacterPieceOverrides[] characterPieceOverrides;
	public LightingStateFile[] lightingSettings;
	
	public static Costume Instance { get { return null; } }
	
	public static string ActiveTitle
	{
		get
		{
			if (Instance != null)
			{
				return Instance.title;
			}
			
			return "Street Clothes";
		}
	}
}
