/*
 * Static extension and helper methods for a Unity game. They cover hierarchy and transform
 * handling, rich-text and number formatting for UI, random picks and shuffles, lookups in stat,
 * buff, damage and skill lists, arithmetic on damage arrays, navmesh path checks, 2D line
 * intersection, time strings and projecting the cursor onto a ground plane. The methods do not
 * call each other except for a few formatting and cloning wrappers, and they share no mutable
 * state beyond two string constants. Every random helper draws from UnityEngine.Random's global
 * generator, so its results follow that generator's seed. The damage-array Scale and Add helpers
 * change the array they are given, while the Clone and ToDamageRanges helpers return fresh arrays.
 */
using System.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Inventory;
using CyroRia.Skills;
using CyroRia.Stats;
using UnityEngine;

public static class Extensions 
{
    /// <summary>
    /// Rich-text sprite tag, kept as a constant for callers that build UI strings around it.
    /// </summary>
    public const string RIGHT_ARROW = "<sprite name=right>";
    /// <summary>
    /// Hex digits without a leading '#', because ColorTextWithTags adds the '#' itself.
    /// </summary>
    public const string NEW_LEVEL_COLOR = "ffc154";

    // Transform related
    public static void SetParentAndSnap(this Transform transform, Transform parent) {
        // SetParent with one argument keeps the world position, so the two following lines are
        // what move the child onto the parent's pivot; local scale is left unchanged.
        transform.SetParent(parent);
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
    }

    public static Transform Clear(this Transform transform) {
        // Object.Destroy is deferred to the end of the frame, so the children stay in place while
        // this loop enumerates them, and they still count in childCount until then.
        foreach (Transform t in transform) {
            UnityEngine.Object.Destroy(t.gameObject);
        }
        return transform;
    }

    public static Transform ClearEditor(this Transform transform) {
        // DestroyImmediate removes a child from the hierarchy at once, which would disturb a live
        // enumeration of the transform, so the children are first copied into a list.
        var array = new List<Transform>(transform.childCount);
        foreach (Transform t in transform)
        {
            array.Add(t);
        }
        foreach (Transform t in array)
        {
            UnityEngine.Object.DestroyImmediate(t.gameObject);
        }
        return transform;
    }
    
    // GameObject related
    public static void SetActive(this GameObject[] objs, bool active) {
        // Sets every object in the array to the same state; the order follows the array.
        foreach (GameObject g in objs) {
            g.SetActive(active);
        }
    }

    //to set layer for all subobjects
    public static void SetLayerRecursively(this GameObject root, int newLayer, string ignoreObjectsWithName="")
    {
        // When the root's name contains the filter text, the root and its whole subtree are left
        // untouched, because the recursion below is never reached; with the default filter, every
        // object is visited.
        if (ignoreObjectsWithName != string.Empty && root.name.Contains(ignoreObjectsWithName))
        {
            return;
        }
        root.layer = newLayer;
 
        foreach (Transform child in root.transform)
            child.gameObject.SetLayerRecursively(newLayer, ignoreObjectsWithName);
    }

    #region Damage

    /// <summary>
    /// Maps a damage type to its rich-text icon tag; a type without a case yields an empty string,
    /// so the caller's text gets no icon.
    /// </summary>
    public static string GetDamageIconText(this DamageType type) {
        switch (type) {
            case DamageType.Physical:   return "<sprite name=damage>";
            case DamageType.Fire:       return "<sprite name=fire>";
            case DamageType.Frost:      return "<sprite name=frost>";
            case DamageType.Lightning:  return "<sprite name=lightning>";
            case DamageType.Decay:      return "<sprite name=decay>";
            case DamageType.Magic:      return "<sprite name=magic>";
            case DamageType.True:       return "<sprite name=pure>";
            default:                    return string.Empty;
        }
    }

    #endregion

    #region Strings

