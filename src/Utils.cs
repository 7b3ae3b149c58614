using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
using SelroVan;
using SelroVan.GameData;
using SelroVan.QuestEvents;
using static SelroVan.ServerUnit;

public static class Utils
{				
	public const string ACCOUNT_FILE_NAME = "account";
			
	private static readonly System.Byte[] buffer = new System.Byte[32768];
	
	public static AccountData LoadAccount()
	{
		AccountData account = null;
		
		bool offline = Constants.IS_OFFLINE_BUILD;
		
		if (offline == false)
		{
			account = new AccountData();
			
			int[] cash = OperationsCalculator.CreateCashArray(GameParameters.accountCash0,
				GameParameters.accountCash1, GameParameters.accountCash2,
				GameParameters.accountCash3);
				
			RewardItemData[] rewards = RewardsDB.GetRewards(RewardItemData.LinkType.BaseGame);
			
			foreach (RewardItemData reward in rewards)
			{
				if (reward.IsCash())
				{
					cash[reward.GetCashIndex()] -= reward.value;
				}
			}
			account.cash = new int[OperationsCalculator.CASH_SIZE];
			account.SetCash(cash);
			account.level = 1;
		}
		else
		{						
			Stream stream = OpenPersistentFileInput(ACCOUNT_FILE_NAME);
			
			if (stream == null)
			{
				stream = LoadBinary("/Export/fake_account_data");
			}
			
			if (stream != null)
			{
				account = new AccountData(stream);
				
				stream.Close();			
			}
		}
	
		return account;
	}
	
	public static void SaveAccount()
	{
		if (Constants.IS_OFFLINE_BUILD)
		{
			SaveAccount(OpenPersistentFileOutput(ACCOUNT_FILE_NAME));
		}
	}

	public static void SaveAccount(Stream stream)
	{
		if (Constants.IS_OFFLINE_BUILD)
		{
			ServerRequest.account.Write(stream);
			stream.Close();
		}
		else
		{
			if (stream != null)
			{
				stream.Close();
			}
		}
	}
	
	public static void DestroyChildren(Transform transform)
	{
		List<GameObject> children = new List<GameObject>();
		
		foreach (Transform child in transform)
		{
			children.Add(child.gameObject);
		}
		
		children.ForEach(child => Transform.DestroyImmediate(child));
	}
	
	public static IEnumerator PlayIntroMovie(bool fromLobby, UITexture moviePlayerTexture, 
		AudioSource movieAudio, GameObject moviePlayer, GameObject ui, Action callback)
	{		
		yield return null;
		yield return null;
		
		Handheld.PlayFullScreenMovie("intro.mp4", Color.black, 
			fromLobby ? FullScreenMovieControlMode.CancelOnInput : FullScreenMovieControlMode.Full, 
			FullScreenMovieScalingMode.AspectFit);
		
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		
		callback();
	}
	
	public static void RunWhenNoGlitches(MonoBehaviour o, Action callback)
	{	
		o.StartCoroutine(WaitWhileGlitches(callback));			
	}
	
	private static IEnumerator WaitWhileGlitches(Action callback)
	{
		yield return null;
		
		float waitingTime = 0f;
		while (Time.deltaTime > 0.05f)
		{
			waitingTime += Time.deltaTime;
			
			if (waitingTime > 1f)
			{
				break;
			}
			
			yield return null;
		}
		
		callback();
	}
	
	public static string CreateObjectivesText(QuestEventManager mgr)
	{
		string missionObjective = string.Empty;
		
		List<QuestEvent> events = mgr.GetEvents();
		
		foreach (QuestEvent ev in events)
		{
			if (ev.isActive == false || ev.isShowAsObjective == false)
			{
				continue;
			}
			
			foreach (QuestCondition condition in ev.GetConditions())
			{
				if (string.IsNullOrEmpty(condition.GetTextId()))
				{
					continue;
				}
				
				missionObjective = LocalizationUtils.LocalizeQuestCondition(condition);
			}
			
			break;
		}
		
		return missionObjective;
	}

	public static string CreateInMissionObjectiveText(QuestEvent questEvent)
	{
		string missionObjective = string.Empty;
		
		if (questEvent == null)
		{
			return missionObjective;
		}
		
		foreach (QuestCondition condition in questEvent.GetConditions())
		{
			if (string.IsNullOrEmpty(condition.GetTextId()))
			{
				continue;
			}
			
			missionObjective = LocalizationUtils.LocalizeQuestCondition(condition);
			break;
		}
		
		return missionObjective;
	}
	
