/*
 * Describes one weapon prefab for animation, camera and combat lookups, and drives its look and
 * its shots at runtime. Awake pools the bullet prefabs, collects and hides the accessory children,
 * and gives every listed mesh one private copy of the first mesh's material. Setup(int) then
 * recolors that copy and shows accessories from the WeaponsVisualDB entry for a weapon id.
 * SpawnBullet cycles through the bullet list and launches each bullet from the point given by the
 * sibling WeaponFxHolder, or from the weapon itself when there is none. EquipOnObject and
 * RemoveFromObject toggle named renderers on a character mesh and mirror each other.
 */
using UnityEngine;
using System.Collections.Generic;

using SelroVan.GameData;

public class Weapon : MonoBehaviour {
	public enum Type {
		None = 0,
		Bolter = 1,
		Chainsword = 2,
		HeavyBolter = 3,
		ThunderHammer = 4,
		Flamer = 5,
		SniperRifle = 6,
		Shield = 7,
		Explosion = 8,
		BoltPistol = 9,
		PlasmaPistol = 10,
		StormBolter = 11,
		Meltagun = 12,
		PlasmaGun = 13,
		PowerAxe = 14,
		PowerSword = 15,
		FrostBlade = 16,
		LasCannon = 17,
		MultiMelta = 18,
		PlasmaCannon = 19,
		MissileLauncher = 20,
		ChaosDreadnoughtClaw = 21,
		ChaosDreadnoughtMultiMelta = 22,
		ChaosDreadnoughtTopGun = 23,
		BloodLetterSword = 24,
		PowerFist = 25,
		LightingClaw = 26,
		AssaultCannon = 27,
		AutoCannon = 28,
		CombiPlasma = 29,
		CombiMelta = 30,
		CombiGrav = 31,
		CombiFlamer = 32,
		GravGun = 33,
		HandFlamer = 34,
		HeavyFlamer = 35,
		CombatKnife = 36,
		Shotgun = 37,
		CultistAxe = 38,
		CultistGun = 39,
		CultistPistol = 40,
		CultistShotgun = 41,
		CultistSword = 42,
		CultistBludgeon = 43,
		CultistKnife = 44,
		BloodLetterSword2 = 45,
		Chainfist = 46,
		ChainAxe = 47,
		CycloneMissile = 48,
		PowerSpear = 49,
		RunePriestAxe = 50,
		IronPriestHammer = 51,
		WolfPriestCrozius = 52,
		FenrisWolfAttack = 53,
		ChaosSorcererSword = 54,
		DecreaseEffort = 55,
		Heal = 56,
		ChaosSorcererBeamOfSlaanesh = 57,
		ChaosSorcererLashOfSlaanesh = 58,
		DarkApostleCrozius = 59,
		DarkApostleCastDamage = 60,
		DarkApostleCastBuff = 61,
		RunePriestCastObelisk = 62,
		WolfPriestCastBuff = 63
	};

	public enum AnimationType {
        None = 0,
        Bolter = 1,
        Sword = 2,
        HeavyBolter = 3,
        Hammer = 4,
        Flamer = 5,
        Rifle = 6,
        Shield = 7,
        Blast = 8,
        Pistol = 9,
        Gun = 10,
        HeavyGun = 11,
        MissileLauncher = 12,
        Fist = 13,
        Claw = 14,
        AssaultCannon = 15,
        AutoCannon = 16,
        Combi = 17,
        Granade = 18,
        CombiFlamer = 19,
        GravGun = 20,
        HandFlamer = 21,
        HeavyFlamer = 22,
        Cyclone = 23,
        Spear = 24,
        Howl = 25,
        Rage = 26,
        AccursedCrozius = 27,
        CastDarkApostle = 28,
        BoltPistol = 29,
        PowerShield = 30,
        Buff = 31,
        Cast2DarkApostle = 32,
        Cast3DarkApostle = 33,
        CastSorcerer = 34,
        Cast2Sorcerer = 35,
        CastRunePriest = 36,
        CastWolfPriest = 37,
        MineDeploy = 38,
        LasCannon = 39,
    };

	public enum AnimationStandType {
		None = 0,
		TwoHandHeavyWeapon = 1,
		OneHandHeavyWeapon = 2,
		OneHandWeapon = 3,
		DarkApostle = 4,
		HeavyBolter = 5,
		TwoHandWeapon = 6,
		PowerSpear = 7,
		SniperRifle = 8,
        MissileLauncher = 9,
	};

	public enum AnimationDamageType {
        None = 0,
		SingleShot = 1,
		MultiShot = 2,
		SingleKick = 3,
		MultiKick = 4,
        Flamer = 5
	};

