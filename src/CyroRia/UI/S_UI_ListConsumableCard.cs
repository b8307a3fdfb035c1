/*
 * Shows a card that sums up the effects of a list of inventory consumables, with one text line per
 * stat type. It also remembers which stat types it lists, so callers can ask whether the card
 * touches a given stat. Init rebuilds the card from scratch: it destroys earlier lines, merges
 * amounts per type, then spawns a localized line for each merged entry. Select and Deselect only
 * toggle the highlight object.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace CyroRia.UI
{
    public class S_UI_ListConsumableCard : MonoBehaviour, ISelectable
    {
        [SerializeField] private GameObject _effectLinePrefab = null;
        [SerializeField] private RectTransform _effectsHolder = null;

        [SerializeField] private GameObject _selectedHighlight = null;

        /// <summary>
        /// Lines spawned by the last non-empty Init, kept so the next Init can destroy them before
        /// spawning new ones.
        /// </summary>
        private List<GameObject> _effectLines;

        /// <summary>
        /// Filled by Init with one entry per spawned line. Both lists are null until the first Init
        /// with at least one consumable, which is why both Contributes methods check for null and
        /// return false.
        /// </summary>
        private List<BaseStatType> _contributingToBaseStats;
        private List<StatType> _contributingToStats;

        public bool ContributesToBaseStat(BaseStatType baseStat)
        {
            if (_contributingToBaseStats != null)
            {
                return _contributingToBaseStats.Contains(baseStat);
            }
            return false;
        }

        public bool ContributesToStat(StatType stat)
        {
            if (_contributingToStats != null)
            {
                return _contributingToStats.Contains(stat);
            }
            return false;
        }

        public void Init(List<CyroRia.Inventory.S_InventoryItem> consumables)
        {
            // A null or empty list hides the card and returns before the lists and lines are
            // touched, so the previous content stays in place while hidden.
            if (consumables == null || consumables.Count == 0)
            {
                this.gameObject.SetActive(false);
                return;
            }
            else
            {
                this.gameObject.SetActive(true);
            }

            _contributingToBaseStats = new List<BaseStatType>();
            _contributingToStats = new List<StatType>();

            if (_effectLines == null)
            {
                _effectLines = new List<GameObject>();
            }
            // Unity defers Destroy until the end of the frame, but the objects are dropped from
            // the list right away so a later Init cannot destroy them again.
            foreach (var l in _effectLines)
            {
                Destroy(l);
            }
            _effectLines.Clear();

            List<CyroRia.Stats.S_Stat> stats = new List<CyroRia.Stats.S_Stat>();
            List<CyroRia.Stats.S_BaseStat> baseStats = new List<CyroRia.Stats.S_BaseStat>();

            // Only the first element of each item's BaseAttributes and BaseStats arrays is read,
            // and entries of equal type are merged by summing amounts. Example: two items whose
            // first base attribute has the same type with amounts 3 and 2 give one entry of 5,
            // shown as a single line.
            foreach (var c in consumables)
            {
                if (c.BaseAttributes.Length != 0)
                {
                    if (baseStats.ContainsType(c.BaseAttributes[0].Type))
                    {
                        var bs = baseStats.GetByType(c.BaseAttributes[0].Type);
                        bs.Amount += c.BaseAttributes[0].Amount;
                    }
                    else
                    {
                        baseStats.Add(c.BaseAttributes[0].Clone());
                    }
                }

                if (c.BaseStats.Length != 0)
                {
                    if (stats.ContainsType(c.BaseStats[0].Type))
                    {
                        var s = stats.GetByType(c.BaseStats[0].Type);
                        s.Amount += c.BaseStats[0].Amount;
                    }
                    else
                    {
                        stats.Add(c.BaseStats[0].Clone());
                    }
                }
            }
            // Base stat lines are spawned before stat lines, so they sit above them in the holder.
            // The translation for the key StatDescription_ plus the enum name serves as a format
            // string, with the summed amount as its only argument.
            foreach (var bStat in baseStats)
            {
                var l = Instantiate(_effectLinePrefab, _effectsHolder);
                _effectLines.Add(l);
                var label = l.GetComponent<TextMeshProUGUI>();
                string typeName = bStat.Type.ToString();
                string amount = bStat.Amount.ToString();
                label.text = string.Format(("StatDescription_" + typeName).GetTranslation(), amount);
                _contributingToBaseStats.Add(bStat.Type);
            }
            foreach (var stat in stats)
            {
                var l = Instantiate(_effectLinePrefab, _effectsHolder);
                _effectLines.Add(l);
                var label = l.GetComponent<TextMeshProUGUI>();
                string typeName = stat.Type.ToString();
                string amount = stat.Amount.ToString();
                label.text = string.Format(("StatDescription_" + typeName).GetTranslation(), amount);
                _contributingToStats.Add(stat.Type);
            }
        }

        public void Select()
        {
            if (_selectedHighlight != null)
            {
                _selectedHighlight.SetActive(true);
            }
        }

        public void Deselect()
        {
            if (_selectedHighlight != null)
            {
                _selectedHighlight.SetActive(false);
            }
        }

        public RectTransform Transform
        {
            get { return this.transform as RectTransform; }
        }
    }
}