	public static string CreateMissionObjectiveForMissionInfo(QuestEventManager questEventManager)
	{
		string missionObjectiveId = string.Empty;

		foreach (QuestEvent questEvent in questEventManager.GetEvents())
		{
			if (questEvent.isActive == false || questEvent.isShowAsObjective == false)
			{
				continue;
			}
						
			missionObjectiveId = questEvent.GetTextId();
			break;
		}
		
		return missionObjectiveId;
	}
	
	public static Stream GetMissionQuestData(string sceneName)
	{
		string missionPath = "/Export/" + sceneName + "_events";
		
		return Utils.LoadBinary(missionPath);
	}
	
	public static Stream LoadBinary(string filePath)
	{
		if (filePath.Length == 0)
		{
			return null;
		}
		
		Stream stream = null;
		
		if (filePath[0] == '/' || filePath[0] == '\\')
		{
			filePath = filePath.Substring(1);
		}
				
		TextAsset asset = (TextAsset)Resources.Load(filePath);
		if (asset != null)
		{
			stream = new System.IO.MemoryStream(asset.bytes);
			
			Resources.UnloadAsset(asset);
		}
		
		return stream;
	}

	public static Quaternion GetRotation(Transform src, Vector3 pos)
	{
		if (src == null)
		{
			Debug.LogException(new System.ArgumentNullException());
			
			return Quaternion.identity;
		}
	
		Vector3 p = pos;
		p.y = src.position.y;
		
		Quaternion prevRotation = src.rotation;
		
		src.LookAt(p);
		
		Quaternion rot = src.rotation;
		
		src.rotation = prevRotation;
		
		return rot;
	}	
	
	public static int GetDamageSide(Unit damager, Unit target)
	{
		int attedDir = ConvertDirationToClockwise(target.GetDirection());
		int dmgDir = ConvertDirationToClockwise(damager.GetDirection());
		
		int result = 0;
		
		if (attedDir == dmgDir)
		{
			result = 2;
		}
		else if (Mathf.Abs(attedDir - dmgDir) == 2)
		{
			result = 0;
		}
		else
		{
			if (((dmgDir != 0 && attedDir < dmgDir) || (dmgDir == 0 && attedDir == 3)) && //check for correct 0-3 sequence
				!(dmgDir == 3 && attedDir == 0))
			{
				result = 3;
			}
			else if ((dmgDir != 3 && dmgDir < attedDir) || (dmgDir == 3 && attedDir == 0))
			{
				result = 1;
			}
		}
		
		return result;
	}
	
	public static float ConvertDamageSideToAngle(int damageSide)
	{
		switch(damageSide)
		{
			case 0: return 0f;
			case 1: return 270f;
			case 2: return 180f;
			case 3: return 90f;
		}
		
		return 0f;
	}
	
	private static int ConvertDirationToClockwise(Direction direction)
	{
		if (direction == Direction.Down)
		{
			return 2;
		}
		else if (direction == Direction.Right)
		{
			return 1;
		}
		
		return (int)direction;
	}
	
	public static Vector3 ScreenPointToWorld(Vector2 screenPoint, Camera camera)
	{
		if (camera == null)
		{
			return Vector3.zero;
		}
	
		Ray ray = camera.ScreenPointToRay(screenPoint);
		
		Vector3 basePoint = camera.transform.parent != null ? camera.transform.parent.position : Vector3.zero;
		basePoint.x = 0;
		basePoint.z = 0;
		
		Plane plane = new Plane(Vector3.up, basePoint);
		
		float rayDistance = 0f;			
		Vector3 worldPoint = Vector3.zero;
		
		if (plane.Raycast(ray, out rayDistance))
		{
			worldPoint = ray.GetPoint(rayDistance);
		}
		
		return worldPoint;
	}

	public static GameObject GetGameObjectUnderCursor(int layerMask = -5)
	{
		Vector2 cursorPosition = SingletonOneScene<InputManager>.Instance().GetPosition();

		Ray ray = Camera.main.ScreenPointToRay(new Vector3(cursorPosition.x, cursorPosition.y, 0));

		// -5 is all layers except ignore raycast
		RaycastHit hit;
		if(Physics.Raycast(ray, out hit, float.PositiveInfinity, layerMask))
		{
			return hit.collider.gameObject;	
		}

		return null;
	}
	
	public static float ClampAngle(float angle)
	{
		if (angle > 360f)
		{
			angle -= 360f;
		}
		else if (angle < 0f)
		{
			angle = 360f + angle;
		}
		
		return angle;
	}
	
