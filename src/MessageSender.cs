using System.Collections;
using UnityEngine;

/// <summary>
/// On an effect: forwards messages to target, from animation events (Send) or after the given
/// delays.
/// </summary>
public class MessageSender : MonoBehaviour
{
	public GameObject target;
	public string[] messages;
	public float[] delays;

	IEnumerator Start()
	{
		for (int i = 0; messages != null && i < messages.Length; i++)
		{
			yield return new WaitForSeconds(delays != null && i < delays.Length ? delays[i] : 0f);
			Send(messages[i]);
		}
	}

	public void Send(string message)
	{
		if (target != null)
			target.SendMessage(message, null, SendMessageOptions.DontRequireReceiver);
	}
}