    public static string ColorTextWithTags(this string text, string colorHash) {
        // Wraps the text in a color tag, for example ("+5", "ff0000") gives
        // "<color=#ff0000>+5</color>"; colorHash must be hex digits without '#'.
        return "<color=#" + colorHash + ">" + text + "</color>";
    }
    
    public static string ColorToNewLevel(this string text) {
        return text.ColorTextWithTags(NEW_LEVEL_COLOR);
    }

    public static string ToPriceString(this int price) {
        // Prefixes the coin sprite tag with no separator, e.g. 250 becomes "<sprite
        // name=coin>250".
        return "<sprite name=coin>" + price.ToString();
    }

    /// <summary>
    /// Formats a value to at most three decimals with trailing zeros dropped, e.g. 1.25 -&gt;
    /// "1.25" and 3.1 -&gt; "3.1". The sign is split off first, so the digit logic below only sees
    /// non-negative values.
    /// </summary>
    public static string FormatDecimalValuePrecize(this float val) {

        string returnString = string.Empty;
        if (val < 0) {
            returnString = "-";
            val = -val;
        }

        int floorVal = Mathf.FloorToInt(val);
        // The fraction is rounded to thousandths. A fraction close to 1 can round to 1000, e.g.
        // 0.9996 gives 1000, which is carried into the integer part below so the result is "1" and
        // not "0.1000".
        int remainder = Mathf.RoundToInt((val - floorVal) * 1000);
        if (remainder >= 1000) {
            floorVal++;
            remainder -= 1000;
        }
        returnString += floorVal.ToString();

        // The three decimal digits are written one by one, so leading zeros survive: 2.05 gives
        // remainder 50 and the string "2.050".
        if (remainder % 1000 > 0) {
            returnString += ".";
            returnString += (remainder % 1000 / 100).ToString();
            returnString += (remainder % 100  / 10).ToString();
            returnString += (remainder % 10).ToString();
        }

        // Trailing zeros are trimmed only when a '.' is present, so integers such as "10" keep
        // their zeros; "2.050" becomes "2.05".
        if (returnString.Length > 1) {
            if (returnString.Contains('.')) {
                // Trim the '0's of the end of the string, if there are decimals
                while (returnString[returnString.Length - 1] == '0') {
                    returnString = returnString.Substring(0, returnString.Length - 1);
                }
            }
            // Now if the last character is a decimal point, remove it
            if (returnString[returnString.Length - 1] == '.') {
                returnString = returnString.Substring(0, returnString.Length - 1);
            }
        }
        return returnString;
    }

    /// <summary>
    /// Short form with at most one decimal. Values of 10 or more show no decimals and values under
    /// 0.1 show "0".
    /// </summary>
    public static string FormatDecimalValue(this float val) {

        // "0.673" --> "0.6"
        // "2.000" --> "2"
        // "2.500" --> "2.5"     
        // "1.9999" -> "2" 

        string returnString = string.Empty;
        if (val < 0) {
            returnString = "-";
            val = -val;
        }

        // First we need to round because we may have a value like
        // 2.9999999 that needs to be formatted as "3"
        int remainder = Mathf.RoundToInt(val * 100);

        // At 1000 or more (values from 9.995 up) only the integer part is returned, e.g. 1234 ->
        // "12". This return skips the trimming, so an integer like "20" keeps its zero.
        if (remainder >= 1000) {
            return returnString + (remainder / 100).ToString();
        } else if (remainder >= 100) {
            // Here the integer part is a single digit and the tenths digit is truncated, not
            // rounded: 346 -> "3.4".
            returnString = returnString + (remainder / 100).ToString() + "." + ((remainder % 100) / 10).ToString();
        } else if (remainder >= 10) {
            // Values from 0.095 to 0.995 become "0." plus the tenths digit, e.g. 25 -> "0.2".
            returnString = returnString + "0." + (remainder / 10).ToString();
        } else {
            // This assignment replaces any "-" set above, so small negative values also come out
            // as "0".
            returnString = "0";
        }

        // Only "X.Y" or "0.Y" strings can reach this point, so the trim removes a trailing zero
        // decimal: "2.0" -> "2." -> "2".
        if (returnString.Length > 1) {
            // Trim the '0's of the end of the string, if there are decimals
            while (returnString[returnString.Length - 1] == '0') {
                returnString = returnString.Substring(0, returnString.Length - 1);
            }

            // Now if the last character is a decimal point, remove it
            if (returnString[returnString.Length - 1] == '.') {
                returnString = returnString.Substring(0, returnString.Length - 1);
            }
        }
        
        return returnString;
    }