	public static Stream OpenPersistentFileInput(string fileName)
	{
		string filePath = Application.persistentDataPath + "/" + fileName;
		
		FileStream file = null;
		
		if (File.Exists(filePath))
		{
			file = new FileStream(filePath, FileMode.Open, FileAccess.Read);
		}
		
		return file;
	}
	
	public static Stream OpenPersistentFileOutput(string fileName)
	{
		string filePath = Application.persistentDataPath + "/" + fileName;
		
		FileStream file = new FileStream(filePath, FileMode.Create, FileAccess.Write);
		
		return file;
	}
	
	public static void DeleteAllPersistentFiles()
	{
		DirectoryInfo userDir = new DirectoryInfo(Application.persistentDataPath);
		
		if (userDir.Exists == false)
		{
			return;
		}
		
		FileInfo[] userFiles = userDir.GetFiles();
		
		foreach (FileInfo userFile in userFiles)
		{
			userFile.Delete();
		}		
	}
	
	public static void DeletePersistentFile(string fileName)
	{
		string filePath = Application.persistentDataPath + "/" + fileName;
		
		File.Delete(filePath);
	}
	
	public static Direction GetDirection(Unit unit)
    {
        float rotationY = unit.transform.rotation.eulerAngles.y + 45f;

        while(rotationY > 360)
        {
            rotationY -= 360;
        }

        while(rotationY < 0)
        {
            rotationY += 360;
        }

        if(rotationY < 90)
        {
            return Direction.Up;
        }
        else if(rotationY < 180)
        {
            return Direction.Right;
        }
        else if(rotationY < 270)
        {
            return Direction.Down;
        }
        else //rotationY < 360
        {
            return Direction.Left;
        }
    }

	public static void SetDirection(ref Quaternion q, Direction direction)
	{
		Vector3 r = q.eulerAngles;
		
		switch (direction)
		{
		case Direction.Up:
			r.y = 0f;
			break;
		
		case Direction.Right:
			r.y = 90f;
			break;
		
		case Direction.Down:
			r.y = 180f;
			break;
		
		case Direction.Left:
			r.y = 270f;
			break;
		}
		
		q.eulerAngles = r;
	}

	public static void ParentTo(GameObject obj, Transform parent)
	{
		if (obj == null || parent == null)
		{
			return;
		}
		
		obj.transform.parent 		= parent;
		obj.transform.localPosition = Vector3.zero;
		obj.transform.localRotation = Quaternion.identity;
		obj.transform.localScale    = Vector3.one;
	}
	
	public static T InstatiateAndParent<T>(T obj, Transform parent, bool activate) where T : MonoBehaviour
	{
		T instance = (T)Transform.Instantiate(obj);
		
		ParentTo(instance.gameObject, parent);
		
		instance.gameObject.SetActive(activate);
		
		return instance;
	}
	
	public static GameObject InstatiateAndParentGO(GameObject obj, Transform parent, bool activate)
	{
		GameObject instance = (GameObject)Transform.Instantiate(obj);
		
		ParentTo(instance.gameObject, parent);
		
		instance.gameObject.SetActive(activate);
		
		return instance;
	}
	
	public static Dictionary<int, List<int>> FindAllUpgrades(UpgradeData.TargetType targetType)
	{
		Dictionary<int, List<int>> bySlot = new Dictionary<int, List<int>>();			
		
		foreach (UpgradeData data in UpgradesDB.Iterator())
		{
			if (data.targetType != targetType)
			{
				continue;
			}
			
			List<int> list;							
			if (bySlot.TryGetValue(data.slotIndex, out list) == false)
			{
				list = new List<int>();
				
				bySlot[data.slotIndex] = list;
			}
			list.Add(data.id);
		}	
		
		return bySlot;
	}
	
	public static Vector3 GetHitPointPosition(Unit unit, Unit target)
	{
		if (unit == null || target == null)
		{
			return Vector3.zero;
		}
		
		Weapon weapon = unit.GetWeapon();
		
		Vector3 hitPos;
		
		if (target.GetHitPoint() != null)
		{
			hitPos = target.GetHitPoint().position;
		}
		else
		{
			hitPos = target.GetTransform().position;
			
			Vector3 offs = Vector3.zero;
			if (weapon != null)
			{
				offs = weapon.GetSpawnBulletPoint().position - unit.GetTransform().position;
			}
			
			hitPos += offs;
		}
		
		return hitPos;
	}
	