	public enum CameraType {
		None = 0,
		RangeTarget = 1,
		RangeMassive = 2,
		MeleeLight = 3,
		MeleeHeavy = 4
	};

	public enum XRayType {
		None = 0,
		Ranged = 1
	}
		
	public enum Hand {
		None = 0,
		OneHanded = 1,
		TwoHanded = 2
	};

	public enum AmmoType {
		None = 0,
		Bolts = 1,
		HeavyBolts = 2,
		Flame = 3,
		Fuel = 4,
		PowerFist = 5,
		PowerSwordAndSpear = 6,
		PowerAxeAndHammer = 7,
		SniperBullet = 8,
		Missiles = 9,
		Laser = 10,
		Plasma = 11,
		Melta = 12,
		AutoCannon = 13,
		AssaultCannon = 14
	};

	public enum AttachType {
		None = 0,
		RightOrLeft = 1,
		Right = 2,
		Left = 3,
		Back = 4,
		Root = 5
	};

	/// <summary>
	/// Descriptive settings read by other code; here only animationType, animationStandType,
	/// animationDamageType and xrayType are tested, and only against None.
	/// </summary>
	public Weapon.Type type;
	public AnimationType animationType;
	public AnimationStandType animationStandType;
	public AnimationDamageType animationDamageType;
	public CameraType cameraType;
	public XRayType xrayType;

	public int id;

	public WeaponData.AttackRange attackRange;
	public WeaponData.DamageType damageType;

	[SerializeField, EnumFlags]
	public WeaponData.Tags tags;
	public AmmoType ammoId;
	public int attackNum;
	/// <summary>
	/// Candidate ids for GetRndSplineAnim; null or empty makes it return -1.
	/// </summary>
	public int[] splineAnims = null;

	/// <summary>
	/// Bullet prefabs; GetNextBullet rotates this list in place, so its order changes with every
	/// shot when it holds more than one.
	/// </summary>
	public List<Bullet> bullets;

	public Hand handType;

	public AttachType attachType;
	public bool inverseScaleInRightHand;
	public bool onHitEffectsInAnimation = true;

	/// <summary>
	/// -1 means Awake applies no visual; any other value is passed to Setup(int) at the end of
	/// Awake.
	/// </summary>
	public int defaultWeaponVisual = -1;
	
	/// <summary>
	/// Filled once by GetAndGrabAccessories and stays null when accessoriesRoot is not set.
	/// </summary>
	private WeaponAccessory[] _accessories;
	/// <summary>
	/// Child names looked up on a character mesh: while equipped, turnOnList renderers are enabled
	/// and turnOffList renderers are disabled.
	/// </summary>
	public string[] turnOnList;
	public string[] turnOffList;
	public GameObject[] meshes;
	public GameObject accessoriesRoot;
	
	private WeaponFxHolder _weaponFx;
	/// <summary>
	/// Per-instance copy shared by all meshes; created in Awake and destroyed in OnDestroy.
	/// </summary>
	private Material _weaponMaterial;
	
	private void Awake() {
		// Turns the component off so Unity skips its per-frame callbacks; the public methods are
		// still called directly.
		enabled = false;
		
		_weaponFx = GetComponent<WeaponFxHolder>();

		// Pools are prepared only when a SpawnObjectManager exists in this scene, one per bullet
		// prefab with a count of 5.
		if (SingletonOneScene<SpawnObjectManager>.IsExists()) {
			foreach (Bullet bullet in bullets) {
				SingletonOneScene<SpawnObjectManager>.Instance().CreateObjectsPool(bullet.gameObject, 5);
			}
		}
		// Runs before the default Setup below so the accessories are already collected and hidden
		// when the visual decides which ones to show.
		GetAndGrabAccessories();
		
		if (meshes.Length > 0) {
			// Copying the first mesh's material and assigning the copy to every mesh keeps later
			// color changes on this weapon from reaching other objects that share the original
			// asset.
			_weaponMaterial = new Material(meshes[0].renderer.sharedMaterial);
			foreach (GameObject mesh in meshes) {
				mesh.renderer.sharedMaterial = _weaponMaterial;
			}
		}
		
		if (defaultWeaponVisual != -1) {
			Setup(defaultWeaponVisual);
		}
	}

	private void OnDestroy() {
		// Only the copy made in Awake is destroyed; the original shared material is left alone.
		if (_weaponMaterial != null) {
			Destroy(_weaponMaterial);
			_weaponMaterial = null;
		}
	}
		
	public void Setup(CardData card) {
		// Ignores a card without weapon data; the visual is chosen by card.weaponId.
		if (card == null || card.weapon == null || meshes == null) {
			return;
		}
		Setup(card.weaponId);
	}

