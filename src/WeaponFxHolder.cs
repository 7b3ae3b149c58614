/*
 * Holds a weapon's shot effects, hit effects, bullet spawn points and sounds. Awake asks the
 * scene's SpawnObjectManager to create pools for the shot effects, every hit effect and the
 * default hit effect. PlayEffect spawns from those pools at the effect point or at a root the
 * caller passes, and ClearEffects hands back whatever is still parented under the effect point.
 * Sounds go through the scene's SoundManager at this object's position.
 */
using UnityEngine;

public class WeaponFxHolder : MonoBehaviour {
	[System.Serializable]
	public class HitEffect {
		public EffectsManager.UnitType type;
        public GameObject              effect;
	};

	public Transform		point;
	public Transform[]		points;

	public bool				attachEffects = true;
    public bool             playEffectsInRoot = false;

	/// <summary>
	/// WeaponEffectPointSwitcher may swap this point while it is enabled.
	/// </summary>
	public Transform		effectPoint;
    public GameObject[]     effects;

    public bool             playHitInRoot;

    public bool             randomizeHitEffect = true;
	public HitEffect[]		hitEffects;
	public bool				rotateHitEffect = true;
    public GameObject       defaultHitEffect;

    public AudioClip[]      shotSounds;
    public AudioClip[]      additionalSounds;
    public SoundManager.WeaponType hitSoundType;
    
	// Use this for initialization
	void Awake () {
		// Pools are created only if a SpawnObjectManager exists, each with a count of 5.
		if (SingletonOneScene<SpawnObjectManager>.IsExists()) {
            foreach (GameObject effect in effects) {
                SingletonOneScene<SpawnObjectManager>.Instance().CreateObjectsPool(effect, 5);
            }
            foreach (HitEffect hitEffect in hitEffects) {
                SingletonOneScene<SpawnObjectManager>.Instance().CreateObjectsPool(hitEffect.effect, 5);
            }
            SingletonOneScene<SpawnObjectManager>.Instance().CreateObjectsPool(defaultHitEffect, 5);
		}
	}

	void OnDestroy() {
		ClearEffects();
	}

	public void ClearEffects() {
		// Only children of effectPoint are cleared, which are the effects PlayEffect attached
		// there; effects spawned unattached or under a caller's root are left alone.
		if (effectPoint == null) {
			return;
		}
		if (SingletonOneScene<SpawnObjectManager>.IsExists()) {
			foreach (Transform tr in effectPoint) {
                SingletonOneScene<SpawnObjectManager>.Instance().DestroyObject(tr.gameObject);
			}
		}
	}

	public void PlayEffect(int index, Transform root = null) {
        // With playEffectsInRoot, the caller's root is required; otherwise effectPoint is. An
        // index outside effects also returns without spawning.
        if ((effectPoint == null && !playEffectsInRoot) || (root == null && playEffectsInRoot) || index < 0 || index >= effects.Length) {
            return;
        }
        Transform spawnRoot = (playEffectsInRoot && root != null) ? root : effectPoint;
		GameObject effect = SingletonOneScene<SpawnObjectManager>.Instance().Spawn(effects[index], spawnRoot.position, spawnRoot.rotation);
        // Parenting makes the effect follow the spawn point, and when that point is effectPoint it
        // lets ClearEffects find the effect later.
        if (attachEffects) {
			Utils.ParentTo(effect, spawnRoot);
        }
	}

    public void PlayShotSound() {
        if (shotSounds == null || shotSounds.Length == 0) {
            return;
        }
        // Played at this object's position; the zero vector is ignored because atPosition is
        // false.
        this.PlayRandomSound(shotSounds, Vector3.zero, false);
    }

    public void PlayAdditionalSound(int index) {
        if (index < 0 || index >= additionalSounds.Length) {
            return;
        }
        SingletonOneScene<SoundManager>.Instance().PlayOneShotSoundAtPosition(additionalSounds[index], transform.position);
    }

    public void StopAdditionalSound(int index) {
        if (index < 0 || index >= additionalSounds.Length) {
            return;
        }
        SingletonOneScene<SoundManager>.Instance().StopOneShotSound(additionalSounds[index]);
    }
	
	public void PlayHitSound(Unit target) {
		// A hit sound type of None plays nothing.
		if (target == null || hitSoundType == SoundManager.WeaponType.None) {
			return;
		}
		
		SingletonOneScene<SoundManager>.Instance().PlayHitSound(target, hitSoundType);
	}
		
	public Transform GetSpawnBulletPoint() {
		Transform t = point;
		if (t == null) {
			// A single point is used when set; otherwise one of points is picked uniformly at
			// random.
			t = points[Random.Range(0, points.Length)];
		}
		return t;
	}
		
    public GameObject GetOnHitEffect(EffectsManager.UnitType type) {
        // Takes the first entry whose unit type matches; with no match, defaultHitEffect is
        // returned.
        HitEffect res = System.Array.Find(hitEffects, (HitEffect obj) => { return obj.type == type; });
        return res != null ? res.effect : defaultHitEffect;
    }

    private void PlayRandomSound(AudioClip[] sounds, Vector3 position, bool atPosition = false) {
        if (sounds == null) {
            return;
        }
        // A null entry in the array is reported with a warning instead of being played.
        AudioClip sound = sounds[Random.Range(0, sounds.Length)];
        if (sound == null) {
            Debug.LogWarning("Missing sound weapon: " + name);
            return;
        }

        if (atPosition) {
            SingletonOneScene<SoundManager>.Instance().PlayOneShotSoundAtPosition(sound, position);
        } else {
            SingletonOneScene<SoundManager>.Instance().PlayOneShotSoundAtPosition(sound, transform.position);
        }
    }
}