    public static string FormatOrdinalString(this int num) {
        // Zero and negative numbers get no suffix.
        if (num <= 0) return num.ToString();

        // 11, 12 and 13 take "th" even though their last digit is 1 to 3; checking modulo 100 also
        // covers 111, 212, 313 and so on.
        switch (num % 100)
        {
            case 11:
            case 12:
            case 13:
                return num.ToString() + "th";
        }

        // Every other number takes its suffix from its last digit, e.g. 22 -> "22nd", 101 ->
        // "101st", 40 -> "40th".
        switch (num % 10)
        {
            case 1:
                return num.ToString() + "st";
            case 2:
                return num.ToString() + "nd";
            case 3:
                return num.ToString() + "rd";
            default:
                return num.ToString() + "th";
        }
    }

    public static string FormatOrdinalString(this long num) {
        // Same rules as the int overload, for long values.
        if (num <= 0) return num.ToString();

        switch (num % 100)
        {
            case 11:
            case 12:
            case 13:
                return num.ToString() + "th";
        }

        switch (num % 10)
        {
            case 1:
                return num.ToString() + "st";
            case 2:
                return num.ToString() + "nd";
            case 3:
                return num.ToString() + "rd";
            default:
                return num.ToString() + "th";
        }
    }


    public static string FormatStringPercentage(this float val) {
        // Appends a percent sign to the one-decimal short format, e.g. 12.5f gives "12%" and 2.5f
        // gives "2.5%".
        return FormatDecimalValue(val) + "%";
    }
    #endregion

    #region Lists

    // Implementation of Fisher-Yates shuffle algorithm
    public static void Shuffle<T>(this IList<T> ts) {
        // The integer Random.Range excludes its upper bound, so r lies in [i, count-1]. Each
        // position is swapped with a random position at or after it.
        var count = ts.Count;
         var last = count - 1;
         // The loop stops before the last index because only the last element itself could be
         // swapped there; for an empty or one-element list, the loop body never runs.
         for (var i = 0; i < last; ++i) {
              var r = UnityEngine.Random.Range(i, count);
              var tmp = ts[i];
              ts[i] = ts[r];
              ts[r] = tmp;
         }
    }
    #endregion

    #region Arrays

    /// <summary>
    /// Linear search that returns the first index whose element Equals the argument, or -1 when
    /// none matches.
    /// </summary>
    public static int IndexOf<T>(this T[] array, T element) {
        for (int i = 0; i < array.Length; i++) {
            if (array[i].Equals(element)) {
                return i;
            }
        }

        return -1;
    }
 
    /// <summary>
    /// Squared distances are compared, which avoids a square root without changing the order. On
    /// equal distances, the earlier character is kept because the test is strictly less-than.
    /// Returns null for a null or empty list.
    /// </summary>
    public static S_Character GetClosestTarget(this List<S_Character>  characters, Vector3 origin) {
        if (characters == null || characters.Count == 0) return null;

        S_Character target = null;
        float minDist = Mathf.Infinity;
        for (int i = 0; i < characters.Count; i++) {
            S_Character character = characters[i];
            float dist = (character.transform.position - origin).sqrMagnitude;
            if (dist < minDist) {
                minDist = dist;
                target = character;
            }
        }
        return target;
    }