	public void Setup(int weaponId) {
		// Returns without change for an id missing from WeaponsVisualDB or when there are no
		// meshes; with meshes present, Awake has already made _weaponMaterial, which every step
		// below writes into.
		if (meshes == null || meshes.Length == 0 || !AbstractDB<WeaponsVisualDB, WeaponVisualData>.Contains(weaponId)) {
			return;
		}
		WeaponVisualData wv = AbstractDB<WeaponsVisualDB, WeaponVisualData>.Get(weaponId);

		bool colorDodgeBase = false;
		bool colorDodgeContour = false;
		bool colorDodgeMetal = false;
		// Each color slot reports whether its color uses color dodge; an unknown color id leaves
		// that slot's color unchanged and reports false.
		SetColor(_weaponMaterial, "_BaseColor", wv.baseColorId, out colorDodgeBase);
		SetColor(_weaponMaterial, "_ContourColor", wv.contourColorId, out colorDodgeContour);
		SetColor(_weaponMaterial, "_MetalColor", wv.metalColorId, out colorDodgeMetal);

		SetCubemapIntensity(_weaponMaterial, wv.baseColorId, wv.contourColorId, wv.metalColorId);

		SetupColorDodge(_weaponMaterial, colorDodgeBase, colorDodgeContour, colorDodgeMetal);

		if (_accessories != null) {
			foreach (WeaponAccessory accessory in _accessories) {
				// Each accessory is shown only if the visual data lists its type, so switching ids
				// hides accessories that the previous visual showed.
				accessory.SetVisible(wv.HasAccessory((int)accessory.type));
			}
		}
		
		if (_weaponFx != null) {
			// Effects still attached to the effect point are handed back to the spawn manager when
			// the visual changes.
			_weaponFx.ClearEffects();
		}
	}

	public WeaponAccessory[] GetAndGrabAccessories() {
		// Runs once: the root is activated so GetComponentsInChildren finds the accessories, then
		// each accessory object is turned off until Setup shows it. Returns null when there is no
		// root.
		if (accessoriesRoot != null && _accessories == null) {
			accessoriesRoot.SetActive(true);
			_accessories = accessoriesRoot.GetComponentsInChildren<WeaponAccessory>();
			foreach (WeaponAccessory accessory in _accessories) {
				accessory.gameObject.SetActive(false);
			}
		}
		return _accessories;
	}

	public float SpawnBullet(Vector3 target, bool alignHeight = false) {
		// With no bullet prefabs, returns 0 and spawns nothing.
		if (bullets.Count == 0) {
			return 0;
		}
		GameObject bulletGo = SingletonOneScene<SpawnObjectManager>.Instance().Spawn(GetNextBullet().gameObject);
		Transform spawnPoint = GetSpawnBulletPoint();
		bulletGo.transform.position = spawnPoint.position; 
		bulletGo.transform.rotation = spawnPoint.rotation;

		// Moving the target to the spawn point's height makes the bullet travel level instead of
		// up or down.
		if (alignHeight) {
			target.y = spawnPoint.position.y;
		}

		// The value from Bullet.Init is passed back to the caller unchanged.
		return bulletGo.GetComponent<Bullet>().Init(target);
	}

	public Transform GetSpawnBulletPoint() {
		// Without a WeaponFxHolder, the weapon's own transform serves as the spawn point.
		return _weaponFx == null ? transform : _weaponFx.GetSpawnBulletPoint();
	}

	public int GetRndSplineAnim() {
		// The int overload of Random.Range excludes its upper bound, so any index from 0 to Length
		// - 1 can be picked; -1 when no ids are set.
		return splineAnims != null && splineAnims.Length > 0 ? splineAnims[Random.Range(0, splineAnims.Length)] : -1;
	}

	public WeaponFxHolder GetWeaponFx() {
		return _weaponFx;
	}
		
	public bool HasAnimationType() {
		return animationType != AnimationType.None;
	}
	
	public bool HasAnimationStandType() {
		return animationStandType != AnimationStandType.None;
	}
	
	public bool HasAnimationDamageType() {
		return animationDamageType != AnimationDamageType.None;
	}

	public bool IsSupportXRay() {
		return xrayType != XRayType.None;
	}
	
	public void AttachedToHand(bool left) {
		// Does nothing unless inverseScaleInRightHand is set. Otherwise the scale is overwritten
		// with (1, 1, 1) for the left hand and (-1, 1, 1) for the right, so any other scale on the
		// weapon is lost.
		if (!inverseScaleInRightHand) {
			return;
		}
		Vector3 scale = Vector3.one;
		if (!left) {
			scale.x = -scale.x;
		}
		transform.localScale = scale;
	}