	public static float GetAttackAngle(Unit unit, Unit target)
	{
		if (unit == null || target == null)
		{
			return 0f;
		}
		
		Vector3 shooterPos = unit.GetTransform().position;
		Vector3 targetPos = target.GetTransform().position;
		
		//if shooter and target have chest and hit point then 
		//use vertical angle calculation by these points
		if (unit.GetChestPoint() != null && target.GetHitPoint() != null)
		{
			shooterPos = unit.GetChestPoint().position;
			targetPos = target.GetHitPoint().position;
		}

        		
		float dy = (targetPos.y - shooterPos.y);
		
		float dist = Vector3.Distance(shooterPos, targetPos);
		
		float angle = Mathf.Asin(dy / dist) * 57.29578f;
		
		return angle;
	}
	
	public static float NormalizeAttackAngleForAnimation(float angle)
	{
		//allowed vertical shooting angle is between (-45 .. 45)
		return Mathf.Clamp(angle, -45f, 45f) / 45f;
	}

	public static float ConverAttackAngleForCamera(float angle)
	{
		//max camera angle is (-15 ... 15)
		angle = Mathf.Clamp(angle, -30f, 30f);
		angle *= 0.5f;
		return -angle;
	}
	
	public static void UpdateRandomMissions(AccountData account, int completedRandomMissionIndex)
	{
		string storedMissions = PlayerPrefs.GetString("random_missions_list");
		int[] randomMissions = StringToIntArray(storedMissions);
		
		if (randomMissions.Length == account.randomMissions.Count)
		{
			return;
		}
		
		List<int> missionsList = new List<int>(randomMissions);
		
		if (completedRandomMissionIndex != -1)
		{
			missionsList.RemoveAt(completedRandomMissionIndex);
		}
		
		if (account.randomMissions.Count > missionsList.Count)
		{
			missionsList.AddRange(new int[account.randomMissions.Count - missionsList.Count]);
		}
		
		PlayerPrefs.SetString("random_missions_list", IntArrayToString(missionsList.ToArray()));
		PlayerPrefs.Save();
	}
	
	public static int[] StringToIntArray(string source)
	{
		if (string.IsNullOrEmpty(source))
		{
			return new int[0];
		}
		
		string[] codes = source.Split(new char[] {':'});
		
		int[] codesValue = new int[codes.Length];
		
		for (int i = 0; i < codes.Length; i++)
		{
			codesValue[i] = int.Parse(codes[i]);
		}
		
		return codesValue;
	}

	public static string IntArrayToString(int[] array)
	{
		string s = string.Empty;
		
		foreach(int idx in array)
		{
			if (s.Length > 0)
			{
				s += ":";
			}
			s += idx;
		}
		
		return s;
	}
	
	private static string[] CASH_SYMBOLS = new string[]{"¾", "§", "‰", "†", string.Empty};

	public static string CashToString(int[] cash)
	{
		for(int i=0; i<cash.Length; i++)
		{
			if(cash[i] != 0)
			{
				return CashToString(cash[i], i);
			}
		}

		return "Nothing";
	}
	
	public static string CashToString(int cash, int cashIndex)
	{
		return CASH_SYMBOLS[cashIndex] + " " + cash;
	}
		
	public static int StringToCash(string cashString)
	{
		if (string.IsNullOrEmpty(cashString))
		{
			return 0;
		}
		
		return int.Parse(cashString.Substring(cashString.IndexOf(' ') + 1));
	}
	
	public static T GetComponentInChildren<T>(Transform parent) where T : Component
	{
		T comp = parent.GetComponent<T>();
		
		if (comp != null)
		{
			return comp;
		}
		
		foreach (Transform child in parent.transform)
		{
			comp = GetComponentInChildren<T>(child);
			
			if (comp != null)
			{
				return comp;
			}
		}
		
		return null;
	}
	
	public static List<T> GetComponentsInChildren<T>(Transform parent) where T : Component
	{
		List<T> result = new List<T>();
		
		CollectComponentsInChildren(parent, result);
		
		return result;
	}
	
	public static void CollectComponentsInChildren<T>(Transform parent, List<T> componentsList) where T : Component
	{
		foreach(Transform child in parent.transform)
		{			
			T comp = child.GetComponent<T>();
			
			if (comp != null)
			{
				componentsList.Add(comp);
			}
			
			CollectComponentsInChildren(child, componentsList);
		}
	}
	
	public static void SetLayerRecursively(GameObject o, int layer)
	{		
		o.layer = layer;
			
		foreach(Transform child in o.transform)
		{					
			SetLayerRecursively(child.gameObject, layer);
		}
	}
	
	public static void PrewarmObject(GameObject obj)
	{
		if (obj.renderer != null)
		{				
			foreach (Material material in obj.renderer.sharedMaterials)
			{
				if (material.mainTexture != null)
				{
					int x = material.mainTexture.width;
					x -= x;
				}
			}					
		}
		
		foreach(Transform child in obj.transform)
		{					
			PrewarmObject(child.gameObject);
		}
	}
	
