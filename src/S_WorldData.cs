/*
 * Holds the state of one run for saving: progress IDs, gate states, shop offers, coins, kill
 * counters, reward queues, seen items and three seeds derived from a run seed string. The
 * constructor creates empty collections and a random seed. After loading, FillOutMissingData
 * recreates collections that came back null, and IsSaveValid rejects saves with no version or one
 * older than 0.2.5. Some setters call S_WorldManager.SaveWorld at once, while the rest only change
 * memory.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using CyroRia.World;
using CyroRia.Inventory;
using CyroRia.Characters;

[Serializable]
public class S_WorldData {

	private string _gameVersion;

	private List<string> _completedIDs;
	private List<string> _promotedElites;
	private List<string> _activePresets;
	private Dictionary<string, bool> _openGates;
	private List<string> _uniquesSeen;
	private Dictionary<InventorySlots, List<string>> _seenItems;

	private SerializableVector3 _playerPosition;
	private S_CharacterSaveData _playerSaveData;
	private int _currentCoins;
	private Dictionary<string, S_ShopData> _shopData;

	private float _cameraRotation;
	private int _currentBlendLayer;

	private int _killLimit;
	/// <summary>
	/// This is a float so that fractional darkness gain from IncrementKills builds up across kills,
	/// while _killLimit keeps the whole-number limit.
	/// </summary>
	private float _currentKillLimit;
	private int _currentKills;
	private float _runTime;

	/// <summary>
	/// This list holds SkillType or VerdalSpirits values as ints, whichever setter ran last, and
	/// both readers cast the same list.
	/// </summary>
	private List<int> _skillsShownOnQuit;
	private List<IReward> _skillsRemainingOnQuit;
	private List<IReward> _itemsRemainingOnQuit;
	private int _darknessEncounters;

	private S_InventoryItem[] _offeredCorruptedItems;

	public WorldRegions _currentRegion;

	private string _currentRunSeed;
	private int _presetsSeed;
	private int _dropsSeed;
	private int _skillsSeed;

	public S_WorldData (string gameVersion) {
		_completedIDs = new List<string>();
		_promotedElites = new List<string>();
		_activePresets = new List<string>();
		_openGates = new Dictionary<string, bool>();
		_playerSaveData = new S_CharacterSaveData();
		_shopData = new Dictionary<string, S_ShopData>();
		_uniquesSeen = new List<string>();
		_darknessEncounters = 0;
		// A fresh GUID gives each new world its own seeds unless SetCustomSeed replaces it, and it
		// must be set before UpdateInitialSeeds hashes it.
		_currentRunSeed = Guid.NewGuid().ToString();
		UpdateInitialSeeds();
		_gameVersion = gameVersion;
	}

	public bool IsSaveValid() {
		// Empty versions are rejected here because VersionLessThan returns false for them and
		// would let them pass.
		if (string.IsNullOrEmpty(_gameVersion)) {
			return false;
		}
		if (VersionLessThan("0.2.5")) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Compares dot-separated parts as integers from the left after removing one trailing non-digit
	/// from each part, and the first part that differs decides. Example: "0.2.4b" against "0.2.5"
	/// gives 0=0, 2=2, then 4&lt;5, so the result is true. "0.2" against "0.2.5" runs out of parts
	/// while they are equal and gives false. int.Parse throws FormatException if a part still
	/// contains a non-digit.
	/// </summary>
	private bool VersionLessThan (string version) {
		if (string.IsNullOrEmpty(_gameVersion)) {
			return false;
		}
		
		string[] splitSaveVersion = _gameVersion.Split('.');
		string[] splitCurrentVersion = version.Split('.');
		for (int i = 0; i < splitSaveVersion.Length && i < splitCurrentVersion.Length; i++) {
			string savePart = Regex.Replace(splitSaveVersion[i], @"\D$", "");
			string currentPart = Regex.Replace(splitCurrentVersion[i], @"\D$", "");
			int saveInt = int.Parse(savePart);
			int currentInt = int.Parse(currentPart);
			if (saveInt < currentInt) {
				return true;
			}
			if (saveInt > currentInt) {
				return false;
			}
		}
		return false;
	}

	/// <summary>
	/// The derived seeds are recomputed so they match the new string.
	/// </summary>
	public void SetCustomSeed (string newSeed) {
		_currentRunSeed = newSeed;
		UpdateInitialSeeds();
	}

	/// <summary>
	/// MD5 yields 16 bytes, and each seed reads four bytes at offsets 0, 3 and 6, so neighbouring
	/// seeds share one byte. The same string always gives the same seeds on machines with the same
	/// byte order.
	/// </summary>
	public void UpdateInitialSeeds () {
        MD5 md5 = MD5.Create();

		byte[] data = md5.ComputeHash(Encoding.UTF8.GetBytes(_currentRunSeed));
		_presetsSeed = BitConverter.ToInt32(data, 0);
		_dropsSeed = BitConverter.ToInt32(data, 3);
		_skillsSeed = BitConverter.ToInt32(data, 6);
	}

	/// <summary>
	/// Recreates each listed collection that is null. _seenItems, the shown list, the reward queues
	/// and the corrupted offer are not recreated and can stay null.
	/// </summary>
	public void FillOutMissingData () {
		if (_completedIDs == null) {
			_completedIDs = new List<string>();
		}
		if (_promotedElites == null) {
			_promotedElites = new List<string>();
		}
		if (_activePresets == null) {
			_activePresets = new List<string>();
		}
		if (_openGates == null) {
			_openGates = new Dictionary<string, bool>();
		}
		if (_playerSaveData == null) {
			_playerSaveData = new S_CharacterSaveData();
		}
		if (_shopData == null) {
			_shopData = new Dictionary<string, S_ShopData>();
		}
		if (_uniquesSeen == null) {
			_uniquesSeen = new List<string>();
		}

		// update the shop data for this save:
		foreach(KeyValuePair<string, S_ShopData> pair in _shopData) {
			// This runs after _shopData is known to be non-null.
			pair.Value.FillOutMissingData();
		}
	}

	public void UpdateCurrentRegion (WorldRegions newRegion) {
		_currentRegion = newRegion;
	}

	/// <summary>
	/// The Contains check keeps each ID at most once, so one Remove call is enough to take it out.
	/// </summary>
	public void AddToCompleted (string id) {
		if (!_completedIDs.Contains(id)) {
			_completedIDs.Add(id);
		}
	}

	public void RemoveFromCompleted (string id) {
		if (_completedIDs.Contains(id)) {
			_completedIDs.Remove(id);
		}
	}

	public void AddToPromotedElites (string id) {
		if (!_promotedElites.Contains(id)) {
			_promotedElites.Add(id);
		}
	}

	public void RemoveFromPromotedElites (string id) {
		if (_promotedElites.Contains(id)) {
			_promotedElites.Remove(id);
		}
	}

	public void SaveGate (string gateName, bool isOpen) {
		if (_openGates.ContainsKey(gateName)) {
			_openGates[gateName] = isOpen;
		} else {
			_openGates.Add(gateName, isOpen);
		}
	}

	public bool IsCompleted (string id) {
		return _completedIDs.Contains(id);
	}

	public bool IsPromotedToElite (string id) {
		return _promotedElites.Contains(id);
	}

	public void SetPlayerPosition (Vector3 position) {
		_playerPosition = new SerializableVector3(position);
	}

	public bool GateStateSaved (string gateName) {
		return _openGates.ContainsKey(gateName);
	}

	/// <summary>
	/// Throws KeyNotFoundException for a gate that was never saved, so check GateStateSaved first.
	/// </summary>
	public bool GetGateState (string gateName) {
		return _openGates[gateName];
	}

	public void AddToActivePresets (string presetName) {
		if (!_activePresets.Contains(presetName)) {
			_activePresets.Add(presetName);
		}
	}

	public int GetKillLimit () {
		return _killLimit;
	}

	public void SetKillLimit (int limit) {
		_killLimit = limit;
	}

	public int GetCurrentKillLimit () {
		// Example: a limit of 10 with an IncreasedDarknessGain of 0.2 drops by 1.2 per kill, so
		// after two kills it holds 7.6 and this returns 8.
		return Mathf.RoundToInt(_currentKillLimit);
	}

	public void SetCurrentKillLimit (int limit) {
		_currentKillLimit = limit;
	}

	public void UpdateCurrentKillLimit (int newAmount) {
		// This only lowers the running limit; a larger newAmount changes nothing.
		_currentKillLimit = Math.Min(_currentKillLimit, newAmount);
	}

	public void IncrementKills () {
		_currentKills ++;
		// Requires S_Player_Character.instance to exist.
		_currentKillLimit -= 1 + S_Player_Character.instance.Stats.GetStatAmount(StatType.IncreasedDarknessGain);
	}

	public void IncrementDarknessEncounters () {
		_darknessEncounters ++;
	}

	public void DecrementDarknessEncounters () {
		_darknessEncounters --;
	}

	public int CurrentDarknessEncounters {
		get {
			return _darknessEncounters;
		}
	}

	public void SetRunTime (float time) {
		_runTime = time;
	}

	/// <summary>
	/// Overwrites the shared shown list and saves at once.
	/// </summary>
	public void SetSkillsShown (List<SkillType> skillsShown) {
		_skillsShownOnQuit = new List<int>();

		for (int i = 0; i < skillsShown.Count; i++) {
			_skillsShownOnQuit.Add((int)skillsShown[i]);
		}

		S_WorldManager.SaveWorld();
	}

	public void SetVerdalBonusesShown (List<VerdalSpirits> verdals) {
		_skillsShownOnQuit = new List<int>();

		for (int i = 0; i < verdals.Count; i++) {
			_skillsShownOnQuit.Add((int)verdals[i]);
		}

		S_WorldManager.SaveWorld();
	}

	public void ResetSkillsShown () {
		_skillsShownOnQuit = null;
		S_WorldManager.SaveWorld();
	}

	/// <summary>
	/// List.Remove drops only the first matching int and does not save.
	/// </summary>
	public void RemoveSkillFromShownList (SkillType skill) {
		if (_skillsShownOnQuit != null) {
			_skillsShownOnQuit.Remove((int)skill);
		}
	}

	public void RemoveVerdalFromShownList (VerdalSpirits spirit) {
		if (_skillsShownOnQuit != null) {
			_skillsShownOnQuit.Remove((int)spirit);
		}
	}

	/// <summary>
	/// Builds a new list on each call, which is empty when nothing is stored.
	/// </summary>
	public List<SkillType> LastShownSkills {
		get {
			List<SkillType> types = new List<SkillType>();

			if (_skillsShownOnQuit != null) {
				for (int i = 0; i < _skillsShownOnQuit.Count; i++) {
					types.Add((SkillType)_skillsShownOnQuit[i]);
				}
			}
			
			return types;
		}
	}

	public List<VerdalSpirits> LastShownVerdals {
		get {
			List<VerdalSpirits> types = new List<VerdalSpirits>();

			if (_skillsShownOnQuit != null) {
				for (int i = 0; i < _skillsShownOnQuit.Count; i++) {
					types.Add((VerdalSpirits)_skillsShownOnQuit[i]);
				}
			}
			
			return types;
		}
	}

	/// <summary>
	/// Stores the caller's lists by reference, so later changes to them reach the next save.
	/// </summary>
	public void SetRewards (List<IReward> skills, List<IReward> items) {
		_skillsRemainingOnQuit = skills;
		_itemsRemainingOnQuit = items;
		S_WorldManager.SaveWorld();
	}

	/// <summary>
	/// A call with no arguments stores an empty array, whereas ClearCorruptedItems stores null.
	/// </summary>
	public void SetCorruptedItems (params S_InventoryItem[] items) {
		_offeredCorruptedItems = items;
	}

	public S_InventoryItem[] OfferedCorruptedItems {
		get {
			return _offeredCorruptedItems;
		}
	}

	public void ClearCorruptedItems () {
		_offeredCorruptedItems = null;
	}

	public void PopulateOffer (string merchant, S_ShopData offer) {
		if (_shopData.ContainsKey(merchant)) {
			_shopData[merchant] = offer;
		} else {
			_shopData.Add(merchant, offer);
		}
	}

	public S_ShopData GetShopData (string merchant) {
		if (!_shopData.ContainsKey(merchant)) {
			return null;
		}
		return _shopData[merchant];
	}

	/// <summary>
	/// The total is clamped at zero, so 5 coins with AddCoin(-8) gives -3, which becomes 0. The
	/// event fires even when the amount does not change.
	/// </summary>
	public void AddCoin (int coinsToAdd) {
		_currentCoins += coinsToAdd;
		if (_currentCoins < 0) {
			_currentCoins = 0;
		}
		S_WorldManager.OnCoinAmountChanged.Invoke();
	}

	public void RemoveCoin (int coinsToRemove) {
		AddCoin(-coinsToRemove);
	}

	public void ResetCoins () {
		_currentCoins = 0;
		S_WorldManager.OnCoinAmountChanged.Invoke();
	}

	public int GetCoinAmount () {
		return _currentCoins;
	}

	public void UpdateItems () {
		// Replaces both fields with what S_ItemGenerator returns at this moment.
		_uniquesSeen = S_ItemGenerator.GetSeenUniques();
		_seenItems = S_ItemGenerator.GetSeenItems();
	}
	
	public List<string> AlreadySeenUniques {
		get {
			return _uniquesSeen;
		}
	}

	public Dictionary<InventorySlots, List<string>> AlreadySeenItems {
		get {
			return _seenItems;
		}
	}

	public List<IReward> LastSkillRewardQueue {
		get {
			return _skillsRemainingOnQuit;
		}
	}

	public List<IReward> LastItemsRewardQueue {
		get {
			return _itemsRemainingOnQuit;
		}
	}

	public Vector3 PlayerPosition {
		get {
			return _playerPosition.ToVector3();
		}
	}

	/// <summary>
	/// The getters return the stored lists themselves, so edits made through them skip the
	/// duplicate checks in the Add methods.
	/// </summary>
	public List<string> CompletedIDs {
		get {
			return _completedIDs;
		}
	}

	public List<string> PromotedElites {
		get {
			return _promotedElites;
		}
	}

	public List<string> ActivePresets {
		get {
			return _activePresets;
		}
	}

	public S_CharacterSaveData PlayerSaveData {
		get {
			return _playerSaveData;
		}
	}

	public int CurrentCoins {
		get {
			return _currentCoins;
		}
	}

	public float CameraRotation {
		get {
			return _cameraRotation;
		}
		set {
			_cameraRotation = value;
		}
	}

	public int CurrentBlendLayer {
		get {
			return _currentBlendLayer;
		}
		set {
			_currentBlendLayer = value;
		}
	}

	public int CurrentKills {
		get {
			return _currentKills;
		}
	}

	public float RunTime {
		get {
			return _runTime;
		}
	}

	public int PresetsSeed {
		get {
			return _presetsSeed;
		}
	}

	public int DropsSeed {
		get {
			return _dropsSeed;
		}
	}

	public int SkillsSeed {
		get {
			return _skillsSeed;
		}
	}

	public WorldRegions CurrentRegion {
		get {
			return _currentRegion;
		}
	}

}
