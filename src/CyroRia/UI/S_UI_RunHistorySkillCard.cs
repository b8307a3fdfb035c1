/*
 * Fills one skill row of a run-history entry from recorded skill data. It sets the icon, the
 * localized name, the level, the damage and the kill count. The level text, damage text and kill
 * text are optional: with no level text, the level appears as stacks on the icon.
 */
using I2.Loc;
using CyroRia.Skills;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyroRia.UI
{
    public class S_UI_RunHistorySkillCard : MonoBehaviour
    {
        [SerializeField]
        private S_UI_SkillIcon _icon;

        [SerializeField]
        private TextMeshProUGUI _skillName;
        [SerializeField]
        private TextMeshProUGUI _skillLevel;
        [SerializeField]
        private TextMeshProUGUI _skillDamage;
        [SerializeField]
        private TextMeshProUGUI _skillKills;

        [SerializeField]
        private Color normalSkillNameColor;
        [SerializeField]
        private Color upgradedSkillNameColor;

        public void Init( S_RunSkillData skill )
        {
            // Looks up the regular skill config first and falls back to the starting-skill config.
            // If neither exists, the card is left unchanged and an error is logged.
            SO_SkillConfig skillConfig = S_SkillsGenerator.GetConfigForSkill( skill.Type );

            if( skillConfig == null )
            {
                skillConfig = S_SkillsGenerator.GetStartingSkillConfig( skill.Type );
            }

            if( skillConfig == null )
            {
                Debug.LogError( $"Run History Skill Card - config for skill type: {skill.Type} is null." );
                return;
            }

            _icon.RegisterSkill( skillConfig );
            // Sets the cooldown to 1 and marks it ready, so the icon appears in its finished,
            // ready state.
            _icon.SetCooldown( 1f );
            _icon.SetCooldownReady( true );

            _skillName.text = LocalizationManager.GetTranslation( "SkillName_" + skill.Name );

            // A config whose name suffix is exactly "_Plus" gets the upgraded name colour.
            if( skillConfig.NameSuffix == "_Plus" )
            {
                _skillName.color = upgradedSkillNameColor;
            }
            else
            {
                _skillName.color = normalSkillNameColor;
            }
            
            bool displayLevel = true;
            
            // A skill whose maximum defined level is 1 has no levels to show, so its level is
            // hidden.
            if( skill.MaxDefinedLevel == 1 )
            {
                displayLevel = false;
            }

            if( _skillLevel != null )
            {
                _skillLevel.gameObject.SetActive( displayLevel );

                if( displayLevel )
                {
                    _skillLevel.text = string.Format( LocalizationManager.GetTranslation( "UI/SkillLevel" ), skill.Level );
                }
            }
            else
            {
                // int.Parse needs a numeric Level string; for example, "3" shows 3 stacks. A
                // hidden level passes 0 and skips the parse.
                _icon.SetStacks( displayLevel ? int.Parse( skill.Level ) : 0 );
            }
            
            if( _skillDamage != null )
            {
                _skillDamage.text = skill.Damage;
            }
            if( _skillKills != null )
            {
                _skillKills.text = skill.Kills;
            }
        }
    }
}
