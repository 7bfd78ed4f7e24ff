/*
 * Shows a floating score label that rises two units per second and destroys itself after one
 * second.
 */
using UnityEngine;

public class PointText : MonoBehaviour
{
    /// <summary>
    /// Each access looks the TextMesh up again.
    /// </summary>
    public string Text
    {
        get
        {
            return GetComponent<TextMesh>().text;
        }
        set
        {
            GetComponent<TextMesh>().text = value;
        }
    }
    
    float lifetime = 1f;
    
	void Update ()
    {
        lifetime -= Time.deltaTime;
        if (lifetime < 0)
        {
            Destroy(this.gameObject);
        }
        else this.transform.position += Vector3.up * Time.deltaTime * 2;
	}
}
