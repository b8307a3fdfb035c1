/*
 * Keeps a static handle to one scene instance that owns the perk list and a perk-change event.
 * Init must run first: until it sets the instance and creates the event, every static member
 * throws on null.
 */
using I2.Loc;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace CyroRia.Stars
{
	public class S_StarsManager : MonoBehaviour
	{
		static S_StarsManager instance;

		[SerializeField] private SO_Star_Perk[] _perks;
		private UnityEvent<List<int>> _onPerksChanged;

		public static UnityEvent<List<int>> OnPerksChanged
        {
			get
            {
				return instance._onPerksChanged;
            }
        }

		public void Init()
        {
			instance = this;

			_onPerksChanged = new UnityEvent<List<int>>();
        }

		/// <summary>
		/// Linear search by PerkID; the first match wins, and null means no perk has that ID.
		/// </summary>
		public static SO_Star_Perk GetPerkWithID(int perkID)
        {
			for(int i = 0; i < instance._perks.Length; i++)
            {
				if(instance._perks[i].PerkID == perkID)
                {
					return instance._perks[i];
                }
            }

			return null;
        }

		public static void PerksChanged(List<int> changedPerks)
        {
			instance._onPerksChanged.Invoke(changedPerks);
        }
	}
}
