/*
 * The end-of-run summary screen. On victory, Show records account progress and sets the victory
 * banner; on defeat, it sets the defeat banner. It then builds the run data, fills every field
 * through FillInfo, fades in and binds Confirm. Confirm leads to ContinueToMainMenu, which fades
 * out, unbinds input, raises OnEndRunClicked and tells the audio settings the game is returning to
 * the menu. A victory also updates the stored best time and sends an analytics event.
 */
using CyroRia.Characters;
using CyroRia.Inventory;
using CyroRia.PlayerInput;
using CyroRia.ProphecyCards;
using CyroRia.Skills;
using CyroRia.Stats;
using CyroRia.Audio;
using Steamworks;
using System;
using System.Collections.Generic;
using System.Linq;
using CyroRia.World;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyroRia.UI
{
    public class S_UI_RunCompletedScreen : MonoBehaviour
    {
        [SerializeField]
        private S_UI_FadeInOut _holder;

        [SerializeField]
        private Button _discordButton;

        [SerializeField]
        private TextMeshProUGUI _characterNameText;
        [SerializeField]
        private TextMeshProUGUI _characterClassText;
        [SerializeField]
        private TextMeshProUGUI _characterLevelText;
        [SerializeField]
        private TextMeshProUGUI _characterXPText;
        [SerializeField]
        private TextMeshProUGUI _characterCurrentLevelText;
        [SerializeField]
        private TextMeshProUGUI _characterNextLevelText;
        [SerializeField]
        private RectTransform   _xpBar;
        [SerializeField]
        private RectTransform   _xpBarFlare;
        [SerializeField]
        private TextMeshProUGUI _runTime;
        [SerializeField]
        private TextMeshProUGUI _bestTime;
        [SerializeField]
        private TextMeshProUGUI _enemiesSlain;
        [SerializeField]
        private TextMeshProUGUI _totalXP;
        [SerializeField]
        private TextMeshProUGUI _attemptNumber;

        [SerializeField]
        private S_UI_SkillIcon _attackIcon;

        [SerializeField]
        private S_UI_ListSkillCard[] _skillCards;

        [SerializeField]
        private TextMeshProUGUI _attackKillCount;
        [SerializeField]
        private TextMeshProUGUI _attackDamageDone;

        [SerializeField]
        private GameObject _victoryBanner;
        [SerializeField]
        private GameObject _defeatBanner;

        [SerializeField]
        private GameObject _victoryLabel;
        [SerializeField]
        private GameObject _defeatLabel;

        [HideInInspector]
        public UnityEngine.Events.UnityEvent OnEndRunClicked;

        public void Init()
        {
            OnEndRunClicked = new UnityEngine.Events.UnityEvent();
        }

        /// <summary>
        /// On victory, the account updates happen before the run data is generated, and input is
        /// bound only after the screen is filled.
        /// </summary>
        public void Show( bool victory )
        {
            _victoryBanner.SetActive( victory );
            _victoryLabel.SetActive( victory );
            _defeatBanner.SetActive( !victory );
            _defeatLabel.SetActive( !victory );

            if( victory )
            {
                S_AccountManager.AddConsequence( "FirstVictory" );
                S_AccountManager.IncreaseWinStreak();
                _discordButton.onClick.AddListener( () =>
                {
                    SteamFriends.ActivateGameOverlayToWebPage( "https://community.example/invite" );
                } );

                S_AccountManager.IncrementMaxRuinLevel();
            }

            S_RunData runData = S_GameFlow.RunDataManager.GenerateCurrentRunData( victory );

            FillInfo( runData );

            _holder.FadeIn();
            AddInput();

            _discordButton.onClick.AddListener( () =>
            {
                SteamFriends.ActivateGameOverlayToWebPage( "https://community.example/invite" );
            } );
        }

        public void ContinueToMainMenu()
        {
            // Input is removed before OnEndRunClicked fires, so a second Confirm can't run this
            // again while listeners handle the transition.
            _holder.FadeOut();
            RemoveInput();

            OnEndRunClicked.Invoke();
			S_FMOD_AudioSettings.instance.onReturnToMenu();
        }

        public void AddInput()
        {
            S_InputManager.SwitchContext( InputContext.IngamePopup );
            S_InputManager.IngamePopupContext.Confirm.performed += onConfirm;
        }

        public void RemoveInput()
        {
            S_InputManager.IngamePopupContext.Confirm.performed -= onConfirm;
        }

        private void onConfirm( UnityEngine.InputSystem.InputAction.CallbackContext context )
        {
            ContinueToMainMenu();
        }

        private void FillInfo( S_RunData runData )
        {
            var stats = S_Player_Character.instance.Stats as S_StatsController_Player;

            _characterNameText.text = runData.CharacterName;
            _characterClassText.text = runData.CharacterClass;
            _characterLevelText.text = "Level " + runData.CharacterLevel;
            _characterCurrentLevelText.text = runData.CharacterLevel;
            int currentLevel;
            // For example, a level of "7" shows "8". If the text isn't a number, the code appends
            // the character 1 to the string instead.
            _characterNextLevelText.text = int.TryParse( runData.CharacterLevel, out currentLevel ) ? ( currentLevel + 1 ).ToString() : runData.CharacterLevel + 1;
            _characterXPText.text = runData.CharacterXP + " / " + stats.GetRequiredXPToLevelUp().ToString() + " xp";
            // For example, 30 of 120 XP gives 0.25, so the bar is drawn at a quarter width and the
            // flare gets the inverse scale of 4. When the value is zero, the flare is hidden,
            // which also avoids dividing by zero.
            float xpNormalized = (float)stats.CurrentXP / (float)stats.GetRequiredXPToLevelUp();
            _xpBar.localScale = new Vector3( xpNormalized, 1f, 1f );

            if( xpNormalized > 0 )
            {
                _xpBarFlare.gameObject.SetActive( true );
                _xpBarFlare.localScale = new Vector3( 1f / xpNormalized, 1f, 1f );
            }
            else
            {
                _xpBarFlare.gameObject.SetActive( false );
            }

            _runTime.text = runData.RunTime;

            float bestTime = S_AccountManager.GetCurrentProfile().BestRunTime;

            if( runData.Victory )
            {
                // A stored best time below Epsilon counts as no record, so the first victory
                // always sets it. Otherwise only a faster victory replaces it. Defeats never
                // change it.
                if( bestTime < Mathf.Epsilon || S_WorldManager.RunTime < bestTime )
                {
                    S_AccountManager.SetBestTime( S_WorldManager.RunTime );
                    bestTime = S_WorldManager.RunTime;
                }
            }

            TimeSpan timespan = TimeSpan.FromSeconds( bestTime );
            // For example, 754.3 seconds shows as 12:34.30. The m specifier shows only minutes
            // within the hour, so hours are not displayed.
            var parsedTime = timespan.ToString( @"m\:ss\.ff" );

            _bestTime.text = parsedTime;
            _enemiesSlain.text = runData.EnemiesSlain;
            _totalXP.text = runData.TotalXP;
            _attemptNumber.text = runData.TotalCrossings;

            _attackIcon.SetSprite( S_ItemGenerator.GetItemSprite( runData.LastEquippedWeapon ) );
            _attackDamageDone.text = runData.AttackDamageDone;
            _attackKillCount.text = runData.AttackKillCount;

            // Dash skills are left out. Cards beyond the number of remaining skills are hidden,
            // and those shown are filled in order.
            List<S_SkillInstance> equippedSkills = new List<S_SkillInstance>( S_Player_Character.instance.Skills.ActiveSkills.Where( s => s.SkillType != SkillType.Dash ) );

            for( int i = 0; i < _skillCards.Length; i++ )
            {
                if( i < equippedSkills.Count )
                {
                    _skillCards[i].gameObject.SetActive( true );
                    _skillCards[i].Init( equippedSkills[i], null );
                }
                else
                {
                    _skillCards[i].gameObject.SetActive( false );
                }
            }

            if( runData.Victory )
            {
                ReportVictoryAnalytics();
            }
        }

        /// <summary>
        /// Reads skill slots 0 through 5, so SKillsInSlots must have at least six entries. IsDemo
        /// is always sent as false.
        /// </summary>
        private void ReportVictoryAnalytics()
        {
            var stats = S_Player_Character.instance.Stats as S_StatsController_Player;
            var skills = S_Player_Character.instance.Skills.SKillsInSlots;

            var victoryEvent = new Unity.Services.Analytics.CustomEvent( "Victory" )
            {
                { "CharacterClass",        S_AccountManager.GetCurrentProfile().SelectedCharacter.ToString() },
                { "CharacterLevel",        stats.Level },
                { "CompletedProphecies",   S_PropheciesManager.GetNumberOfCompletedProphecies() },
                { "Crossing",              (int)S_AccountManager.TotalCrossings },
                { "IsDemo",                false },
                { "RunDuration",           S_WorldManager.RunTime },
                { "SkillInSlot1",          skills[0] },
				{ "SkillInSlot2",          skills[1] },
				{ "SkillInSlot3",          skills[2] },
				{ "SkillInSlot4",          skills[3] },
				{ "SkillInSlot5",          skills[4] },
				{ "SkillInSlot6",          skills[5] },
				{ "StrayStarsNumber",		S_AccountManager.GetCountAllocatedStarsForCharacter() },
            };

            S_GameFlow.ReportEvent( victoryEvent );
        }
    }
}
