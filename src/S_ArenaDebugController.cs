using TMPro;
using UnityEngine;

/// <summary>
/// Debug tool that makes one spawn button per enemy prefab and spawns the chosen enemy at a random
/// spawn point.
/// </summary>
public class S_ArenaDebugController : MonoBehaviour
{
   [Header("Enemies")]
   public GameObject[] enemies; // Array to hold different enemy types.

   [Header("Misc")]
   public GameObject ratsNestPrefab;
   
   [Header("Spawn Points")]
   public Transform[] spawnPoints; // Array to hold set spawn points.

   [Header("UI")] 
   public GameObject buttonPrefab; // Prefab holding a button and some button logic.
   public GameObject enemyButtonsHolder; // Holds the buttons for spawning each enemy.

   private void Start()
   {
      MakeButtons();
   }

   public void MakeButtons()
   {
      foreach (GameObject enemy in enemies)
      {
         string[] nameParts = enemy.name.Split('_');
         // The part before the first underscore is left out of the label, so "Enemy_Big_Rat" shows
         // as "Big Rat"; a name without underscores is used unchanged.
         string nameWithoutTag = nameParts.Length > 1 ? string.Join(" ", nameParts[1..]) : enemy.name;

         // Instantiate the button prefab and parent it to the holder
         GameObject button = Instantiate(buttonPrefab, enemyButtonsHolder.transform);

         // Set the button label
         TextMeshProUGUI buttonLabel = button.GetComponentInChildren<TextMeshProUGUI>();
         buttonLabel.text = nameWithoutTag;

         // Add SpawnEnemy call to button
         button.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => SpawnEnemy(enemy.name));
      }
   }

   /// <summary>
   /// The prefab is found by name, so two prefabs with the same name always spawn the first of
   /// them.
   /// </summary>
   public void SpawnEnemy(string enemyName)
   {
      GameObject enemy = null;

      foreach (GameObject enemyPrefab in enemies)
      {
         if (enemyPrefab.name == enemyName)
         {
            enemy = enemyPrefab;
            break;
         }
      }

      if (enemy != null)
      {
         // select a random spawn point
         int index = Random.Range(0, spawnPoints.Length);
         Instantiate(enemy, spawnPoints[index].position, spawnPoints[index].rotation);
      }

      // The button panel toggles on every call, even when no prefab matched the name.
      ToggleUI();
   }

   // Toggles UI for playability.
   public void ToggleUI()
   {
      enemyButtonsHolder.SetActive(!enemyButtonsHolder.activeSelf);
   }
}
