/*
 * Tracks a unit's shown health and forwards popup texts to a DamageTextSpawner on the same object,
 * found on first use. Every spawner call is skipped when there is none. Damage and Heal keep
 * health within 0 and maxHealth but queue a popup with the full amount.
 */
using UnityEngine;
using SelroVan;
using SelroVan.GameData;

/// <summary>
/// A unit's shown health, and the queue of its popup texts (kept by the DamageTextSpawner beside
/// it).
/// </summary>
public class Health : MonoBehaviour
{
	public int health;
	public int maxHealth;

	private DamageTextSpawner _spawner;

	private DamageTextSpawner Spawner()
	{
		if (_spawner == null)
			_spawner = GetComponent<DamageTextSpawner>();
		return _spawner;
	}

	public void SetHealth(int max, int current)
	{
		maxHealth = max;
		// SetHealth takes current as given, without clamping it to max.
		health = current;
	}

	public void Damage(int damage, ServerUnit user, CardData card)
	{
		// Example: health 5 and damage 8 leave 0, yet the popup shows 8.
		health = Mathf.Max(0, health - damage);
		// The attacker id is -1 when there is no user.
		AddToDamageSpawner(new DamageTextSpawner.SpawnText(DamageTextSpawner.SpawnText.IconType.Damage, damage, user == null ? -1 : user.id));
	}

	public void Heal(int hp)
	{
		health = Mathf.Min(maxHealth, health + hp);
		AddToDamageSpawner(new DamageTextSpawner.SpawnText(DamageTextSpawner.SpawnText.IconType.Heal, hp));
	}

	public void Restore()
	{
		health = maxHealth;
	}

	public void AddToDamageSpawner(DamageTextSpawner.SpawnText text)
	{
		if (Spawner() != null)
			Spawner().Add(text);
	}

	public void SpawnText(string text)
	{
		if (Spawner() != null)
			Spawner().SpawnNormalText(text);
	}

	public void ClearDamageQueue()
	{
		if (Spawner() != null)
			Spawner().Clear();
	}

	public int GetDamageQueueCount()
	{
		return Spawner() == null ? 0 : Spawner().GetQueueCount();
	}

	public void SetDamageManualSpawn(bool manual, int unitId)
	{
		if (Spawner() != null)
			Spawner().SetManulSpawn(manual, unitId);
	}

	public void ManualDamageSpawn(int unitId)
	{
		if (Spawner() != null)
			Spawner().ManualSpawn(unitId);
	}

	public void SetDamageVisible(bool visible)
	{
		if (Spawner() != null)
			Spawner().SetVisible(visible);
	}
}
