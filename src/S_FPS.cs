/*
 * Shows a running frame rate: each unpaused frame stores 1/deltaTime in a ten-slot ring buffer,
 * and the floored mean of the ten slots goes to the text and is kept for GetFPS.
 */
using UnityEngine;
using TMPro;

public class S_FPS : MonoBehaviour
{
    private float[] fpss;
    private int count;
    public TextMeshProUGUI text;
    
    private float average;
    
    void Start()
    {
        fpss = new float[10];
        count = 0;
    }

    // Update is called once per frame
    void Update()
    {
        if (Time.timeScale > 0)
        {
            // A frame of 0.02 seconds stores 50.
            fpss[count++] = (1 / Time.deltaTime);
            if (count == 10)
            {
                count = 0;
            }
            average = 0;
            for (int i = 0; i < fpss.Length; i++)
            {
                average += fpss[i];    
            }
            average = average / 10;
            text.text = "FPS: " + Mathf.FloorToInt(average);
        }
    }

    public float GetFPS()
    {
        return average;
    }
}
