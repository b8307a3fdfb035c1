/*
 * Runs the character selection screen of the main menu. Init hides the models and proficiency
 * icons and hooks up device changes. EnterState initialises the character models once, shows
 * buttons only for unlocked characters, selects the saved character and subscribes the menu input
 * actions; LeaveState unsubscribes them. SelectCharacter and SelectRandomCharacter fill the shared
 * display (model, localized texts, stats, starting skill, proficiencies) and rebuild
 * _availableButtons. SelectClosestButton walks that list for directional gamepad navigation, and
 * FixedUpdate turns the character holder from a gamepad axis or a mouse drag.
 */
using I2.Loc;
using CyroRia.Audio;
using CyroRia.Compendium;
using CyroRia.PlayerInput;
using CyroRia.Skills;
using CyroRia.Stats;
using CyroRia.UI;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace CyroRia.MainMenu
{
    public class S_MM_CharacterSelection : MonoBehaviour, IMMState
    {
        [SerializeField] private S_UI_FadeInOut _holder;

        /// <summary>
        /// Character buttons, character models and character stats are read with the same index, so
        /// entry i of each array must describe the same character, and index i maps to
        /// PlayerCharacter value i + 1.
        /// </summary>
        [SerializeField] private S_MM_Button[] _characterButtons;
        [SerializeField] private S_MM_Character[] _characters;
        [SerializeField] private SO_CharacterStats[] _characterStats;
        [SerializeField] private Transform _charactersHolder;
        /// <summary>
        /// Multipliers applied to the horizontal mouse delta and to the gamepad rotate axis before
        /// they are used as degrees of rotation in RotateCharacters.
        /// </summary>
        [SerializeField] private float _mouseSensitivity = 100f;
        [SerializeField] private float _controllerSensitivity = 300f;
        /// <summary>
        /// While this object is inactive in the hierarchy, FixedUpdate skips all rotation input.
        /// </summary>
        [SerializeField] private GameObject selectionVC;

        [SerializeField] private Localize characterNameLoc;
        [SerializeField] private Localize characterClassLoc;
        [SerializeField] private TextMeshProUGUI characterBackstory1;
        [SerializeField] private TextMeshProUGUI characterBackstory2;
        [SerializeField] private TextMeshProUGUI characterBackstory3;

        [SerializeField] private S_UI_BaseStatDisplay _strengthValue;
        [SerializeField] private S_UI_BaseStatDisplay _dexterityValue;
        [SerializeField] private S_UI_BaseStatDisplay _intelligenceValue;
        [SerializeField] private S_UI_BaseStatDisplay _vitalityValue;

        [SerializeField] private RectTransform _statsHolder;
        [SerializeField] private GameObject _statsPrefabs;

        [SerializeField] private S_UI_SkillIcon _startingSkillIcon;
        [SerializeField] private S_MM_Button _startingSkillButton;

        [SerializeField]
        [Space]
        private S_MM_Button _randomCharacterButton;
        [SerializeField] private S_MM_Character _randomCharacter;

        /// <summary>
        /// Shown only for the armor, weapon and off-hand types the selected character has a
        /// proficiency in; hovering any of them shows _proficiencyHolder.
        /// </summary>
        [SerializeField] private S_MM_ProficiencyIcon[] _proficiencyIcons;
        [SerializeField] private GameObject _proficiencyHolder;

        [SerializeField] private S_UI_FadeInOut _characterStatsHolder;

        [SerializeField] private S_UI_DetailedSkillDescription _hoveredSkill;

        [SerializeField]
        [Space]
        private Button _startGame;
        [SerializeField] private Button _return;

        [SerializeField]
        [Header("Controls")]
        private GameObject _gamepadControlsHolder;

        public UnityEvent OnFinished;

        private S_GameFlow gameFlow;
        private int _selectedCharacterIndex;
        /// <summary>
        /// Filled in EnterState with the array indexes of unlocked characters; its count decides
        /// whether the random button is offered.
        /// </summary>
        private List<int> _availableCharacterIndexes;

        private bool _initialized;

        /// <summary>
        /// The navigation set that SelectClosestButton searches, rebuilt by RefreshActiveButtons
        /// whenever the selection or the details mode changes.
        /// </summary>
        private List<S_MM_Button> _availableButtons;

        public S_MM_Manager.State ScreenState() => S_MM_Manager.State.CharacterSelection;

        /// <summary>
        /// The characters stay hidden here; EnterState runs their own Init the first time the
        /// screen is entered.
        /// </summary>
        public void Init()
        {
            _proficiencyHolder.SetActive(false);
            gameFlow = S_GameFlow.GetOrCreate();

            for (int i = 0; i < _characters.Length; i++)
            {
                _characters[i].gameObject.SetActive(false);
            }

            _randomCharacter.gameObject.SetActive(false);

            foreach (S_MM_ProficiencyIcon proficiencyIcon in _proficiencyIcons)
            {
                proficiencyIcon.gameObject.SetActive(false);
                proficiencyIcon.OnHovered.AddListener(() => _proficiencyHolder.SetActive(true));
                proficiencyIcon.OnLostFocus.AddListener(() => _proficiencyHolder.SetActive(false));
            }

            // UpdateUI is called once directly so the gamepad hints match the device already in
            // use before any change event arrives.
            S_InputManager.OnDeviceChanged.AddListener(UpdateUI);
            UpdateUI(S_InputManager.CurrentDevice);
        }

        private void OnDestroy()
        {
            S_InputManager.OnDeviceChanged.RemoveListener(UpdateUI);
        }

        public void EnterState()
        {
            if (!_initialized)
            {
                _initialized = true;

                // Each model is switched on just long enough to run its Init and is then hidden
                // again, so none is visible until SelectCharacter fades one in.
                for (int i = 0; i < _characters.Length; i++)
                {
                    _characters[i].gameObject.SetActive(true);
                    _characters[i].Init();
                    _characters[i].gameObject.SetActive(false);
                }

                _randomCharacter.gameObject.SetActive(true);
                _randomCharacter.Init();
                _randomCharacter.gameObject.SetActive(false);
            }

            selectionVC.SetActive(true);

            _holder.FadeIn();

            _availableCharacterIndexes = new List<int>();

            for (int i = 0; i < _characterButtons.Length; i++)
            {
                // Button i stands for PlayerCharacter i + 1, so a button is hidden whenever its
                // character is not unlocked for the account.
                bool unlocked = S_AccountManager.CharacterUnlocked((PlayerCharacter)(i + 1));

                _characterButtons[i].gameObject.SetActive(unlocked);

                if (unlocked)
                {
                    _availableCharacterIndexes.Add(i);
                }
            }

            PlayerCharacter character = S_AccountManager.GetCurrentProfile().SelectedCharacter;

            // Reset before SelectCharacter runs, because RefreshActiveButtons inside it reads this
            // flag to choose between the character list and the details list.
            _viewingDetails = false;

            // The random button only appears with at least three unlocked characters; it is set
            // before SelectCharacter so that RefreshActiveButtons sees its final visibility.
            if (_availableCharacterIndexes.Count >= 3)
            {
                _randomCharacterButton.gameObject.SetActive(true);
            }
            else if (_availableCharacterIndexes.Count < 3)
            {
                _randomCharacterButton.gameObject.SetActive(false);
            }

            // A saved choice of Random opens on the first character button rather than on the
            // random entry.
            if (character == PlayerCharacter.Random)
            {
                SelectCharacter(0);
                _currentlySellectedButton = _characterButtons[0];
            }
            else
            {
                // Turns the saved enum value back into an array index, for example PlayerCharacter
                // value 3 selects index 2.
                SelectCharacter((int)S_AccountManager.GetCurrentProfile().SelectedCharacter - 1);
                _currentlySellectedButton = _characterButtons[_selectedCharacterIndex];
            }

            AddInput();
        }

        /// <summary>
        /// Reuses one list and refills it from scratch: in character mode with the visible
        /// character buttons followed by the random button, in details mode with the visible
        /// proficiency icons followed by the starting skill button.
        /// </summary>
        private void RefreshActiveButtons()
        {
            if (_availableButtons == null)
            {
                _availableButtons = new List<S_MM_Button>();
            }
            else
            {
                _availableButtons.Clear();
            }

            if (!_viewingDetails)
            {
                for (int i = 0; i < _characterButtons.Length; i++)
                {
                    if (_characterButtons[i].gameObject.activeSelf)
                    {
                        _availableButtons.Add(_characterButtons[i]);
                    }
                }

                if (_randomCharacterButton.gameObject.activeSelf)
                {
                    _availableButtons.Add(_randomCharacterButton);
                }
            }
            else
            {
                for (int i = 0; i < _proficiencyIcons.Length; i++)
                {
                    if (_proficiencyIcons[i].gameObject.activeSelf)
                    {
                        _availableButtons.Add(_proficiencyIcons[i]);
                    }
                }

                // The starting skill button is always added, so the details list is never empty
                // and onDetails can safely take its first entry.
                _availableButtons.Add(_startingSkillButton);
            }
        }

        /// <summary>
        /// Each handler added here is removed in RemoveInput, which LeaveState calls, so the screen
        /// only reacts to menu input while it is the active state.
        /// </summary>
        private void AddInput()
        {
            S_InputManager.MainMenuContext.Confirm.performed += onConfirm;
            S_InputManager.MainMenuContext.Return.performed += onReturn;
            S_InputManager.MainMenuContext.Toggle.performed += onDetails;

            S_InputManager.MainMenuContext.RightButton.performed += ButtonRight;
            S_InputManager.MainMenuContext.LeftButton.performed += ButtonLeft;
            S_InputManager.MainMenuContext.UpButton.performed += ButtonUp;
            S_InputManager.MainMenuContext.DownButton.performed += ButtonDown;
        }

        private void RemoveInput()
        {
            S_InputManager.MainMenuContext.Confirm.performed -= onConfirm;
            S_InputManager.MainMenuContext.Return.performed -= onReturn;
            S_InputManager.MainMenuContext.Toggle.performed -= onDetails;

            S_InputManager.MainMenuContext.RightButton.performed -= ButtonRight;
            S_InputManager.MainMenuContext.LeftButton.performed -= ButtonLeft;
            S_InputManager.MainMenuContext.UpButton.performed -= ButtonUp;
            S_InputManager.MainMenuContext.DownButton.performed -= ButtonDown;
        }

        /// <summary>
        /// True while gamepad navigation moves between the proficiency icons and the starting skill
        /// instead of between the character buttons.
        /// </summary>
        private bool _viewingDetails;

        /// <summary>
        /// The toggle does nothing on keyboard; on other devices it switches navigation sets,
        /// focusing the first entry of the details list or going back to the button of the current
        /// character index.
        /// </summary>
        private void onDetails(InputAction.CallbackContext context)
        {
            if (S_InputManager.CurrentDevice == Device.Keyboard)
            {
                return;
            }

            _viewingDetails = !_viewingDetails;

            if (_currentlySellectedButton != null)
            {
                _currentlySellectedButton.Deselect();
            }

            RefreshActiveButtons();

            if (_viewingDetails)
            {
                _currentlySellectedButton = _availableButtons[0];
            }
            else
            {
                _currentlySellectedButton = _characterButtons[_selectedCharacterIndex];
            }

            _currentlySellectedButton.Select();
        }

        private void onReturn(InputAction.CallbackContext context)
        {
            _return.onClick.Invoke();
        }

        private void onConfirm(InputAction.CallbackContext context)
        {
            _startGame.onClick.Invoke();
        }

        private void ButtonDown(InputAction.CallbackContext context)
        {
            SelectClosestButton(Vector2.down);
        }

        private void ButtonUp(InputAction.CallbackContext context)
        {
            SelectClosestButton(Vector2.up);
        }

        private void ButtonLeft(InputAction.CallbackContext context)
        {
            SelectClosestButton(Vector2.left);
        }

        private void ButtonRight(InputAction.CallbackContext context)
        {
            SelectClosestButton(Vector2.right);
        }

        private S_MM_Button _currentlySellectedButton;

        /// <summary>
        /// Picks the next button in the given direction from the current selection, or from the
        /// first list entry when nothing is selected yet.
        /// </summary>
        private void SelectClosestButton(Vector2 direction)
        {
            if (!gameObject.activeSelf) { return; }
            if (_availableButtons == null || _availableButtons.Count == 0) { return; }

            Vector3 position = _availableButtons[0].Transform.position;

            if (_currentlySellectedButton != null)
            {
                position = _currentlySellectedButton.Transform.position;
            }

            S_MM_Button closestButton = null;
            float closestDistance = Mathf.Infinity;

            for (int i = 0; i < _availableButtons.Count; i++)
            {
                if (_availableButtons == null)
                {
                    _availableButtons.RemoveAt(i);
                    i--;
                }
            }

            foreach (S_MM_Button button in _availableButtons)
            {
                // Entries that compare equal to null, the current button and inactive buttons are
                // never candidates.
                if (button.Equals(null)) { continue; }
                if (_currentlySellectedButton == button) { continue; }

                if (button.IsActive == false) { continue; }

                Vector3 buttonPosition = button.Transform.position;
                Vector3 directionToButton = buttonPosition - position;

                // A dot product below 0.5 means the button lies more than 60 degrees away from the
                // pressed direction, so it is ignored.
                float dot = Vector3.Dot(directionToButton.normalized, direction);

                if (dot < 0.5f) { continue; }

                // Dividing the distance by the squared dot favours buttons straight ahead: a
                // button 100 units away at 0 degrees scores 100, while one 100 units away at 60
                // degrees scores 100 / 0.25 = 400.
                dot *= dot;

                float distance = directionToButton.magnitude / dot;

                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closestButton = button;
                }
            }

            // When no button lies within the direction cone, the selection stays where it is.
            if (closestButton != null)
            {
                if (_currentlySellectedButton != null)
                {
                    _currentlySellectedButton.Deselect();
                }
                else
                {
                    _currentlySellectedButton = _availableButtons[0];
                    _currentlySellectedButton.Deselect();
                }

                closestButton.Select();
                _currentlySellectedButton = closestButton;

                if (S_InputManager.CurrentDevice == Device.GamePad)
                {
                    _currentlySellectedButton.ShowControllerInput();
                }

                // Moving onto a character button or the random button selects that character at
                // once; in details mode only the highlight moves.
                if (_characterButtons.Contains(_currentlySellectedButton))
                {
                    SelectCharacter(_characterButtons.IndexOf(_currentlySellectedButton));
                }
                else if (_currentlySellectedButton == _randomCharacterButton)
                {
                    SelectRandomCharacter();
                }
            }
        }

        /// <summary>
        /// The holder is faded out only if it is still visible, since StartGame may already have
        /// started its fade.
        /// </summary>
        public void LeaveState()
        {
            RemoveInput();

            selectionVC.SetActive(false);

            if (_holder.Visible)
            {
                _holder.FadeOut();
            }
        }

        /// <summary>
        /// Fades out whichever models are still shown before leaving the state and playing the
        /// button sound.
        /// </summary>
        public void Back()
        {
            for (int i = 0; i < _characters.Length; i++)
            {
                if (_characters[i].gameObject.activeSelf)
                {
                    _characters[i].FadeOut();
                }
            }

            if (_randomCharacter.gameObject.activeSelf)
            {
                _randomCharacter.FadeOut();
            }

            LeaveState();

            if (S_FMOD_MM_AudioManager.instance != null) { S_FMOD_MM_AudioManager.instance.PlayButtonNormal(); }
        }

        /// <summary>
        /// Shows the gamepad control hints only when S_InputManager.CurrentDevice is the gamepad.
        /// </summary>
        public void UpdateUI(Device currentDevice)
        {
            _gamepadControlsHolder.SetActive(S_InputManager.CurrentDevice == Device.GamePad);
        }

        /// <summary>
        /// The actual character is chosen here and passed to the game flow, but the screen shows
        /// the generic random model and texts and hides the stats panel, so the pick is not
        /// revealed.
        /// </summary>
        public void SelectRandomCharacter()
        {
            List<PlayerCharacter> unlockedCharacters = new List<PlayerCharacter>();

            // Every PlayerCharacter value except Random is a candidate if the account has unlocked
            // it.
            foreach (PlayerCharacter character in Enum.GetValues(typeof(PlayerCharacter)))
            {
                if (character == PlayerCharacter.Random) { continue; }

                if (S_AccountManager.CharacterUnlocked(character))
                {
                    unlockedCharacters.Add(character);
                }
            }

            PlayerCharacter selectedCharacter = unlockedCharacters.GetRandomItem();

            // Resetting the index to 0 means that leaving details mode afterwards focuses the
            // first character button.
            _selectedCharacterIndex = 0;

            for (int i = 0; i < _characterButtons.Length; i++)
            {
                _characterButtons[i].Deselect();
                // The third child of every button is switched off here and switched on only for
                // the chosen button.
                _characterButtons[i].transform.GetChild(2).gameObject.SetActive(false);
            }

            for (int i = 0; i < _characters.Length; i++)
            {
                if (_characters[i].gameObject.activeSelf)
                {
                    _characters[i].FadeOut();
                }
            }

            _randomCharacterButton.Select();
            _randomCharacterButton.transform.GetChild(2).gameObject.SetActive(true);

            _randomCharacter.gameObject.SetActive(true);
            _randomCharacter.FadeIn();

            gameFlow.SetActiveCharacter(selectedCharacter);

            characterNameLoc.SetTerm("Characters/Name_Random");
            characterClassLoc.SetTerm("Characters/Class_Random");

            characterBackstory1.text = "Random/RandomCharacterDescription".GetTranslation();

            characterBackstory1.gameObject.SetActive(true);
            characterBackstory2.gameObject.SetActive(false);
            characterBackstory3.gameObject.SetActive(false);

            _characterStatsHolder.FadeOut();

            RefreshActiveButtons();
        }

        /// <summary>
        /// The character argument is an array index and must be valid for _characterButtons,
        /// _characters and _characterStats; the enum value passed to the game flow is index + 1.
        /// </summary>
        public void SelectCharacter(int character)
        {
            _selectedCharacterIndex = character;

            for (int i = 0; i < _characterButtons.Length; i++)
            {
                _characterButtons[i].Deselect();
                _characterButtons[i].transform.GetChild(2).gameObject.SetActive(false);
            }

            for (int i = 0; i < _characters.Length; i++)
            {
                if (_characters[i].gameObject.activeSelf)
                {
                    _characters[i].FadeOut();
                }
            }

            _characterButtons[character].Select();
            _characterButtons[character].transform.GetChild(2).gameObject.SetActive(true);

            _characters[character].gameObject.SetActive(true);
            _characters[character].FadeIn();

            if (_randomCharacter.gameObject.activeSelf) { _randomCharacter.FadeOut(); }

            SO_CompendiumConfig_Character config = _characters[character].GetComponent<Characters.S_Player_Character>().CompendiumConfig;
            int currentProgress = S_AccountManager.GetCompendiumEntryProgress(config.Name);

            // For example, index 0 becomes PlayerCharacter value 1, whose name also forms the
            // localization terms below.
            PlayerCharacter playerCharacter = (PlayerCharacter)(character + 1);

            gameFlow.SetActiveCharacter(playerCharacter);

            characterNameLoc.SetTerm("Characters/Name_" + playerCharacter.ToString());
            characterClassLoc.SetTerm("Characters/Class_" + playerCharacter.ToString());

            // The compendium config needs at least three description entries; the first is always
            // shown, and the second and third appear once the compendium progress reaches their
            // thresholds.
            characterBackstory1.text = config.Description[0].Description.GetTranslation();
            characterBackstory2.text = config.Description[1].Description.GetTranslation();
            characterBackstory3.text = config.Description[2].Description.GetTranslation();

            _randomCharacterButton.Deselect();
            _randomCharacterButton.transform.GetChild(2).gameObject.SetActive(false);

            _characterStatsHolder.FadeIn();

            characterBackstory1.gameObject.SetActive(true);
            characterBackstory2.gameObject.SetActive(currentProgress >= config.Description[1].Threshold);
            characterBackstory3.gameObject.SetActive(currentProgress >= config.Description[2].Threshold);

            SO_CharacterStats s = _characterStats[character];

            // BaseStats and BaseStatsPerLevel are read by position, with entries 0 to 3 feeding
            // strength, dexterity, intelligence and the vitality display, which uses
            // BaseStatType.Stamina; base amounts are rounded to whole numbers.
            _strengthValue.Initialize(BaseStatType.Strength, Mathf.RoundToInt(s.BaseStats[0].Amount), s.BaseStatsPerLevel[0].Amount);
            _dexterityValue.Initialize(BaseStatType.Dexterity, Mathf.RoundToInt(s.BaseStats[1].Amount), s.BaseStatsPerLevel[1].Amount);
            _intelligenceValue.Initialize(BaseStatType.Intelligence, Mathf.RoundToInt(s.BaseStats[2].Amount), s.BaseStatsPerLevel[2].Amount);
            _vitalityValue.Initialize(BaseStatType.Stamina, Mathf.RoundToInt(s.BaseStats[3].Amount), s.BaseStatsPerLevel[3].Amount);

            _statsHolder.Clear();

            S_InputManager.SetDualShockLightBarColor(s.PlayerColor);

            // One row is instantiated under _statsHolder for each starting stat, after the holder
            // is cleared, and a hover sound is played for each row created.
            for (int i = 0; i < _characterStats[character].StartingStats.Length; i++)
            {
                S_Stat baseStat = _characterStats[character].StartingStats[i];

                // Amounts whose magnitude is under 0.01 count as zero and get no row.
                if (Mathf.Abs(baseStat.Amount) < 0.01f) { continue; }

                GameObject statsInstance = Instantiate(_statsPrefabs, _statsHolder);

                if (S_FMOD_MM_AudioManager.instance != null) { S_FMOD_MM_AudioManager.instance.PlayHover(); }

                statsInstance.GetComponent<TextMeshProUGUI>().text = baseStat.GetStatName(0);

                TextMeshProUGUI valueText = statsInstance.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
                valueText.text = baseStat.GetNumericalDisplay();

                // A plus sign is added in front unless the text already has one, so a display of
                // "5" becomes "+5".
                if (!valueText.text.Contains('+')) { valueText.text = "+" + valueText.text; }
            }

            // Only the first starting skill of the model is shown, both as the icon and as the
            // detailed description.
            SO_SkillConfig startingSkill = _characters[character].StartingSkills[0];

            S_SkillInstance startingSkillInstance = S_SkillsGenerator.CreateSkillInstance(null, startingSkill, 1);

            _startingSkillIcon.RegisterSkill(startingSkill);
            _hoveredSkill.Init(startingSkillInstance);

            foreach (S_MM_ProficiencyIcon proficiencyIcon in _proficiencyIcons)
            {
                proficiencyIcon.gameObject.SetActive(false);
            }

            // Every icon is hidden first, then each armor, weapon and off-hand proficiency shows
            // the icons of its type; an icon matched by several entries keeps the last proficiency
            // set.
            foreach (S_ProficiencyArmor armorProficiency in _characterStats[character].ArmorProficiencies)
            {
                for (int i = 0; i < _proficiencyIcons.Length; i++)
                {
                    if (_proficiencyIcons[i].ArmorType == armorProficiency.ArmorType)
                    {
                        _proficiencyIcons[i].gameObject.SetActive(true);
                        _proficiencyIcons[i].SetProficiency(armorProficiency.Proficiency);
                    }
                }
            }

            foreach (S_ProficiencyWeapon weaponProficiency in _characterStats[character].WeaponProficiencies)
            {
                for (int i = 0; i < _proficiencyIcons.Length; i++)
                {
                    if (_proficiencyIcons[i].WeaponType == weaponProficiency.WeaponType)
                    {
                        _proficiencyIcons[i].gameObject.SetActive(true);
                        _proficiencyIcons[i].SetProficiency(weaponProficiency.Proficiency);
                    }
                }
            }

            foreach (S_ProficiencyOffHand offHandProficiency in _characterStats[character].OffHandProficiencies)
            {
                for (int i = 0; i < _proficiencyIcons.Length; i++)
                {
                    if (_proficiencyIcons[i].HoldableType == offHandProficiency.HoldableType)
                    {
                        _proficiencyIcons[i].gameObject.SetActive(true);
                        _proficiencyIcons[i].SetProficiency(offHandProficiency.Proficiency);
                    }
                }
            }

            // Rebuilt last so that the navigation list sees the proficiency icons just shown or
            // hidden.
            RefreshActiveButtons();
        }

        /// <summary>
        /// Rotation runs from FixedUpdate and uses the gamepad axis when the current device is the
        /// gamepad, otherwise the mouse drag.
        /// </summary>
        private void FixedUpdate()
        {
            if (!selectionVC.activeInHierarchy) { return; }

            if (S_InputManager.CurrentDevice == Device.GamePad)
            {
                HandleControllerInput();
            }
            else
            {
                HandleMouseInput();
            }
        }

        public void HandleControllerInput()
        {
            float input = S_InputManager.MainMenuContext.RotateCharacter.ReadValue<float>();
            RotateCharacters(input * _controllerSensitivity);
        }

        public void HandleMouseInput()
        {
            if (_isDragging)
            {
                // The mouse only turns the characters between OnPointerDown and OnPointerUp.
                float input = Input.mousePositionDelta.x;
                RotateCharacters(input * _mouseSensitivity);
            }
        }

        private bool _isDragging;

        public void OnPointerDown()
        {
            _isDragging = true;
        }

        public void OnPointerUp()
        {
            _isDragging = false;
        }

        /// <summary>
        /// The input is negated and applied as degrees around the world up axis, so a mouse delta
        /// of 0.5 at sensitivity 100 turns the holder by -50 degrees.
        /// </summary>
        private void RotateCharacters(float input)
        {
            float rotation = -input;
            _charactersHolder.Rotate(Vector3.up, rotation, Space.World);
        }

        /// <summary>
        /// Only plays the hover sound.
        /// </summary>
        public void ShowHoveredSkillDescription()
        {
            if (S_FMOD_MM_AudioManager.instance != null) { S_FMOD_MM_AudioManager.instance.PlayHover(); }
        }

        public UnityEvent OnStateFinished() => OnFinished;

        /// <summary>
        /// Fades out the screen and plays the transition and large button sounds.
        /// </summary>
        public void StartGame()
        {
            _holder.FadeOut();

            if (S_FMOD_MM_AudioManager.instance != null) { S_FMOD_MM_AudioManager.instance.SceneTransition(); }
            if (S_FMOD_MM_AudioManager.instance != null) { S_FMOD_MM_AudioManager.instance.PlayButtonLarge(); }
        }
    }
}
