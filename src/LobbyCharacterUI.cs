using UnityEngine;

/// <summary>
/// Marks which lobby character an object stands for; None unless set.
/// </summary>
public class LobbyCharacterUI : MonoBehaviour
{
		public LobbyCharacter type = LobbyCharacter.None;
}