    /// <summary>
    /// Array overload of the closest-target search, with the same tie and empty-input rules.
    /// </summary>
    public static S_Character GetClosestTarget(this S_Character[] characters, Vector3 origin) {
        if (characters == null || characters.Length == 0) return null;

        S_Character target = null;
        float minDist = Mathf.Infinity;
        for (int i = 0; i < characters.Length; i++) {
            S_Character character = characters[i];
            float dist = (character.transform.position - origin).sqrMagnitude;
            if (dist < minDist) {
                minDist = dist;
                target = character;
            }
        }
        return target;
    }

    /// <summary>
    /// Returns default(T), i.e. null for reference types, when the array is null or empty;
    /// otherwise each element has an equal chance.
    /// </summary>
    public static T GetRandomItem<T>(this T[] array) {
        if (array == null || array.Length == 0) {
            return default(T);
        }
        return array[UnityEngine.Random.Range(0, array.Length)];
    }

    #endregion

    #region Lists

    /// <summary>
    /// List overload with the same null and empty rules as the array version.
    /// </summary>
    public static T GetRandomItem<T>(this List<T> list) {
        if (list == null) return default(T);
        int count = list.Count;
        if (count == 0) return default(T);
        return list[UnityEngine.Random.Range(0, count)];
    }

    // Takes weights into account instead of a plain random pick.
    public static SO_ItemStatsTable GetRandomWeightedItem(this List<SO_ItemStatsTable> list) {
        float numWeightsSum = 0;
        for (int i = 0; i < list.Count; i++) {
            numWeightsSum += list[i].Weight;
        }
 
        // The float Random.Range includes both bounds. Example with weights 1 and 3: the sum is 4,
        // and a pick of 2.5 passes the first item (running total 1) and stops at the second
        // (running total 4).
        float pickedNum = UnityEngine.Random.Range(0, numWeightsSum);
        float currWeightSum = 0;
 
        for (int i = 0; i < list.Count; i++) {
            currWeightSum += list[i].Weight;
            // The comparison uses >=, so a pick of exactly 0 returns the first item even if its
            // weight is 0.
            if (currWeightSum >= pickedNum) {
                return list[i];
            }
        }
 
        // Fallback for when float rounding leaves the running total just below the picked number.
        return list[list.Count - 1];
    }
    
    public static SO_ItemStatsTable GetRandomWeightedItemAndRemove(this List<SO_ItemStatsTable> list) {
        // Starts at the last index so the same rounding fallback applies when the loop finds no
        // item.
        var pick = list.Count - 1;
        float numWeightsSum = 0;
        for (int i = 0; i < list.Count; i++) {
            numWeightsSum += list[i].Weight;
        }
 
        float pickedNum = UnityEngine.Random.Range(0, numWeightsSum);
        float currWeightSum = 0;
 
        for (int i = 0; i < list.Count; i++) {
            currWeightSum += list[i].Weight;
            if (currWeightSum >= pickedNum) {
                pick = i;
                break;
            }
        }

        SO_ItemStatsTable returnItem = list[pick];
        // Removing the item shifts later items down one place and shrinks the total weight used by
        // the next call.
        list.RemoveAt(pick);
        return returnItem;
    }

    public static T GetRandomItemAndRemove<T>(this List<T> list) {
        // Picks uniformly and removes the picked item, so repeated calls draw without replacement
        // until the list is empty, after which default(T) is returned.
        if (list == null || list.Count == 0) return default(T);
        int random = UnityEngine.Random.Range(0, list.Count);
        T item = list[random];
        list.RemoveAt(random);
        return item;
    }