	public void EquipOnObject(GameObject mesh) {
		if (mesh == null || mesh.transform == null) {
			return;
		}
		Transform r = mesh.transform;
		// The weapon's own lists are applied first and the visible accessories' lists after, so an
		// accessory's setting wins for a name that both mention.
		SetRendererVisible(r, turnOffList, false);
		SetRendererVisible(r, turnOnList, true);
		
		if (_accessories != null) {
			foreach (WeaponAccessory accessory in _accessories) {
				// Hidden accessories leave the character mesh untouched.
				if (!accessory.IsVisible()) {
					continue;
				}
				SetRendererVisible(r, accessory.turnOffMesh, false);
				SetRendererVisible(r, accessory.turnOnMesh, true);
			}
		}
	}
	
	public void RemoveFromObject(GameObject mesh) {
		if (mesh == null || mesh.transform == null) {
			return;
		}
		Transform r = mesh.transform;
		
		if (_accessories != null) {
			foreach (WeaponAccessory accessory in _accessories) {
				if (!accessory.IsVisible()) {
					continue;
				}
				// Mirrors EquipOnObject in reverse order: the visible accessories' lists are
				// undone first, then the weapon's own lists, each with the opposite visibility.
				SetRendererVisible(r, accessory.turnOffMesh, true);
				SetRendererVisible(r, accessory.turnOnMesh, false);
			}
		}
		
		SetRendererVisible(r, turnOffList, true);
		SetRendererVisible(r, turnOnList, false);
	}
	
	private Bullet GetNextBullet() {
		if (bullets.Count == 0) {
			return null;
		}
		// Round-robin: with bullets [A, B, C] this returns A and leaves the list as [B, C, A], so
		// the next call returns B. A single bullet is returned without touching the list.
		Bullet bullet = bullets[0];
		if (bullets.Count == 1) {
			return bullet;
		}
		bullets.RemoveAt(0);
		bullets.Add(bullet);
		return bullet;
	}
	
	private void SetRendererVisible(Transform root, string[] names, bool visible) {
		if (root == null || names == null) {
			return;
		}
		Transform t = null;
		foreach (string name in names) {
			// Each name is looked up with FindChild under root; missing children, inactive objects
			// and objects without a renderer are skipped, and only the renderer's enabled flag
			// changes.
			t = root.FindChild(name);
			if (t != null && t.gameObject.activeSelf && t.renderer != null) {
				t.renderer.enabled = visible;
			}
		}
	}

	private void SetColor(Material material, string propertyName, int colorId, out bool colorDodge) {
		colorDodge = false;
		if (!AbstractDB<ColorsDB, ColorData>.Contains(colorId)) {
			return;
		}
		ColorData color = AbstractDB<ColorsDB, ColorData>.Get(colorId);
		colorDodge = color.colorDodge;
		// The dodge flag is still reported when the material lacks the property.
		if (material.HasProperty(propertyName)) {
			material.SetColor(propertyName, color.GetColor());
		}
	}
	
	private void SetCubemapIntensity(Material material, int baseColorId, int conoturColorId, int metalColorId) {
		// Base, contour and metal intensities go into x, y and z, with w set to 0; an unknown
		// color id contributes 0.
		Vector4 cubemapIntensity = new Vector4(GetCubemapIntensity(baseColorId), GetCubemapIntensity(conoturColorId), GetCubemapIntensity(metalColorId), 0f);
		if (material.HasProperty("_CubeMask")) {
			material.SetVector("_CubeMask", cubemapIntensity);
		}
	}
	
	private float GetCubemapIntensity(int colorId) {
		if (!AbstractDB<ColorsDB, ColorData>.Contains(colorId)) {
			return 0f;
		}
		return AbstractDB<ColorsDB, ColorData>.Get(colorId).GetCubemapIntensity();
	}
	
	private void SetupColorDodge(Material material, bool baseDodge, bool contourDodge, bool metalDodge) {
		// A dodge color turns on its _MUL_OFF keyword, otherwise its _MUL_ON keyword; assigning
		// the array replaces every keyword the material had before.
		string[] shaderKeywords = new string[]
		{
			baseDodge ? "BASE_COLOR_MUL_OFF" : "BASE_COLOR_MUL_ON", 
			contourDodge ? "CONTOUR_COLOR_MUL_OFF" : "CONTOUR_COLOR_MUL_ON", 
			metalDodge ? "METAL_COLOR_MUL_OFF" : "METAL_COLOR_MUL_ON"
		};
		material.shaderKeywords = shaderKeywords;
	}
}