	public static void ScrollToChild(UIScrollView scrollView, Transform child)
	{
		if (child.IsChildOf(scrollView.transform) == false)
		{
			return;
		}
		
		Vector3 offs = -scrollView.transform.localPosition;
		if (scrollView.canMoveHorizontally == false)
		{
			offs.x = 0f;
		}
		
		if (scrollView.canMoveVertically == false)
		{
			offs.y = 0f;
		}
		
		offs += -child.localPosition;
		
		scrollView.MoveRelative(offs);
	}
	
	public static void UpdateUnitsVisualUpgrades(AccountData account, GameObject model, 
		UpgradeData.TargetType targetType)
	{
		UnitAccessories unitAccessories = model.GetComponent<UnitAccessories>();
		
		if (unitAccessories == null)
		{
			return;
		}
		
		unitAccessories.RemoveAllAccessories();
		
		foreach (int upgradeId in account.upgrades)
		{
			UpgradeData upgradeData = UpgradesDB.Get(upgradeId);
			
			if (upgradeData.targetType != targetType || upgradeData.visualBonus == -1)
			{
				continue;
			}
			
			unitAccessories.EquipAccessory((UnitAccessories.Type)upgradeData.visualBonus);
		}
	}
	
	public static Transform FindChildRecursively(Transform root, string name)
	{
		if (root == null)
		{
			return null;
		}
		
		if (root.name.Equals(name) == true)
		{
			return root;
		}
		
		Transform result = null;
		foreach(Transform child in root)
		{
			result = FindChildRecursively(child, name);			
			if (result != null)
			{
				break;
			}
		}
		
		return result;
	}
	
	public static int FindLastMission(AccountData account)
	{
		List<int> missionsChain = MissionsDB.GetMissionsChain();		
		
		int lastIndex = 0;
		foreach(int missionId in missionsChain)
		{
			bool availabe = account.IsMissionAvailable(MissionsDB.Get(missionId));
			
			if (availabe == false)
			{
				break;
			}
			
			lastIndex = missionId;
		}
		
		return lastIndex;
	}

	public static void SetTutorialCompleted(int tutorialIndex)
    {
	   GameUtils.SetTutorialCompleted(ServerRequest.account, tutorialIndex);
    }
    
    public static void SetTutorialPhaseCompleted(int tutorialIndex, int phaseIndex, bool complete = true)
    {
	   GameUtils.SetTutorialPhaseCompleted(ServerRequest.account, tutorialIndex, phaseIndex, complete);
    }

    public static bool IsTutorialCompleted(int tutorialIndex)
    {
	   return GameUtils.IsTutorialCompleted(ServerRequest.account, tutorialIndex);
    }

    public static bool IsTutorialPhaseCompleted(int tutorialIndex, int phaseIndex)
    {
	   return GameUtils.IsTutorialPhaseCompleted(ServerRequest.account, tutorialIndex, phaseIndex);
    }
	
	public static List<QuestEvent> GrabQuestEventsWithChallenges(QuestEventManager questEventManager, 
		AccountData account, bool checkIsComplete = true)
	{
		List<QuestEvent> questEvents = new List<QuestEvent>();
		questEvents.AddRange(questEventManager.GetEvents());
		
		questEvents.RemoveAll(obj => !obj.IsChallenge());
		
		questEvents = questEvents.OrderByDescending(obj => account.IsChallengeCompleted(obj)).ToList();
		
		//move victory quest to first position
		if (questEvents.Count > 0)
		{
			if (!(questEvents[0].IsVictoryQuest() && questEvents[0].IsComplete()))
			{
				QuestEvent victoryQuestEvent = questEvents.Find(obj => obj.IsVictoryQuest() && 
					(obj.IsComplete() || !checkIsComplete));
				
				if (victoryQuestEvent != null)
				{
					questEvents.Remove(victoryQuestEvent);
					questEvents.Insert(0, victoryQuestEvent);
				}
			}
		}		
		
		return questEvents;
	}

	public static void CopyStream(System.IO.Stream input, System.IO.Stream output)
	{
		lock (buffer)
		{
			int len;
			while ((len = input.Read(buffer, 0, buffer.Length)) > 0)
			{
				output.Write(buffer, 0, len);
			}
		}
	}
	
	public static Store GetPlatformProvider()
	{
		Store codeRequest = Store.Undefined;
#if UNITY_ANDROID
        codeRequest = Store.GooglePlay;
#endif

		return codeRequest;
	}
}