    /// <summary>
    /// Null elements are compared with ==, because calling Equals on a null argument would not find
    /// them; non-null elements are compared with Equals.
    /// </summary>
    public static bool Contains<T>(this T[] array, T element) {
        if (array == null) {
            return false;
        }
        if (element == null) {
            for (int i = 0; i < array.Length; i++) {
                if (array[i] == null) {
                    return true;
                }
            }
            return false;
        }
        for (int i = 0; i < array.Length; i++) {
            if (array[i].Equals(element)) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True when any skill instance in the list has the given SkillType; a null list gives false.
    /// </summary>
    public static bool Contains(this List<S_SkillInstance> array, SkillType type) {
        if (array == null) {
            return false;
        }

        for (int i = 0; i < array.Count; i++) {
            if (array[i].SkillType == type) {
                return true;
            }
        }

        return false;
    }
    
    #endregion

    #region NavMesh

    /// <summary>
    /// A path counts as viable only when it has at least two corners and its first and last corners
    /// are farther apart than the square root of 0.1, about 0.32 units. Squared distance is
    /// compared.
    /// </summary>
    public static bool PathViable(this UnityEngine.AI.NavMeshPath path) {
        if (path == null) {
            return false;
        }
        if (path.corners == null) {
            return false;
        }
        if (path.corners.Length < 2) {
            return false;
        }
        if ((path.corners[0] - path.corners[path.corners.Length - 1]).sqrMagnitude < 0.1f) {
            return false;
        }

        return true;
    }
    
    #endregion

    #region Weapon

    public static bool IsRanged(this WeaponType weapon) {

        // Bow, Staff and Wand are the weapon types treated as ranged; all others give false.
        if (weapon == WeaponType.Bow || weapon == WeaponType.Staff || weapon == WeaponType.Wand) {
            return true;
        }

        return false;
    }

    #endregion

    /// <summary>
    /// Looks up the term with right-to-left text fixing applied and numbers excluded from that
    /// fixing, and with parameter substitution turned off.
    /// </summary>
    public static string GetTranslation(this string term) {
        // I2 Localization is awfully lackluster, this is an attempt to make it easier to use
        return I2.Loc.LocalizationManager.GetTranslation(
            term: term, 
            FixForRTL: true, 
            maxLineLengthForRTL: 0,
            ignoreRTLnumbers: true,
            applyParameters: false,
            localParametersRoot: null,
            localParameters: null,
            overrideRTLfix: true);
    }

    #region Math

    // Projects the line and checks for intersections
    public static bool LineIntersection(Vector2 p1start, Vector2 p1dir, Vector2 p2start, Vector2 p2dir, out Vector2 intersection) {
        // Each line is infinite and runs through its start point and start plus direction, so the
        // segments do not limit where the lines meet.
        Vector2 start1 = p1start;
        Vector2 end1 = p1start + p1dir;

        Vector2 start2 = p2start;
        Vector2 end2 = p2start + p2dir;

        // Get A,B,C of first line - points l1p1 to l1p2
        float A1 = end1.y - start1.y;
        // Puts the line in the form A*x + B*y = C, with A and B taken from the line's direction.
        float B1 = start1.x - end1.x;
        float C1 = A1 * start1.x + B1 * start1.y;

        // Get A,B,C of second line - points l2p1 to l2p2 
        float A2 = end2.y - start2.y;
        float B2 = start2.x - end2.x;
        float C2 = A2 * start2.x + B2 * start2.y;

        // Get delta and check if the lines are parallel or coincidental
        float delta = A1 * B2 - A2 * B1;
        // The out parameter is set before the parallel check, so callers get Vector2.zero when
        // false is returned.
        intersection = Vector2.zero;

        if (delta == 0) {
            return false; // Lines are parallel
        }

        // Cramer's rule to find the intersection
        float x = (B2 * C1 - B1 * C2) / delta;
        float y = (A1 * C2 - A2 * C1) / delta;
        intersection = new Vector2(x, y);

        return true; // There is an intersection
    }

    #endregion

    #region Transforms
    
    // Takes a list of transform and gives us their positions
    public static Vector3[] ToPositions(this Transform[] transforms) {
        // Returns world-space positions in the same order as the transforms; a null array yields
        // null instead of an empty array.
        if (transforms == null) {
            return null;
        }
        Vector3[] positions = new Vector3[transforms.Length];
        for (int i = 0; i < positions.Length; i++) {
            positions[i] = transforms[i].position;
        }
        return positions;
    }

    #endregion

    #region Damage and Stats

    #region Lists

    /// <summary>
    /// The lookups in this region are linear scans for the first element of the given type. A null
    /// list counts as not containing the type.
    /// </summary>
    public static bool ContainsType(this List<S_DamageRange> list, DamageType type) {
        if (list == null) {
            return false;
        }
        int count = list.Count;
        for (int i = 0; i < count; i++) {
            if (list[i].Type == type) {
                return true;
            }
        }
        return false;
    }

    public static bool ContainsType(this List<S_BaseBuffInstance> list, BuffType type) {
        if (list == null) {
            return false;
        }
        int count = list.Count;
        for (int i = 0; i < count; i++) {
            if (list[i].BuffType == type) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Groups each stat type into a category. Any type not listed falls into General, and the poise
    /// stats are grouped as Hidden.
    /// </summary>
    public static StatCategory GetCategory(this StatType type) {
        switch (type) {
            case StatType.HitPoints or StatType.HitPointsRegeneration or StatType.MovementSpeed 
            or StatType.IncreasedDamageTaken or StatType.IncreasedProcChance or StatType.LifeGainPerHit or StatType.IncreasedItemQuantity 
            or StatType.IncreasedItemQuality or StatType.HitPointsPercentage:
                return StatCategory.General;

            case StatType.CriticalStrikeChance or StatType.CriticalStrikeDamage or StatType.BonusPhysicalDamage
            or StatType.IncreasedPhysicalDamage or StatType.BonusKnockbackForce or StatType.IncreasedKnockbackForce
            or StatType.AttackSpeed or StatType.AttackRange or StatType.BonusFireDamage or StatType.IncreasedFireDamage
            or StatType.BonusFrostDamage or StatType.IncreasedFrostDamage or StatType.BonusLightningDamage or StatType.IncreasedLightningDamage 
            or StatType.BonusDecayDamage or StatType.IncreasedDecayDamage or StatType.BonusMagicDamage or StatType.IncreasedMagicDamage
            or StatType.DamageToBurningEnemies or StatType.DamageToBlindedEnemies or StatType.DamageToBleedingEnemies or StatType.Thorns 
            or StatType.PhysicalDamagePerLevel or StatType.IncreasedElementalDamage
            or StatType.PoisonousAttacks or StatType.ChillingAttacks or StatType.DamageToChilledEnemies or StatType.DamageToBeasts 
            or StatType.DamageToHusks or StatType.DamageToBosses or StatType.FrostDamagePerLevel
            or StatType.ProjectilesChain or StatType.ProjectileDamage or StatType.ArmorPenetration
            or StatType.IncreasedDamageDealt or StatType.IncreasedDamageOverTime or StatType.BurningAttacks:
                return StatCategory.Offense;
            
            case StatType.Armor or StatType.FireResistance or StatType.FrostResistance or StatType.LightningResistance
            or StatType.DecayResistance or StatType.MagicResistance or StatType.KnockbackResistance or StatType.BlockForce
            or StatType.MagicBlockForce or StatType.MeleeAttackerKnockback or StatType.AllResistances
            or StatType.DodgeChance or StatType.ChanceToBlindEnemies:
                return StatCategory.Defense;

            case StatType.IncreasedSkillRange or StatType.IncreasedSkillDamage or StatType.AllSkills or StatType.SkillGroup 
            or StatType.SpecificSkill or StatType.IncreasedSkillDuration or StatType.CooldownReduction
            or StatType.DashCount or StatType.DashRange or StatType.DashCooldown or StatType.Rerolls 
            or StatType.Banishes:
                return StatCategory.Skills;

            case StatType.Poise or StatType.PoiseRecovery or StatType.BonusPoiseDamage:
                return StatCategory.Hidden;
            
            default:
                return StatCategory.General;
        }
    }

    public static bool ContainsType(this List<S_Stat> list, StatType type) {
        if (list == null) {
            return false;
        }

        int count = list.Count;
        for (int i = 0; i < count; i++) {
            if (list[i].Type == type) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the first stat with the given type, or null when there is none or when the list is
    /// null.
    /// </summary>
    public static S_Stat GetByType(this List<S_Stat> list, StatType type) {
        if (list == null) {
            return null;
        }
        int count = list.Count;
        for (int i = 0; i < count; i++) {
            S_Stat stat = list[i];
            if (stat.Type == type) {
                return stat;
            }
        }

        return null;
    }

    public static bool ContainsType(this List<S_BaseStat> list, BaseStatType type) {
        if (list == null) {
            return false;
        }

        int count = list.Count;
        for (int i = 0; i < count; i++) {
            if (list[i].Type == type) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Same first-match lookup as above, for base stats.
    /// </summary>
    public static S_BaseStat GetByType(this List<S_BaseStat> list, BaseStatType type) {
        if (list == null) {
            return null;
        }
        int count = list.Count;
        for (int i = 0; i < count; i++) {
            S_BaseStat stat = list[i];
            if (stat.Type == type) {
                return stat;
            }
        }

        return null;
    }
    #endregion
    #region Arrays

    /// <summary>
    /// Builds a new array and calls Clone on every element, so the caller can change the result
    /// without touching the source entries.
    /// </summary>
    public static S_Stat[] CloneStats(this S_Stat[] stats) {
        if (stats == null) {
            return null;
        }
        S_Stat[] returnStats = new S_Stat[stats.Length];
        for (int i = 0; i < stats.Length; i++) {
            returnStats[i] = stats[i].Clone();
        }
        return returnStats;
    }

    /// <summary>
    /// Generic form of the two overloads above, for S_Stat and S_BaseStat arrays.
    /// </summary>
    public static T[] CloneStats<T>(this T[] stats) where T : class {
        // The runtime type of the array picks the concrete overload. A null array matches neither
        // pattern and therefore ends in the exception, unlike the concrete overloads, which return
        // null.
        if (stats is S_Stat[] s) return s.CloneStats() as T[];
        if (stats is S_BaseStat[] b) return b.CloneStats() as T[];
        throw new ArgumentException("CloneStats takes S_Stat or S_BaseStat arrays.");
    }

    /// <summary>
    /// Element-wise copy of a base-stat array into a new array.
    /// </summary>
    public static S_BaseStat[] CloneStats(this S_BaseStat[] stats) {
        if (stats == null) {
            return null;
        }
        S_BaseStat[] returnStats = new S_BaseStat[stats.Length];
        for (int i = 0; i < stats.Length; i++) {
            returnStats[i] = stats[i].Clone();
        }
        return returnStats;
    }

    /// <summary>
    /// Element-wise copy of damage instances into a new array; a null source yields null.
    /// </summary>
    public static S_DamageInstance[] CloneInstances(this S_DamageInstance[] instances) {
        if (instances == null) {
            return null;
        }
        S_DamageInstance[] returnInstances = new S_DamageInstance[instances.Length];
        for (int i = 0; i < instances.Length; i++) {
            returnInstances[i] = instances[i].Clone();
        }
        return returnInstances;
    }

    /// <summary>
    /// Multiplies each Amount in place and returns the same array, so callers that want to keep the
    /// original must clone it first.
    /// </summary>
    public static S_DamageInstance[] Scale(this S_DamageInstance[] instances, float multiplier) {
        for (int i = 0; i < instances.Length; i++) {
            instances[i].Amount *= multiplier;
        }
        return instances;
    }

    /// <summary>
    /// Merges by damage type. A matching entry is increased in place and the same array is
    /// returned; otherwise a new array one element longer is returned, so callers must always use
    /// the return value.
    /// </summary>
    public static S_DamageInstance[] Add(this S_DamageInstance[] instances, S_DamageInstance other) {
        if (instances == null) {
            return new S_DamageInstance[] {other};
        }
        for (int i = 0; i < instances.Length; i++) {
            // Only the first entry of the matching type is increased. Example: [Fire 10] plus Fire
            // 3 gives [Fire 13], while [Fire 10] plus Frost 5 gives [Fire 10, Frost 5].
            if (instances[i].Type == other.Type) {
                instances[i].Amount += other.Amount;
                return instances;
            }
        }
        // If we haven't found anything, we need to create new damage instances
        S_DamageInstance[] returnValue = new S_DamageInstance[instances.Length + 1];
        for (int i = 0; i < instances.Length; i++) {
            returnValue[i] = instances[i];
        }
        returnValue[instances.Length] = other;
        return returnValue;
    }

    public static S_DamageRange[] ToDamageRanges(this S_DamageInstance[] instances) {
        S_DamageRange[] ranges = new S_DamageRange[instances.Length];
        for (int i = 0; i < instances.Length; i++) {
            // Each instance becomes a range whose minimum and maximum both equal its amount.
            ranges[i] = new S_DamageRange(instances[i].Type, instances[i].Amount, instances[i].Amount);
        }
        return ranges;
    }

    public static S_DamageRange[] Scale(this S_DamageRange[] instances, float multiplier) {
        for (int i = 0; i < instances.Length; i++) {
            // Applies the range type's multiply operator and writes the result back into the same
            // slot, changing the array the caller passed in.
            instances[i] *= multiplier;
        }
        return instances;
    }

    public static float Total(this S_DamageInstance[] instances) {
        // A null array sums to 0.
        if (instances == null) return 0;
        float value = 0;
        for (int i = 0; i < instances.Length; i++) {
            value += instances[i].Amount;
        }
        return value;
    }
    #endregion

    #endregion

    #region Time
    
    /// <summary>
    /// Formats a count of seconds: 45 -&gt; "45", 125 -&gt; "2:05" and 3725 -&gt; "1:02:05". With
    /// limitSize, times of an hour or more drop the seconds, so 3725 -&gt; "1:02".
    /// </summary>
    public static string ToFormattedTime(this int span, bool limitSize = false) {
        if (span < 60) {
            return span.ToString();
        } else if (span < 3600) {
            int minutes = span / 60;
            int seconds = span % 60;
            return string.Format("{0}:{1:00}", minutes, seconds);
        }
        if (limitSize) {
            return string.Format("{0}:{1:00}", span / 3600, (span % 3600) / 60);
        }
        return string.Format("{0}:{1:00}:{2:00}", span / 3600, (span % 3600) / 60, span % 60);
    }
    #endregion

    #region Camera

    public static Vector3 GetPositionUnderCursorInPlaneOnOrigin(this Camera refCam, Vector3 origin) {
        // The plane is horizontal and passes through origin, so the cursor is projected onto the
        // height of origin.
        Plane groundPlane = new Plane(Vector3.up, origin);
        Ray ray = refCam.ScreenPointToRay(Input.mousePosition);
        // Raycast fails when the ray is parallel to the plane or the plane lies behind the camera,
        // and origin is then returned as a fallback.
        if (groundPlane.Raycast(ray, out float rayDist)) 
        {
            return ray.GetPoint (rayDist);
        }
        return origin;
    }
    #endregion

    #region Obsolete

    [Obsolete]
    public static void SetParentAndSnapPosAndRot(this Transform trans, Transform p) {
        trans.SetParent(p);
        trans.localPosition = Vector3.zero;
        trans.localRotation = Quaternion.identity;
    }
    #endregion
}
